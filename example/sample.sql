-- Rows for the README's example: firm 101 is an active broker (EXCHG, PARTY type B, PARTYROLE C).
USE orcl;
DELETE FROM exchg; DELETE FROM party; DELETE FROM partyrole;
INSERT INTO exchg VALUES (101);
INSERT INTO party VALUES ('101', 'B');
INSERT INTO partyrole VALUES ('101', 'C');
