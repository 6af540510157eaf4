-- Sample Access data (second file), for the Jet stand-in: sqlite3 abms60s.mdb < abms60s.sql
-- rowid is an AutoNumber: a row inserted without one is numbered.
CREATE TABLE chartofaccountsglpostingtable (rowid INTEGER, srcid INTEGER, srcid2 INTEGER, srcmod TEXT, transdate DATETIME, amount DOUBLE);
CREATE TRIGGER gl_autonumber AFTER INSERT ON chartofaccountsglpostingtable WHEN NEW.rowid IS NULL
BEGIN UPDATE chartofaccountsglpostingtable SET rowid = (SELECT MAX(rowid) + 1 FROM chartofaccountsglpostingtable) WHERE _rowid_ = NEW._rowid_; END;
INSERT INTO chartofaccountsglpostingtable VALUES
  (1, 5, 7, 'ARADDCHARGE', '2021-06-01 00:00:00', 100),
  (2, 6, 8, 'ARADDCHARGE', '2021-06-02 00:00:00', 20),
  (2, 6, 8, 'ARCREDIT', '0220-06-03 00:00:00', -20),
  (3, 5, 7, 'ARCREDIT', '2021-06-04 00:00:00', -50);
