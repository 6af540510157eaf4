-- The destination's schema: each table that the transfer fills, and the procedures that create
-- the per-supplier and per-credit-company tables. It runs on a connection to master and selects
-- the database itself.
USE [LANKAR]
GO
CREATE TABLE [supplier] ([supid] int NULL, [supname] nvarchar(50) NULL);
CREATE TABLE [creditcompany] ([credid] int NULL, [credname] nvarchar(50) NULL);
CREATE TABLE [invwotrans] ([transid] int NULL, [purdate] datetime NULL);
CREATE TABLE [invtrans] ([transid] int NULL, [purdate] datetime NULL);
CREATE TABLE [IShopDiagnosticInfo] ([infoid] int NULL, [timestmp] datetime NULL);
CREATE TABLE [chartofaccountsfiscalyearrange] ([fiscalyearstartdate] datetime NULL, [fiscalyearenddate] datetime NULL);
CREATE TABLE [chartofaccountsglpostingtable] ([rowid] int NULL, [srcid] int NULL, [srcid2] int NULL, [srcmod] nvarchar(20) NULL, [transdate] datetime NULL, [amount] float NULL);
CREATE TABLE [shopschedule] ([appid] int NULL, [descr] nvarchar(50) NULL);
CREATE TABLE [scheduleappid] ([appid] int NULL);
CREATE TABLE [chkregister] ([chkid] int NULL, [amount] float NULL);
CREATE TABLE [chkid] ([chkid] int NULL);
CREATE TABLE [ar] ([hitemid] int NULL, [cusid] int NULL, [payment] float NULL, [amount] float NULL, [deleteable] bit NULL);
CREATE TABLE [arid] ([arid] int NULL);
CREATE TABLE [arpaymentitems] ([arhitemid] int NULL, [cusid] int NULL, [payment] float NULL);
CREATE TABLE [wo] ([roid] int NULL, [cusid] int NULL);
CREATE TABLE [woparts] ([roid] int NULL, [partno] nvarchar(20) NULL);
CREATE TABLE [wopaymentadv] ([roid] int NULL, [amount] float NULL);
CREATE TABLE [vehicle] ([vehid] int NULL, [make] nvarchar(50) NULL);
CREATE TABLE [InventoryItemHistory] ([itemid] int NULL, [qty] int NULL, [ap] bit NOT NULL DEFAULT 0);
CREATE TABLE [banks] ([bankid] int NULL, [bankname] nvarchar(50) NULL, [ChkID] nvarchar(50) NULL, [ChkEnabled] bit NOT NULL DEFAULT 0);
CREATE TABLE [bankrecondetails] ([bankid] int NULL, [amount] float NULL);
CREATE TABLE [SalesClassInventoryIndexPricing] ([salesclass] nvarchar(20) NULL, [price] float NULL);
CREATE TABLE [lnflag] ([flagid] int NULL, [flagvalue] nvarchar(50) NULL);
GO
CREATE PROCEDURE [CreateSupplierTables] @StartSupID int, @EndSupID int
AS
BEGIN
DECLARE @id int = @StartSupID
DECLARE @sql nvarchar(max)
WHILE @id <= @EndSupID
BEGIN
SET @sql = CONCAT('CREATE TABLE [suph', @id, '] ([purchdate] datetime NULL, [amount] float NULL)')
EXEC(@sql)
SET @sql = CONCAT('CREATE TABLE [supp', @id, '] ([paydate] datetime NULL, [amount] float NULL)')
EXEC(@sql)
SET @sql = CONCAT('CREATE TABLE [suppd', @id, '] ([purchdate] datetime NULL, [partno] nvarchar(20) NULL)')
EXEC(@sql)
SET @id = @id + 1
END
END
GO
CREATE PROCEDURE [CreateLineOfCreditTables] @StartCredID int, @EndCredID int
AS
BEGIN
DECLARE @id int = @StartCredID
DECLARE @sql nvarchar(max)
WHILE @id <= @EndCredID
BEGIN
SET @sql = CONCAT('CREATE TABLE [credh', @id, '] ([transdate] datetime NULL, [amount] float NULL)')
EXEC(@sql)
SET @sql = CONCAT('CREATE TABLE [credp', @id, '] ([paydate] datetime NULL, [amount] float NULL)')
EXEC(@sql)
SET @id = @id + 1
END
END
GO
