-- Sample Access data (main file), for the Jet stand-in: sqlite3 abms60.mdb < abms60.sql
-- Dates are stored as yyyy-MM-dd HH:mm:ss text; the out-of-range ones are for the date repair.
CREATE TABLE version (versionnum TEXT);
INSERT INTO version VALUES ('10.00.0023');

CREATE TABLE supplier (supid INTEGER, supname TEXT);
INSERT INTO supplier VALUES (1, 'Parts Depot'), (2, 'Tire Barn');
CREATE TABLE suph1 (purchdate DATETIME, amount DOUBLE);
INSERT INTO suph1 VALUES ('0019-04-01 00:00:00', 120.5), ('2021-04-02 00:00:00', 80);
CREATE TABLE supp1 (paydate DATETIME, amount DOUBLE);
INSERT INTO supp1 VALUES ('1699-05-01 00:00:00', 120.5), ('2021-05-02 00:00:00', 80);
CREATE TABLE suppd1 (purchdate DATETIME, partno TEXT);
INSERT INTO suppd1 VALUES ('0019-04-01 00:00:00', 'BR-100'), ('2021-04-02 00:00:00', 'OF-22');
CREATE TABLE suph2 (purchdate DATETIME, amount DOUBLE);
INSERT INTO suph2 VALUES ('2022-01-10 00:00:00', 400), ('2022-02-10 00:00:00', 250);
CREATE TABLE supp2 (paydate DATETIME, amount DOUBLE);
INSERT INTO supp2 VALUES ('2022-01-20 00:00:00', 400), ('1700-02-20 00:00:00', 250);
CREATE TABLE suppd2 (purchdate DATETIME, partno TEXT);
INSERT INTO suppd2 VALUES ('2022-01-10 00:00:00', 'TR-15'), ('2022-02-10 00:00:00', 'TR-16');

CREATE TABLE creditcompany (credid INTEGER, credname TEXT);
INSERT INTO creditcompany VALUES (1, 'First Credit'), (2, 'Shop Finance');
CREATE TABLE credh1 (transdate DATETIME, amount DOUBLE);
INSERT INTO credh1 VALUES ('2022-03-01 00:00:00', 900), ('2022-03-02 00:00:00', 150);
CREATE TABLE credp1 (paydate DATETIME, amount DOUBLE);
INSERT INTO credp1 VALUES ('2022-04-01 00:00:00', 500), ('2022-04-02 00:00:00', 550);
CREATE TABLE credh2 (transdate DATETIME, amount DOUBLE);
INSERT INTO credh2 VALUES ('2022-05-01 00:00:00', 60), ('2022-05-02 00:00:00', 70);
CREATE TABLE credp2 (paydate DATETIME, amount DOUBLE);
INSERT INTO credp2 VALUES ('2022-06-01 00:00:00', 130), ('2022-06-02 00:00:00', 0);

CREATE TABLE invwotrans (transid INTEGER, purdate DATETIME);
INSERT INTO invwotrans VALUES (1, '2021-05-06 00:00:00'), (2, '0215-03-04 00:00:00'), (3, '0215-03-04 00:00:00'), (4, '1700-01-15 00:00:00');
CREATE TABLE invtrans (transid INTEGER, purdate DATETIME);
INSERT INTO invtrans VALUES (1, '1650-07-01 00:00:00'), (2, '2020-01-01 00:00:00');
CREATE TABLE IShopDiagnosticInfo (infoid INTEGER, timestmp DATETIME);
INSERT INTO IShopDiagnosticInfo VALUES (1, '0012-02-03 00:00:00'), (2, '2022-02-03 00:00:00');
CREATE TABLE chartofaccountsfiscalyearrange (fiscalyearstartdate DATETIME, fiscalyearenddate DATETIME);
INSERT INTO chartofaccountsfiscalyearrange VALUES ('2020-01-01 00:00:00', '2020-12-31 00:00:00'),
  ('0201-01-01 00:00:00', '0201-12-31 00:00:00'), ('2021-01-01 00:00:00', '2021-12-31 00:00:00');

-- Duplicate ids with the counter tables that hand out new ones.
CREATE TABLE shopschedule (appid INTEGER, descr TEXT);
INSERT INTO shopschedule VALUES (1, 'Oil change'), (2, 'Brakes'), (2, 'Alignment');
CREATE TABLE scheduleappid (appid INTEGER);
INSERT INTO scheduleappid VALUES (2);
CREATE TABLE chkregister (chkid INTEGER, amount DOUBLE);
INSERT INTO chkregister VALUES (10, 5), (10, 6), (11, 7);
CREATE TABLE chkid (chkid INTEGER);
INSERT INTO chkid VALUES (11);
-- AR item 5 is twice: a payment and a charge, each with its own child rows.
CREATE TABLE ar (hitemid INTEGER, cusid INTEGER, payment DOUBLE, amount DOUBLE, deleteable BIT);
INSERT INTO ar VALUES (5, 7, 50, 0, 0), (5, 7, 0, 100, 1), (6, 8, 0, 20, 1);
CREATE TABLE arid (arid INTEGER);
INSERT INTO arid VALUES (6);
CREATE TABLE arpaymentitems (arhitemid INTEGER, cusid INTEGER, payment DOUBLE);
INSERT INTO arpaymentitems VALUES (5, 7, 50), (6, 8, 10);
-- wo.roid is an AutoNumber: a row inserted without one is numbered.
CREATE TABLE wo (roid INTEGER, cusid INTEGER);
CREATE TRIGGER wo_autonumber AFTER INSERT ON wo WHEN NEW.roid IS NULL
BEGIN UPDATE wo SET roid = (SELECT MAX(roid) + 1 FROM wo) WHERE _rowid_ = NEW._rowid_; END;
INSERT INTO wo VALUES (100, 7), (100, 8), (101, 9);
CREATE TABLE woparts (roid INTEGER, partno TEXT);
INSERT INTO woparts VALUES (100, 'BR-100'), (101, 'OF-22');
CREATE TABLE wopaymentadv (roid INTEGER, amount DOUBLE);
INSERT INTO wopaymentadv VALUES (100, 40), (101, 15);

CREATE TABLE vehicle (vehid INTEGER, make TEXT);
INSERT INTO vehicle VALUES (1, 'Ford'), (NULL, 'Unknown'), (2, 'Honda');
CREATE TABLE InventoryItemHistory (itemid INTEGER, qty INTEGER);
INSERT INTO InventoryItemHistory VALUES (1, 4), (2, 9);
CREATE TABLE banks (bankid INTEGER, bankname TEXT);
INSERT INTO banks VALUES (1, 'First Bank'), (2, 'Credit Union');
CREATE TABLE bankrecondetails (bankid INTEGER, amount DOUBLE);
INSERT INTO bankrecondetails VALUES (1, 300), (2, 75);
CREATE TABLE SalesClassInventoryIndexPricing (salesclass TEXT, price DOUBLE);
INSERT INTO SalesClassInventoryIndexPricing VALUES ('A', 10.5), ('B', 12);

-- Tables that Access makes on its own; the copy passes over them.
CREATE TABLE "~TMPCLP41" (x INTEGER);
INSERT INTO "~TMPCLP41" VALUES (1);
CREATE TABLE Sheet1_ImportErrors (Error TEXT, Field TEXT, Row INTEGER);
INSERT INTO Sheet1_ImportErrors VALUES ('Type Conversion Failure', 'price', 3);
