-- Schema of the database stand-in (MariaDB, sql_mode=ORACLE), loaded anew by start.sh.
-- The tables hold only the columns that the libraries' SQL names; the tests make their rows.
DROP DATABASE IF EXISTS orcl;
CREATE DATABASE orcl;
USE orcl;

-- One row per file a job wrote, recorded by Ldcommon.ldclasslibrary.setUserImportFilesstat.
CREATE TABLE userimportfilesstat (
  importdate DATE,
  filetype VARCHAR2(200),
  filename VARCHAR2(1000),
  remark1 VARCHAR2(200),
  remark2 VARCHAR2(200),
  status NUMBER(5),
  totalrecords NUMBER(12),
  importedrecords NUMBER(12),
  filesize NUMBER(15),
  filetime DATE,
  errorrecords NUMBER(12),
  seconds NUMBER(15,3)
);

-- riskinfo.Omnesysdirectdeposit: the firms of the filter (KODE_PIALANG is read with Convert.ToInt16).
CREATE TABLE exchg (
  excdefaultcompany NUMBER(5)
);
CREATE TABLE party (
  ptycode VARCHAR2(20),
  ptytype VARCHAR2(1)
);
CREATE TABLE partyrole (
  ptycode VARCHAR2(20),
  partyrole VARCHAR2(1)
);

-- riskinfo.RtgsNeftImport: only the shape of the import table is read.
CREATE TABLE tnailnftsssrisk (
  transactiondescription VARCHAR2(100),
  transactiontype VARCHAR2(10),
  transactionmode VARCHAR2(10),
  networkreferencenumber VARCHAR2(30),
  transactiondate DATE,
  transactiontime VARCHAR2(10),
  beneficiaryaccountnumber VARCHAR2(30),
  beneficiaryifsccode VARCHAR2(20),
  transactionamount NUMBER(15,2)
);

-- riskinfo.Symphonydirectdeposit: the accounts table under the schema prefix the firm filter
-- gives (OTHERS. becomes X2. for the count and X1. for the accounts), and the file settings.
CREATE TABLE rpstpdetail (
  caccno VARCHAR2(20)
);
DROP DATABASE IF EXISTS x1;
CREATE DATABASE x1;
CREATE TABLE x1.rpstpdetail LIKE rpstpdetail;
DROP DATABASE IF EXISTS x2;
CREATE DATABASE x2;
CREATE TABLE x2.rpstpdetail LIKE rpstpdetail;
CREATE TABLE directdeposit_config (
  type VARCHAR2(20),
  name VARCHAR2(100),
  datafield_value VARCHAR2(100),
  datafield_desc VARCHAR2(100),
  title VARCHAR2(100)
);

-- riskinfo.Odindirectdeposit and Greekdirectdeposit: the margin table named like the margin file,
-- and the segregation amounts.
CREATE TABLE odinmargin (
  provider NUMBER(5),
  firm_id VARCHAR2(20)
);
CREATE TABLE lfseg_seggregation (
  firm_id VARCHAR2(20),
  rep_firm_id VARCHAR2(20),
  segregation_type VARCHAR2(2),
  segregation_subtype VARCHAR2(2),
  segregation_amount NUMBER(15,2),
  segregation_money_amt NUMBER(15,2)
);

-- riskinfo.Paytoreleasesave: parties (per firm schema, finyear and glref), bank master, trade
-- details, voucher sequences and narrations.
CREATE TABLE mastrem (
  firmcode VARCHAR2(20),
  finyear VARCHAR2(10),
  trans VARCHAR2(20),
  cslno VARCHAR2(20),
  glref VARCHAR2(20),
  trsrno NUMBER(10),
  caddress VARCHAR2(100),
  ccity VARCHAR2(50),
  ccompany VARCHAR2(100),
  cestatuscode VARCHAR2(20),
  ccontactpers VARCHAR2(50),
  cfax VARCHAR2(20),
  e_mail VARCHAR2(100),
  cpanno VARCHAR2(20),
  cstatecode VARCHAR2(20),
  cinternet VARCHAR2(100),
  cpan VARCHAR2(20)
);
CREATE TABLE banks (
  acctcode VARCHAR2(20),
  bankname VARCHAR2(100),
  trans VARCHAR2(20),
  party_code VARCHAR2(20)
);
CREATE TABLE chqbook (
  acctcode VARCHAR2(20),
  chequeno NUMBER(10)
);
CREATE TABLE tb_tradetail (
  firmcode VARCHAR2(20),
  cheaderaccount NUMBER(10),
  ccollectvouchno VARCHAR2(5),
  cpaywithtds VARCHAR2(1),
  bankcode VARCHAR2(20)
);
CREATE TABLE voulcontrol (
  lbnk NUMBER(10),
  lctq NUMBER(10),
  dctq NUMBER(10)
);
CREATE TABLE uncomseq (
  firmcode VARCHAR2(20),
  trans VARCHAR2(20),
  exchangecode VARCHAR2(10),
  clcl NUMBER(10),
  resultdet VARCHAR2(100)
);

-- riskinfo.UpdatePayPending: the quotes marked pay-pending.
CREATE TABLE quote (
  companies VARCHAR2(20),
  custnumber VARCHAR2(10),
  quoteuid NUMBER(18),
  paypending NUMBER(1) DEFAULT 0,
  paypendingdue DATE,
  paypendingdate DATE
);
