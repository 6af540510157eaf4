-- Sample Access data (machine file), for the Jet stand-in: sqlite3 machine.mdb < machine.sql
CREATE TABLE lnflag (flagid INTEGER, flagvalue TEXT);
INSERT INTO lnflag VALUES (1, 'installed'), (2, 'converted');
