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
