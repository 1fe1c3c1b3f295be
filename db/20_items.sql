-- Items, categories, item master and prices: branches, suppliers, item categories and sub-categories,
-- reference set codes, the item master, per-branch prices and the one stock ledger every stock movement
-- of every area writes into (stock balances are SUMs over StockLedger).

-- Branches of a company. HQ is the main warehouse. The "other information" columns (DealersIn .. PINNo,
-- Currency, CompanyName) are the header printed on the branch's documents (spUPDateBranchOtherInformation).
CREATE TABLE IF NOT EXISTS Branches (
  Company VARCHAR(20) NOT NULL,
  BranchCode VARCHAR(20) NOT NULL,
  BranchName VARCHAR(100) NOT NULL,
  IsMainWarehouse TINYINT(1) NOT NULL DEFAULT 0,
  Currency VARCHAR(10) NOT NULL DEFAULT 'KES',
  CompanyName VARCHAR(200),
  DealersIn VARCHAR(300),
  OfficeAddress VARCHAR(300),
  TelNos VARCHAR(100),
  Email VARCHAR(200),
  PINNo VARCHAR(50),
  IsActive TINYINT(1) NOT NULL DEFAULT 1,
  CreatedBy VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  UpdatedBy VARCHAR(100),
  UpdatedDate DATETIME,
  PRIMARY KEY (Company, BranchCode)
);

CREATE TABLE IF NOT EXISTS Suppliers (
  Company VARCHAR(20) NOT NULL,
  SupplierCode VARCHAR(30) NOT NULL,
  SupplierName VARCHAR(200) NOT NULL,
  MobileNo VARCHAR(30),
  Email VARCHAR(200),
  PhysicalAddress VARCHAR(300),
  PINNo VARCHAR(50),
  IsActive TINYINT(1) NOT NULL DEFAULT 1,
  CreatedBy VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (Company, SupplierCode)
);

CREATE TABLE IF NOT EXISTS ItemCategories (
  Company VARCHAR(20) NOT NULL,
  Category VARCHAR(100) NOT NULL,
  CreatedBy VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (Company, Category)
);

-- A sub-category belongs to one category (sp_SaveItem derives the category from the sub-category).
CREATE TABLE IF NOT EXISTS ItemSubCategories (
  Company VARCHAR(20) NOT NULL,
  SubCategory VARCHAR(100) NOT NULL,
  Category VARCHAR(100) NOT NULL,
  CreatedBy VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (Company, SubCategory)
);

-- Reference ("set") codes shared by all companies: Category UOM, COUNTY, CURRENCY, COMPANYTYPE, BANK,
-- BUSINESSTYPE, CUSTOMERTYPE, PAYMENTMODE, TRANSFERTYPE, HOSTINGTYPE, HOSTINGPAYMODE.
CREATE TABLE IF NOT EXISTS SetCodes (
  Category VARCHAR(50) NOT NULL,
  Code VARCHAR(50) NOT NULL,
  Description VARCHAR(200) NOT NULL,
  SortOrder INT NOT NULL DEFAULT 0,
  PRIMARY KEY (Category, Code)
);

-- Item master. The prices here are the base prices of the main warehouse: price band A = RetailPrice,
-- band B = WholeSalePrice from MinDiscountQnty, second wholesale tier WholeSalePrice2 from MinQty2.
-- Supplier = Suppliers.SupplierCode (shown to the client as the item's "Company").
CREATE TABLE IF NOT EXISTS Items (
  Company VARCHAR(20) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  PartNumber VARCHAR(50) NOT NULL,
  ItemDescription VARCHAR(200) NOT NULL,
  Category VARCHAR(100),
  SubCategory VARCHAR(100),
  UOM VARCHAR(20) NOT NULL DEFAULT 'PCS',
  Supplier VARCHAR(30),
  UnitCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  RetailPrice DECIMAL(18,2) NOT NULL DEFAULT 0,
  WholeSalePrice DECIMAL(18,2) NOT NULL DEFAULT 0,
  MinDiscountQnty DECIMAL(18,2) NOT NULL DEFAULT 0,
  WholeSalePrice2 DECIMAL(18,2) NOT NULL DEFAULT 0,
  MinQty2 DECIMAL(18,2) NOT NULL DEFAULT 0,
  IsTaxable TINYINT(1) NOT NULL DEFAULT 0,
  VATPerc DECIMAL(5,2) NOT NULL DEFAULT 16,
  VATInclusive TINYINT(1) NOT NULL DEFAULT 1,
  ReorderLevel DECIMAL(18,2) NOT NULL DEFAULT 0,
  IsCycleSale TINYINT(1) NOT NULL DEFAULT 0,
  LogBookTransferFee DECIMAL(18,2) NOT NULL DEFAULT 0,
  IsActive TINYINT(1) NOT NULL DEFAULT 1,
  CreatedBy VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  UpdatedBy VARCHAR(100),
  UpdatedDate DATETIME,
  PRIMARY KEY (Company, ItemCode),
  UNIQUE KEY uq_items_partnumber (Company, PartNumber)
);

-- Prices of an item in one branch (written by every price change for that branch); a branch without a
-- row sells at the item master's prices. Read prices through vItemBranchPrices.
CREATE TABLE IF NOT EXISTS ItemBranchPrices (
  Company VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  UnitCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  RetailPrice DECIMAL(18,2) NOT NULL DEFAULT 0,
  WholeSalePrice DECIMAL(18,2) NOT NULL DEFAULT 0,
  MinDiscountQnty DECIMAL(18,2) NOT NULL DEFAULT 0,
  WholeSalePrice2 DECIMAL(18,2) NOT NULL DEFAULT 0,
  MinQty2 DECIMAL(18,2) NOT NULL DEFAULT 0,
  ReorderLevel DECIMAL(18,2) NOT NULL DEFAULT 0,
  UpdatedBy VARCHAR(100),
  UpdatedDate DATETIME,
  PRIMARY KEY (Company, Branch, ItemCode)
);

-- The one stock ledger. Every movement is one row per item: QtyIn or QtyOut (>= 0) at UnitCost.
-- DocType: OPENING, IMPORT, ADJUSTMENT, TRANSFER-OUT, TRANSFER-IN, TRANSFER-RETURN, and (other areas)
-- PURCHASE, SALE, SALE-RETURN, SALE-DELETE ... ; DocNo = the document's number.
CREATE TABLE IF NOT EXISTS StockLedger (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Company VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  UOM VARCHAR(20),
  TransDate DATETIME NOT NULL,
  DocType VARCHAR(30) NOT NULL,
  DocNo VARCHAR(50) NOT NULL,
  QtyIn DECIMAL(18,2) NOT NULL DEFAULT 0,
  QtyOut DECIMAL(18,2) NOT NULL DEFAULT 0,
  UnitCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  UnitPrice DECIMAL(18,2) NOT NULL DEFAULT 0,
  Description VARCHAR(300),
  UserName VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  KEY ix_ledger_item (Company, Branch, ItemCode, TransDate),
  KEY ix_ledger_doc (Company, DocType, DocNo)
);

-- History of price changes (spSavePriceAdjustmentsWholeSalers, spSavePriceAdjustmentsRetailJson, sp_UPDateItem).
CREATE TABLE IF NOT EXISTS PriceAdjustments (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Company VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  TransDate DATETIME NOT NULL,
  OldUnitCost DECIMAL(18,2), NewUnitCost DECIMAL(18,2),
  OldRetailPrice DECIMAL(18,2), NewRetailPrice DECIMAL(18,2),
  OldWholeSalePrice DECIMAL(18,2), NewWholeSalePrice DECIMAL(18,2),
  OldWholeSalePrice2 DECIMAL(18,2), NewWholeSalePrice2 DECIMAL(18,2),
  Source VARCHAR(50),
  UserName VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- One staged import row per user (spSaveItemMasterImportBuffer -> sp_SaveItemImportOnlyMain).
CREATE TABLE IF NOT EXISTS ItemImportBuffer (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Company VARCHAR(20) NOT NULL,
  UserName VARCHAR(100) NOT NULL,
  Supplier VARCHAR(200),
  PartNumber VARCHAR(50) NOT NULL,
  ItemDescription VARCHAR(200) NOT NULL,
  UOM VARCHAR(20) NOT NULL,
  Category VARCHAR(100),
  SubCategory VARCHAR(100),
  UnitCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  RetailPrice DECIMAL(18,2) NOT NULL DEFAULT 0,
  WholeSalePrice DECIMAL(18,2) NOT NULL DEFAULT 0,
  MinDiscountQnty DECIMAL(18,2) NOT NULL DEFAULT 0,
  IsTaxable TINYINT(1) NOT NULL DEFAULT 0,
  VATPerc DECIMAL(5,2) NOT NULL DEFAULT 0,
  VATInclusive TINYINT(1) NOT NULL DEFAULT 1,
  KEY ix_import_user (Company, UserName)
);

-- Prices of every item in every branch: the branch's own row, else the item master's.
CREATE OR REPLACE VIEW vItemBranchPrices AS
SELECT i.Company, b.BranchCode AS Branch, i.ItemCode, i.PartNumber, i.ItemDescription, i.Category, i.SubCategory,
       i.UOM, i.Supplier, i.IsTaxable, i.VATPerc, i.VATInclusive, i.IsCycleSale, i.LogBookTransferFee, i.IsActive,
       COALESCE(p.UnitCost, i.UnitCost) AS UnitCost,
       COALESCE(p.RetailPrice, i.RetailPrice) AS RetailPrice,
       COALESCE(p.WholeSalePrice, i.WholeSalePrice) AS WholeSalePrice,
       COALESCE(p.MinDiscountQnty, i.MinDiscountQnty) AS MinDiscountQnty,
       COALESCE(p.WholeSalePrice2, i.WholeSalePrice2) AS WholeSalePrice2,
       COALESCE(p.MinQty2, i.MinQty2) AS MinQty2,
       COALESCE(p.ReorderLevel, i.ReorderLevel) AS ReorderLevel
FROM Items i
JOIN Branches b ON b.Company = i.Company
LEFT JOIN ItemBranchPrices p ON p.Company = i.Company AND p.Branch = b.BranchCode AND p.ItemCode = i.ItemCode;

-- Current stock balance per company, branch and item.
CREATE OR REPLACE VIEW vStockBalances AS
SELECT Company, Branch, ItemCode, SUM(QtyIn) - SUM(QtyOut) AS Balance
FROM StockLedger GROUP BY Company, Branch, ItemCode;

-- END OF TABLES

-- Seed: branches HQ (main warehouse) and BR2 of company 001, a supplier, categories, three items with
-- opening stock at HQ, and the reference set codes the dropdowns of all areas read.
INSERT IGNORE INTO Branches (Company, BranchCode, BranchName, IsMainWarehouse, Currency, CompanyName, DealersIn, OfficeAddress, TelNos, Email, PINNo, CreatedBy)
VALUES ('001', 'HQ', 'Head Office', 1, 'KES', 'Bradabex Demo Ltd', 'General merchandise', 'P.O. Box 100-00100, Nairobi', '0700000001', 'hq@bradabex.test', 'P000000001A', 'admin'),
       ('001', 'BR2', 'Second Branch', 0, 'KES', 'Bradabex Demo Ltd', 'General merchandise', 'P.O. Box 200-80100, Mombasa', '0700000002', 'br2@bradabex.test', 'P000000001A', 'admin');

INSERT IGNORE INTO Suppliers (Company, SupplierCode, SupplierName, MobileNo, Email, PhysicalAddress, PINNo, CreatedBy)
VALUES ('001', 'SUP001', 'Demo Distributors Ltd', '0733000001', 'sales@demodistributors.test', 'Industrial Area, Nairobi', 'P000000002B', 'admin');

INSERT IGNORE INTO ItemCategories (Company, Category, CreatedBy)
VALUES ('001', 'Groceries', 'admin'), ('001', 'Household', 'admin');

INSERT IGNORE INTO ItemSubCategories (Company, SubCategory, Category, CreatedBy)
VALUES ('001', 'Sugar', 'Groceries', 'admin'), ('001', 'Cooking Oil', 'Groceries', 'admin'), ('001', 'Soaps', 'Household', 'admin');

INSERT IGNORE INTO Items (Company, ItemCode, PartNumber, ItemDescription, Category, SubCategory, UOM, Supplier, UnitCost, RetailPrice,
                          WholeSalePrice, MinDiscountQnty, WholeSalePrice2, MinQty2, IsTaxable, VATPerc, VATInclusive, ReorderLevel, CreatedBy)
VALUES ('001', 'ITM00001', '6001000000011', 'Sugar 1kg', 'Groceries', 'Sugar', 'PCS', 'SUP001', 120, 150, 140, 10, 135, 50, 0, 16, 1, 20, 'admin'),
       ('001', 'ITM00002', '6001000000028', 'Cooking Oil 1L', 'Groceries', 'Cooking Oil', 'LTR', 'SUP001', 250, 300, 290, 12, 280, 48, 1, 16, 1, 10, 'admin'),
       ('001', 'ITM00003', '6001000000035', 'Bar Soap 800g', 'Household', 'Soaps', 'PCS', 'SUP001', 90, 120, 110, 20, 105, 100, 1, 16, 1, 30, 'admin');

-- Opening stock at HQ.
INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, UnitPrice, Description, UserName)
SELECT s.Company, 'HQ', s.ItemCode, i.UOM, '2024-01-01', 'OPENING', 'OPENING', s.Qty, 0, i.UnitCost, i.RetailPrice, 'Opening stock', 'admin'
FROM (SELECT '001' AS Company, 'ITM00001' AS ItemCode, 100 AS Qty UNION ALL SELECT '001', 'ITM00002', 50 UNION ALL SELECT '001', 'ITM00003', 200) s
JOIN Items i ON i.Company = s.Company AND i.ItemCode = s.ItemCode
WHERE NOT EXISTS (SELECT 1 FROM StockLedger l WHERE l.Company = s.Company AND l.ItemCode = s.ItemCode AND l.DocType = 'OPENING');

INSERT IGNORE INTO SetCodes (Category, Code, Description, SortOrder) VALUES
 ('UOM', 'PCS', 'Pieces', 1), ('UOM', 'KG', 'Kilograms', 2), ('UOM', 'LTR', 'Litres', 3), ('UOM', 'MTR', 'Metres', 4),
 ('UOM', 'BOX', 'Box', 5), ('UOM', 'CTN', 'Carton', 6), ('UOM', 'PKT', 'Packet', 7), ('UOM', 'DZN', 'Dozen', 8),
 ('UOM', 'PAIR', 'Pair', 9), ('UOM', 'SET', 'Set', 10), ('UOM', 'UNIT', 'Unit', 11),
 ('CURRENCY', 'KES', 'Kenya Shilling', 1), ('CURRENCY', 'USD', 'US Dollar', 2), ('CURRENCY', 'EUR', 'Euro', 3),
 ('CURRENCY', 'GBP', 'British Pound', 4), ('CURRENCY', 'UGX', 'Uganda Shilling', 5), ('CURRENCY', 'TZS', 'Tanzania Shilling', 6),
 ('COMPANYTYPE', 'Retail', 'Retail', 1), ('COMPANYTYPE', 'Wholesale', 'Wholesale', 2), ('COMPANYTYPE', 'Clothing', 'Clothing', 3),
 ('COMPANYTYPE', 'Motorcycles', 'Motorcycles', 4), ('COMPANYTYPE', 'Hardware', 'Hardware', 5), ('COMPANYTYPE', 'Pharmacy', 'Pharmacy', 6),
 ('BUSINESSTYPE', 'Shop', 'Shop', 1), ('BUSINESSTYPE', 'Supermarket', 'Supermarket', 2), ('BUSINESSTYPE', 'Distributor', 'Distributor', 3),
 ('BUSINESSTYPE', 'Boutique', 'Boutique', 4), ('BUSINESSTYPE', 'Motorcycle Dealer', 'Motorcycle Dealer', 5), ('BUSINESSTYPE', 'Other', 'Other', 6),
 ('BANK', 'KCB', 'KCB Bank', 1), ('BANK', 'EQUITY', 'Equity Bank', 2), ('BANK', 'COOP', 'Co-operative Bank', 3),
 ('BANK', 'NCBA', 'NCBA Bank', 4), ('BANK', 'ABSA', 'Absa Bank Kenya', 5), ('BANK', 'STANBIC', 'Stanbic Bank', 6),
 ('BANK', 'DTB', 'Diamond Trust Bank', 7), ('BANK', 'FAMILY', 'Family Bank', 8),
 ('CUSTOMERTYPE', 'Individual', 'Individual', 1), ('CUSTOMERTYPE', 'Corporate', 'Corporate', 2),
 ('PAYMENTMODE', 'CASH', 'Cash', 1), ('PAYMENTMODE', 'MPESA', 'M-Pesa', 2), ('PAYMENTMODE', 'BANK', 'Bank', 3),
 ('PAYMENTMODE', 'CHEQUE', 'Cheque', 4), ('PAYMENTMODE', 'CREDIT', 'Credit', 5),
 ('TRANSFERTYPE', 'Internal', 'Internal transfer', 1),
 ('HOSTINGTYPE', 'Cloud', 'Cloud', 1), ('HOSTINGTYPE', 'OnPremise', 'On premise', 2),
 ('HOSTINGPAYMODE', 'Monthly', 'Monthly', 1), ('HOSTINGPAYMODE', 'Annually', 'Annually', 2),
 ('COUNTY', 'Mombasa', 'Mombasa', 1), ('COUNTY', 'Kwale', 'Kwale', 2), ('COUNTY', 'Kilifi', 'Kilifi', 3),
 ('COUNTY', 'Tana River', 'Tana River', 4), ('COUNTY', 'Lamu', 'Lamu', 5), ('COUNTY', 'Taita Taveta', 'Taita Taveta', 6),
 ('COUNTY', 'Garissa', 'Garissa', 7), ('COUNTY', 'Wajir', 'Wajir', 8), ('COUNTY', 'Mandera', 'Mandera', 9),
 ('COUNTY', 'Marsabit', 'Marsabit', 10), ('COUNTY', 'Isiolo', 'Isiolo', 11), ('COUNTY', 'Meru', 'Meru', 12),
 ('COUNTY', 'Tharaka Nithi', 'Tharaka Nithi', 13), ('COUNTY', 'Embu', 'Embu', 14), ('COUNTY', 'Kitui', 'Kitui', 15),
 ('COUNTY', 'Machakos', 'Machakos', 16), ('COUNTY', 'Makueni', 'Makueni', 17), ('COUNTY', 'Nyandarua', 'Nyandarua', 18),
 ('COUNTY', 'Nyeri', 'Nyeri', 19), ('COUNTY', 'Kirinyaga', 'Kirinyaga', 20), ('COUNTY', 'Murang''a', 'Murang''a', 21),
 ('COUNTY', 'Kiambu', 'Kiambu', 22), ('COUNTY', 'Turkana', 'Turkana', 23), ('COUNTY', 'West Pokot', 'West Pokot', 24),
 ('COUNTY', 'Samburu', 'Samburu', 25), ('COUNTY', 'Trans Nzoia', 'Trans Nzoia', 26), ('COUNTY', 'Uasin Gishu', 'Uasin Gishu', 27),
 ('COUNTY', 'Elgeyo Marakwet', 'Elgeyo Marakwet', 28), ('COUNTY', 'Nandi', 'Nandi', 29), ('COUNTY', 'Baringo', 'Baringo', 30),
 ('COUNTY', 'Laikipia', 'Laikipia', 31), ('COUNTY', 'Nakuru', 'Nakuru', 32), ('COUNTY', 'Narok', 'Narok', 33),
 ('COUNTY', 'Kajiado', 'Kajiado', 34), ('COUNTY', 'Kericho', 'Kericho', 35), ('COUNTY', 'Bomet', 'Bomet', 36),
 ('COUNTY', 'Kakamega', 'Kakamega', 37), ('COUNTY', 'Vihiga', 'Vihiga', 38), ('COUNTY', 'Bungoma', 'Bungoma', 39),
 ('COUNTY', 'Busia', 'Busia', 40), ('COUNTY', 'Siaya', 'Siaya', 41), ('COUNTY', 'Kisumu', 'Kisumu', 42),
 ('COUNTY', 'Homa Bay', 'Homa Bay', 43), ('COUNTY', 'Migori', 'Migori', 44), ('COUNTY', 'Kisii', 'Kisii', 45),
 ('COUNTY', 'Nyamira', 'Nyamira', 46), ('COUNTY', 'Nairobi', 'Nairobi', 47);

DELIMITER $$

-- Internal helpers (not called by the C#).
-- Text date from the client ('YYYY-MM-DD[ HH:MM[:SS]]' or with 'T'); NULL when empty or not of that form.
DROP FUNCTION IF EXISTS fnItemsParseDate $$
CREATE FUNCTION fnItemsParseDate(s VARCHAR(50)) RETURNS DATETIME DETERMINISTIC
BEGIN
  DECLARE t VARCHAR(50) DEFAULT REPLACE(TRIM(COALESCE(s, '')), 'T', ' ');
  IF t REGEXP '^[0-9]{4}-[0-9]{2}-[0-9]{2}( [0-9]{2}:[0-9]{2}(:[0-9]{2})?)?' THEN
    RETURN CAST(LEFT(t, 19) AS DATETIME);
  END IF;
  RETURN NULL;
END $$

-- Text number from a spreadsheet ('1,200.50', '16%'); 0 when empty, NULL when not a number.
DROP FUNCTION IF EXISTS fnItemsToDecimal $$
CREATE FUNCTION fnItemsToDecimal(s VARCHAR(100)) RETURNS DECIMAL(18,2) DETERMINISTIC
BEGIN
  DECLARE t VARCHAR(100) DEFAULT REPLACE(REPLACE(TRIM(COALESCE(s, '')), ',', ''), '%', '');
  IF t = '' THEN RETURN 0; END IF;
  IF t REGEXP '^-?[0-9]+(\\.[0-9]+)?$' OR t REGEXP '^-?\\.[0-9]+$' THEN RETURN CAST(t AS DECIMAL(18,2)); END IF;
  RETURN NULL;
END $$

-- Text flag ('1', 'true', 'yes', 'y', 'inclusive') -> 1, anything else -> 0.
DROP FUNCTION IF EXISTS fnItemsToFlag $$
CREATE FUNCTION fnItemsToFlag(s VARCHAR(50)) RETURNS TINYINT DETERMINISTIC
BEGIN
  RETURN IF(LOWER(TRIM(COALESCE(s, ''))) IN ('1', 'true', 'yes', 'y', 'inclusive'), 1, 0);
END $$

-- Sets an item's prices in one branch (the main warehouse's also become the item master's base prices)
-- and records the change in PriceAdjustments. NULL arguments keep the current value.
DROP PROCEDURE IF EXISTS pItemsSetBranchPrices $$
CREATE PROCEDURE pItemsSetBranchPrices(pCompany VARCHAR(20), pBranch VARCHAR(20), pItemCode VARCHAR(30),
  pUnitCost DECIMAL(18,2), pRetailPrice DECIMAL(18,2), pWholeSalePrice DECIMAL(18,2), pMinDiscountQnty DECIMAL(18,2),
  pWholeSalePrice2 DECIMAL(18,2), pMinQty2 DECIMAL(18,2), pReorderLevel DECIMAL(18,2), pSource VARCHAR(50),
  pUserName VARCHAR(100), pTransDate DATETIME)
BEGIN
  DECLARE vCost, vRetail, vWS, vMin, vWS2, vMin2, vReorder DECIMAL(18,2);
  DECLARE CONTINUE HANDLER FOR NOT FOUND BEGIN END;  -- handled here, so it never reaches a caller's cursor handler
  SELECT v.UnitCost, v.RetailPrice, v.WholeSalePrice, v.MinDiscountQnty, v.WholeSalePrice2, v.MinQty2, v.ReorderLevel
    INTO vCost, vRetail, vWS, vMin, vWS2, vMin2, vReorder
    FROM vItemBranchPrices v WHERE v.Company = pCompany AND v.Branch = pBranch AND v.ItemCode = pItemCode LIMIT 1;
  INSERT INTO ItemBranchPrices (Company, Branch, ItemCode, UnitCost, RetailPrice, WholeSalePrice, MinDiscountQnty,
                                WholeSalePrice2, MinQty2, ReorderLevel, UpdatedBy, UpdatedDate)
  VALUES (pCompany, pBranch, pItemCode, COALESCE(pUnitCost, vCost, 0), COALESCE(pRetailPrice, vRetail, 0),
          COALESCE(pWholeSalePrice, vWS, 0), COALESCE(pMinDiscountQnty, vMin, 0), COALESCE(pWholeSalePrice2, vWS2, 0),
          COALESCE(pMinQty2, vMin2, 0), COALESCE(pReorderLevel, vReorder, 0), pUserName, NOW())
  ON DUPLICATE KEY UPDATE UnitCost = VALUES(UnitCost), RetailPrice = VALUES(RetailPrice), WholeSalePrice = VALUES(WholeSalePrice),
    MinDiscountQnty = VALUES(MinDiscountQnty), WholeSalePrice2 = VALUES(WholeSalePrice2), MinQty2 = VALUES(MinQty2),
    ReorderLevel = VALUES(ReorderLevel), UpdatedBy = VALUES(UpdatedBy), UpdatedDate = VALUES(UpdatedDate);
  IF EXISTS (SELECT 1 FROM Branches b WHERE b.Company = pCompany AND b.BranchCode = pBranch AND b.IsMainWarehouse = 1) THEN
    UPDATE Items i JOIN ItemBranchPrices p ON p.Company = i.Company AND p.ItemCode = i.ItemCode AND p.Branch = pBranch
       SET i.UnitCost = p.UnitCost, i.RetailPrice = p.RetailPrice, i.WholeSalePrice = p.WholeSalePrice,
           i.MinDiscountQnty = p.MinDiscountQnty, i.WholeSalePrice2 = p.WholeSalePrice2, i.MinQty2 = p.MinQty2,
           i.ReorderLevel = p.ReorderLevel, i.UpdatedBy = pUserName, i.UpdatedDate = NOW()
     WHERE i.Company = pCompany AND i.ItemCode = pItemCode;
  END IF;
  INSERT INTO PriceAdjustments (Company, Branch, ItemCode, TransDate, OldUnitCost, NewUnitCost, OldRetailPrice, NewRetailPrice,
                                OldWholeSalePrice, NewWholeSalePrice, OldWholeSalePrice2, NewWholeSalePrice2, Source, UserName)
  SELECT pCompany, pBranch, pItemCode, COALESCE(pTransDate, NOW()), vCost, p.UnitCost, vRetail, p.RetailPrice, vWS, p.WholeSalePrice,
         vWS2, p.WholeSalePrice2, pSource, pUserName
    FROM ItemBranchPrices p WHERE p.Company = pCompany AND p.Branch = pBranch AND p.ItemCode = pItemCode;
END $$

-- Stock balance of an item in a branch, as of a moment (NULL = now). For every area's stock checks.
DROP FUNCTION IF EXISTS fnStockBalance $$
CREATE FUNCTION fnStockBalance(pCompany VARCHAR(20), pBranch VARCHAR(20), pItemCode VARCHAR(30), pAsOf DATETIME)
RETURNS DECIMAL(18,2) READS SQL DATA
BEGIN
  RETURN COALESCE((SELECT SUM(l.QtyIn) - SUM(l.QtyOut) FROM StockLedger l
                    WHERE l.Company = pCompany AND l.Branch = pBranch AND l.ItemCode = pItemCode
                      AND (pAsOf IS NULL OR l.TransDate <= pAsOf)), 0);
END $$

-- LoadItemCategories (Service.UserAccountsAndLookups.cs)
DROP PROCEDURE IF EXISTS spGetItemCategories $$
CREATE PROCEDURE spGetItemCategories(Company VARCHAR(20))
BEGIN
  SELECT c.Category FROM ItemCategories c WHERE c.Company = Company ORDER BY c.Category;
END $$

-- LoadItemSubCategories (Service.UserAccountsAndLookups.cs)
DROP PROCEDURE IF EXISTS spGetItemSubCategories $$
CREATE PROCEDURE spGetItemSubCategories(Company VARCHAR(20), Category VARCHAR(100))
BEGIN
  SELECT s.SubCategory FROM ItemSubCategories s WHERE s.Company = Company AND s.Category = Category ORDER BY s.SubCategory;
END $$

-- LoadSupplierCodes (Service.UserAccountsAndLookups.cs)
DROP PROCEDURE IF EXISTS Sp_GetSupplierCode $$
CREATE PROCEDURE Sp_GetSupplierCode(Company VARCHAR(20))
BEGIN
  SELECT s.SupplierCode, s.SupplierName FROM Suppliers s WHERE s.Company = Company AND s.IsActive = 1 ORDER BY s.SupplierName;
END $$

-- LoadSetCodesPerCategory (Service.UserAccountsAndLookups.cs)
DROP PROCEDURE IF EXISTS sp_REBGetSetCodesPerCategory $$
CREATE PROCEDURE sp_REBGetSetCodesPerCategory(Category VARCHAR(50), UserID VARCHAR(100), WorkStation VARCHAR(100))
BEGIN
  SELECT s.Code, s.Description FROM SetCodes s WHERE s.Category = Category ORDER BY s.SortOrder, s.Description;
END $$

-- LoadStoreBranches (Service.ItemsAndCategories.cs)
DROP PROCEDURE IF EXISTS Sp_GetStoreBranchCode $$
CREATE PROCEDURE Sp_GetStoreBranchCode(Company VARCHAR(20))
BEGIN
  SELECT b.BranchCode AS StoreBranchCode, b.BranchName AS StoreBranchName
    FROM Branches b WHERE b.Company = Company AND b.IsActive = 1
   ORDER BY b.IsMainWarehouse DESC, b.BranchCode;
END $$

-- LoadItemCodes (Service.ItemsAndCategories.cs): active items; Company = the item's supplier name.
DROP PROCEDURE IF EXISTS Sp_GetItemCodes $$
CREATE PROCEDURE Sp_GetItemCodes(Company VARCHAR(20))
BEGIN
  SELECT i.ItemCode, CONCAT(i.PartNumber, ' - ', i.ItemDescription) AS ItemDescriptionOnline, i.PartNumber, i.ItemDescription,
         COALESCE(i.Category, '') AS Category, COALESCE(s.SupplierName, i.Supplier, '') AS Company, i.UnitCost
    FROM Items i LEFT JOIN Suppliers s ON s.Company = i.Company AND s.SupplierCode = i.Supplier
   WHERE i.Company = Company AND i.IsActive = 1
   ORDER BY i.ItemDescription;
END $$

-- SaveItem (Service.ItemsAndCategories.cs): new item with a generated ItemCode (ITMnnnnn); PartNumber = @BarCode (the new
-- ItemCode when empty); the category comes from the sub-category; @PrymarySupplier = a supplier code or name.
DROP PROCEDURE IF EXISTS sp_SaveItem $$
CREATE PROCEDURE sp_SaveItem(Agency VARCHAR(20), ItemDescription VARCHAR(200), SubCategory VARCHAR(100),
  UnitOfMeasurement VARCHAR(20), UnitCost DECIMAL(18,2), RetailPrice DECIMAL(18,2), IsTaxable TINYINT(1), BarCode VARCHAR(50),
  SalesVATInclusive TINYINT(1), PrymarySupplier VARCHAR(200), UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  DECLARE vCategory VARCHAR(100);
  DECLARE vSupplier VARCHAR(30);
  DECLARE vItemCode VARCHAR(30);
  IF TRIM(COALESCE(ItemDescription, '')) = '' THEN SELECT 'Item description is required' AS Result; LEAVE proc; END IF;
  SET vCategory = (SELECT s.Category FROM ItemSubCategories s WHERE s.Company = Agency AND s.SubCategory = SubCategory LIMIT 1);
  IF vCategory IS NULL THEN SELECT CONCAT('Unknown sub-category ', COALESCE(SubCategory, '')) AS Result; LEAVE proc; END IF;
  IF TRIM(COALESCE(PrymarySupplier, '')) <> '' THEN
    SET vSupplier = (SELECT s.SupplierCode FROM Suppliers s WHERE s.Company = Agency
                      AND (s.SupplierCode = PrymarySupplier OR s.SupplierName = PrymarySupplier) LIMIT 1);
    IF vSupplier IS NULL THEN SELECT CONCAT('Unknown supplier ', PrymarySupplier) AS Result; LEAVE proc; END IF;
  END IF;
  IF TRIM(COALESCE(BarCode, '')) <> '' AND EXISTS (SELECT 1 FROM Items i WHERE i.Company = Agency AND i.PartNumber = TRIM(BarCode)) THEN
    SELECT CONCAT('An item with part number ', TRIM(BarCode), ' already exists') AS Result; LEAVE proc;
  END IF;
  SET vItemCode = CONCAT('ITM', LPAD(COALESCE((SELECT MAX(CAST(SUBSTRING(i.ItemCode, 4) AS UNSIGNED)) FROM Items i
                   WHERE i.Company = Agency AND i.ItemCode REGEXP '^ITM[0-9]+$'), 0) + 1, 5, '0'));
  INSERT INTO Items (Company, ItemCode, PartNumber, ItemDescription, Category, SubCategory, UOM, Supplier, UnitCost, RetailPrice,
                     IsTaxable, VATInclusive, CreatedBy, CreatedDate)
  VALUES (Agency, vItemCode, COALESCE(NULLIF(TRIM(BarCode), ''), vItemCode), TRIM(ItemDescription), vCategory, SubCategory,
          COALESCE(NULLIF(TRIM(UnitOfMeasurement), ''), 'PCS'), vSupplier, COALESCE(UnitCost, 0), COALESCE(RetailPrice, 0),
          COALESCE(IsTaxable, 0), COALESCE(SalesVATInclusive, 1), UserID, NOW());
  SELECT '1' AS Result, vItemCode AS ItemCode;
END $$

-- UPDateItem (Service.ItemsAndCategories.cs): item master details, and the item's prices and levels in @Branch
-- (the main warehouse when empty; the main warehouse's prices are the master's).
DROP PROCEDURE IF EXISTS sp_UPDateItem $$
CREATE PROCEDURE sp_UPDateItem(Agency VARCHAR(20), Branch VARCHAR(20), ItemCode VARCHAR(30), ItemDescription VARCHAR(200),
  SubCategory VARCHAR(100), UnitCost DECIMAL(18,2), RetailPrice DECIMAL(18,2), RetailPrice2 DECIMAL(18,2), IsTaxable TINYINT(1),
  WSSellingPrice DECIMAL(18,2), PrymarySupplier VARCHAR(200), Reorderlevel DOUBLE, MinQty DOUBLE, UserID VARCHAR(100),
  WorkStation VARCHAR(100), UOM VARCHAR(20), MinQty2 DOUBLE, SalesVATInclusive TINYINT(1))
proc: BEGIN
  DECLARE vBranch VARCHAR(20);
  DECLARE vCategory VARCHAR(100);
  DECLARE vSupplier VARCHAR(30);
  IF NOT EXISTS (SELECT 1 FROM Items i WHERE i.Company = Agency AND i.ItemCode = ItemCode) THEN
    SELECT CONCAT('Unknown item ', COALESCE(ItemCode, '')) AS Result; LEAVE proc;
  END IF;
  SET vBranch = COALESCE(NULLIF(TRIM(Branch), ''),
                (SELECT b.BranchCode FROM Branches b WHERE b.Company = Agency AND b.IsMainWarehouse = 1 LIMIT 1));
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Agency AND b.BranchCode = vBranch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Result; LEAVE proc;
  END IF;
  IF TRIM(COALESCE(SubCategory, '')) <> '' THEN
    SET vCategory = (SELECT s.Category FROM ItemSubCategories s WHERE s.Company = Agency AND s.SubCategory = SubCategory LIMIT 1);
    IF vCategory IS NULL THEN SELECT CONCAT('Unknown sub-category ', SubCategory) AS Result; LEAVE proc; END IF;
  END IF;
  IF TRIM(COALESCE(PrymarySupplier, '')) <> '' THEN
    SET vSupplier = (SELECT s.SupplierCode FROM Suppliers s WHERE s.Company = Agency
                      AND (s.SupplierCode = PrymarySupplier OR s.SupplierName = PrymarySupplier) LIMIT 1);
    IF vSupplier IS NULL THEN SELECT CONCAT('Unknown supplier ', PrymarySupplier) AS Result; LEAVE proc; END IF;
  END IF;
  UPDATE Items i
     SET i.ItemDescription = COALESCE(NULLIF(TRIM(ItemDescription), ''), i.ItemDescription),
         i.Category = COALESCE(vCategory, i.Category), i.SubCategory = IF(vCategory IS NULL, i.SubCategory, SubCategory),
         i.UOM = COALESCE(NULLIF(TRIM(UOM), ''), i.UOM), i.Supplier = COALESCE(vSupplier, i.Supplier),
         i.IsTaxable = COALESCE(IsTaxable, i.IsTaxable), i.VATInclusive = COALESCE(SalesVATInclusive, i.VATInclusive),
         i.UpdatedBy = UserID, i.UpdatedDate = NOW()
   WHERE i.Company = Agency AND i.ItemCode = ItemCode;
  CALL pItemsSetBranchPrices(Agency, vBranch, ItemCode, UnitCost, RetailPrice, WSSellingPrice, MinQty, RetailPrice2, MinQty2,
                             Reorderlevel, 'UPDateItem', UserID, NOW());
  SELECT '1' AS Result;
END $$

-- SaveItemCategories (Service.ItemsAndCategories.cs)
DROP PROCEDURE IF EXISTS spSaveItemCategories $$
CREATE PROCEDURE spSaveItemCategories(Company VARCHAR(20), Category VARCHAR(100), UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  IF TRIM(COALESCE(Category, '')) = '' THEN SELECT 'Category is required' AS Result; LEAVE proc; END IF;
  IF EXISTS (SELECT 1 FROM ItemCategories c WHERE c.Company = Company AND c.Category = TRIM(Category)) THEN
    SELECT CONCAT('Category ', TRIM(Category), ' already exists') AS Result; LEAVE proc;
  END IF;
  INSERT INTO ItemCategories (Company, Category, CreatedBy, CreatedDate) VALUES (Company, TRIM(Category), UserID, NOW());
  SELECT '1' AS Result;
END $$

-- DeleteItemCategories (Service.ItemsAndCategories.cs)
DROP PROCEDURE IF EXISTS spDeleteItemCategories $$
CREATE PROCEDURE spDeleteItemCategories(Company VARCHAR(20), Category VARCHAR(100), UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM ItemCategories c WHERE c.Company = Company AND c.Category = Category) THEN
    SELECT CONCAT('Unknown category ', COALESCE(Category, '')) AS Result; LEAVE proc;
  END IF;
  IF EXISTS (SELECT 1 FROM ItemSubCategories s WHERE s.Company = Company AND s.Category = Category)
     OR EXISTS (SELECT 1 FROM Items i WHERE i.Company = Company AND i.Category = Category) THEN
    SELECT CONCAT('Category ', Category, ' has sub-categories or items and cannot be deleted') AS Result; LEAVE proc;
  END IF;
  DELETE c FROM ItemCategories c WHERE c.Company = Company AND c.Category = Category;
  SELECT '1' AS Result;
END $$

-- SelectAllItemCategories (Service.ItemsAndCategories.cs)
DROP PROCEDURE IF EXISTS spSelectAllItemCategories $$
CREATE PROCEDURE spSelectAllItemCategories(Company VARCHAR(20), UserID VARCHAR(100), WorkStation VARCHAR(100))
BEGIN
  SELECT c.Company, c.Category FROM ItemCategories c WHERE c.Company = Company ORDER BY c.Category;
END $$

-- SaveItemSubCategories (Service.ItemMasterAndStockTransfers.cs)
DROP PROCEDURE IF EXISTS spSaveItemSubCategories $$
CREATE PROCEDURE spSaveItemSubCategories(Company VARCHAR(20), Category VARCHAR(100), SubCategory VARCHAR(100),
  UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM ItemCategories c WHERE c.Company = Company AND c.Category = Category) THEN
    SELECT CONCAT('Unknown category ', COALESCE(Category, '')) AS Result; LEAVE proc;
  END IF;
  IF TRIM(COALESCE(SubCategory, '')) = '' THEN SELECT 'Sub-category is required' AS Result; LEAVE proc; END IF;
  IF EXISTS (SELECT 1 FROM ItemSubCategories s WHERE s.Company = Company AND s.SubCategory = TRIM(SubCategory)) THEN
    SELECT CONCAT('Sub-category ', TRIM(SubCategory), ' already exists') AS Result; LEAVE proc;
  END IF;
  INSERT INTO ItemSubCategories (Company, SubCategory, Category, CreatedBy, CreatedDate)
  VALUES (Company, TRIM(SubCategory), Category, UserID, NOW());
  SELECT '1' AS Result;
END $$

-- DeleteItemSubCategories (Service.ItemMasterAndStockTransfers.cs)
DROP PROCEDURE IF EXISTS spDeleteItemSubCategories $$
CREATE PROCEDURE spDeleteItemSubCategories(Company VARCHAR(20), Category VARCHAR(100), SubCategory VARCHAR(100),
  UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM ItemSubCategories s WHERE s.Company = Company AND s.Category = Category AND s.SubCategory = SubCategory) THEN
    SELECT CONCAT('Unknown sub-category ', COALESCE(SubCategory, ''), ' in category ', COALESCE(Category, '')) AS Result; LEAVE proc;
  END IF;
  IF EXISTS (SELECT 1 FROM Items i WHERE i.Company = Company AND i.SubCategory = SubCategory) THEN
    SELECT CONCAT('Sub-category ', SubCategory, ' has items and cannot be deleted') AS Result; LEAVE proc;
  END IF;
  DELETE s FROM ItemSubCategories s WHERE s.Company = Company AND s.SubCategory = SubCategory;
  SELECT '1' AS Result;
END $$

-- SelectAllItemSubCategories (Service.ItemMasterAndStockTransfers.cs)
DROP PROCEDURE IF EXISTS spSelectAllItemSubCategories $$
CREATE PROCEDURE spSelectAllItemSubCategories(Company VARCHAR(20), UserID VARCHAR(100), WorkStation VARCHAR(100))
BEGIN
  SELECT s.Company, s.Category, s.SubCategory FROM ItemSubCategories s WHERE s.Company = Company ORDER BY s.Category, s.SubCategory;
END $$

-- GetItemMasterDropdowns (Service.ItemMasterAndStockTransfers.cs): JSON arrays of {"value","label"} for categories, suppliers and UOMs.
DROP PROCEDURE IF EXISTS spGetItemMasterDropDowns $$
CREATE PROCEDURE spGetItemMasterDropDowns(Company VARCHAR(20), UserID VARCHAR(100))
BEGIN
  SELECT '1' AS ResponseCode, 'Success' AS ResponseDesc,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('value', c.Category, 'label', c.Category) ORDER BY c.Category)
                FROM ItemCategories c WHERE c.Company = Company), '[]') AS itemcategores,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('value', s.SupplierCode, 'label', s.SupplierName) ORDER BY s.SupplierName)
                FROM Suppliers s WHERE s.Company = Company AND s.IsActive = 1), '[]') AS suppliers,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('value', u.Code, 'label', u.Description) ORDER BY u.SortOrder)
                FROM SetCodes u WHERE u.Category = 'UOM'), '[]') AS uoms;
END $$

-- DeleteItem (Service.ItemMasterAndStockTransfers.cs): only an item without stock movements, documents, or lines waiting in a
-- sales cart, stock-transfer or purchase buffer (tables of the stock, sales and purchases areas).
DROP PROCEDURE IF EXISTS sp_DeleteItem $$
CREATE PROCEDURE sp_DeleteItem(CompCode VARCHAR(20), ItemCode VARCHAR(30), UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM Items i WHERE i.Company = CompCode AND i.ItemCode = ItemCode) THEN
    SELECT CONCAT('Unknown item ', COALESCE(ItemCode, '')) AS Result; LEAVE proc;
  END IF;
  IF EXISTS (SELECT 1 FROM StockLedger l WHERE l.Company = CompCode AND l.ItemCode = ItemCode)
     OR EXISTS (SELECT 1 FROM SalesLines x WHERE x.Company = CompCode AND x.ItemCode = ItemCode)
     OR EXISTS (SELECT 1 FROM PurchaseReceiptLines x WHERE x.Company = CompCode AND x.ItemCode = ItemCode)
     OR EXISTS (SELECT 1 FROM StockTransferLines x WHERE x.Company = CompCode AND x.ItemCode = ItemCode) THEN
    SELECT CONCAT('Item ', ItemCode, ' has stock transactions and cannot be deleted; deactivate it instead') AS Result; LEAVE proc;
  END IF;
  IF EXISTS (SELECT 1 FROM SalesBuffer x WHERE x.Company = CompCode AND x.ItemCode = ItemCode)
     OR EXISTS (SELECT 1 FROM StockTransferBuffer x WHERE x.Company = CompCode AND x.ItemCode = ItemCode)
     OR EXISTS (SELECT 1 FROM PurchaseReceiptBuffer x WHERE x.Company = CompCode AND x.ItemCode = ItemCode) THEN
    SELECT CONCAT('Item ', ItemCode, ' is in an unsaved sale, transfer or purchase and cannot be deleted') AS Result; LEAVE proc;
  END IF;
  DELETE p FROM ItemBranchPrices p WHERE p.Company = CompCode AND p.ItemCode = ItemCode;
  DELETE i FROM Items i WHERE i.Company = CompCode AND i.ItemCode = ItemCode;
  SELECT '1' AS Result;
END $$

-- AddItemInActivation (Service.ItemMasterAndStockTransfers.cs)
DROP PROCEDURE IF EXISTS spSaveItemInActivation $$
CREATE PROCEDURE spSaveItemInActivation(Company VARCHAR(20), ItemCode VARCHAR(30), UserID VARCHAR(100))
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM Items i WHERE i.Company = Company AND i.ItemCode = ItemCode) THEN
    SELECT CONCAT('Unknown item ', COALESCE(ItemCode, '')) AS Result; LEAVE proc;
  END IF;
  IF EXISTS (SELECT 1 FROM Items i WHERE i.Company = Company AND i.ItemCode = ItemCode AND i.IsActive = 0) THEN
    SELECT CONCAT('Item ', ItemCode, ' is already inactive') AS Result; LEAVE proc;
  END IF;
  UPDATE Items i SET i.IsActive = 0, i.UpdatedBy = UserID, i.UpdatedDate = NOW() WHERE i.Company = Company AND i.ItemCode = ItemCode;
  SELECT '1' AS Result;
END $$

-- AddItemImportOnlyJson (Service.ImportsAndStockTransfers.cs), step 1 for each spreadsheet row: check the row and stage it in the
-- caller's buffer. All values arrive as text; @Supplier is the row's "Company" (supplier code or name).
DROP PROCEDURE IF EXISTS spSaveItemMasterImportBuffer $$
CREATE PROCEDURE spSaveItemMasterImportBuffer(Company VARCHAR(20), Supplier VARCHAR(200), PartNumber VARCHAR(100),
  ItemDescription VARCHAR(300), UOM VARCHAR(50), Category VARCHAR(100), SubCategory VARCHAR(100), UnitCost VARCHAR(100),
  RetailPrice VARCHAR(100), WholeSalePrice VARCHAR(100), MinDiscountQnty VARCHAR(100), VATPerc VARCHAR(100),
  VATInclusive VARCHAR(50), UserName VARCHAR(100))
proc: BEGIN
  DECLARE vPart VARCHAR(100) DEFAULT TRIM(COALESCE(PartNumber, ''));
  DECLARE vCategory VARCHAR(100) DEFAULT TRIM(COALESCE(Category, ''));
  DECLARE vSub VARCHAR(100) DEFAULT TRIM(COALESCE(SubCategory, ''));
  DECLARE vOwner VARCHAR(100);
  DECLARE vCost, vRetail, vWS, vMin, vVAT DECIMAL(18,2);
  DELETE b FROM ItemImportBuffer b WHERE b.Company = Company AND b.UserName = UserName;
  IF vPart = '' THEN SELECT 'Part number is required' AS Result; LEAVE proc; END IF;
  IF CHAR_LENGTH(vPart) > 50 THEN SELECT CONCAT('Part number ', vPart, ' is too long') AS Result; LEAVE proc; END IF;
  IF TRIM(COALESCE(ItemDescription, '')) = '' THEN SELECT CONCAT('Item description is required for ', vPart) AS Result; LEAVE proc; END IF;
  IF vCategory = '' THEN SELECT CONCAT('Category is required for ', vPart) AS Result; LEAVE proc; END IF;
  IF vSub <> '' THEN
    SET vOwner = (SELECT s.Category FROM ItemSubCategories s WHERE s.Company = Company AND s.SubCategory = vSub LIMIT 1);
    IF vOwner IS NOT NULL AND vOwner <> vCategory THEN
      SELECT CONCAT('Sub-category ', vSub, ' belongs to category ', vOwner) AS Result; LEAVE proc;
    END IF;
  END IF;
  SET vCost = fnItemsToDecimal(UnitCost), vRetail = fnItemsToDecimal(RetailPrice), vWS = fnItemsToDecimal(WholeSalePrice),
      vMin = fnItemsToDecimal(MinDiscountQnty), vVAT = fnItemsToDecimal(VATPerc);
  IF vCost IS NULL OR vCost < 0 THEN SELECT CONCAT('Invalid buying price for ', vPart) AS Result; LEAVE proc; END IF;
  IF vRetail IS NULL OR vRetail < 0 THEN SELECT CONCAT('Invalid retail price for ', vPart) AS Result; LEAVE proc; END IF;
  IF vWS IS NULL OR vWS < 0 THEN SELECT CONCAT('Invalid wholesale price for ', vPart) AS Result; LEAVE proc; END IF;
  IF vMin IS NULL OR vMin < 0 THEN SELECT CONCAT('Invalid wholesale quantity for ', vPart) AS Result; LEAVE proc; END IF;
  IF vVAT IS NULL OR vVAT < 0 OR vVAT > 100 THEN SELECT CONCAT('Invalid VAT % for ', vPart) AS Result; LEAVE proc; END IF;
  INSERT INTO ItemImportBuffer (Company, UserName, Supplier, PartNumber, ItemDescription, UOM, Category, SubCategory, UnitCost,
                                RetailPrice, WholeSalePrice, MinDiscountQnty, IsTaxable, VATPerc, VATInclusive)
  VALUES (Company, UserName, NULLIF(TRIM(Supplier), ''), vPart, LEFT(TRIM(ItemDescription), 200),
          LEFT(COALESCE(NULLIF(TRIM(UOM), ''), 'PCS'), 20), vCategory, NULLIF(vSub, ''), vCost, vRetail, vWS, vMin,
          IF(vVAT > 0, 1, 0), vVAT, IF(TRIM(COALESCE(VATInclusive, '')) = '', 1, fnItemsToFlag(VATInclusive)));
  SELECT '1' AS Result;
END $$

-- AddItemImportOnlyJson (Service.ImportsAndStockTransfers.cs), step 2: the caller's staged row(s) into the item master (new part
-- numbers get a new ItemCode, known ones are updated) with their prices in @Branch (the main warehouse when
-- empty); missing categories, sub-categories and suppliers are created. Empties the buffer.
DROP PROCEDURE IF EXISTS sp_SaveItemImportOnlyMain $$
CREATE PROCEDURE sp_SaveItemImportOnlyMain(Company VARCHAR(20), Branch VARCHAR(20), UserName VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  DECLARE vDone INT DEFAULT 0;
  DECLARE vMsg VARCHAR(500);
  DECLARE vBranch VARCHAR(20);
  DECLARE vID BIGINT;
  DECLARE vSupplierText VARCHAR(200);
  DECLARE vSupplier VARCHAR(30);
  DECLARE vItemCode VARCHAR(30);
  DECLARE cur CURSOR FOR SELECT b.ID, b.Supplier FROM ItemImportBuffer b WHERE b.Company = Company AND b.UserName = UserName ORDER BY b.ID;
  DECLARE CONTINUE HANDLER FOR NOT FOUND SET vDone = 1;
  DECLARE EXIT HANDLER FOR SQLEXCEPTION
  BEGIN
    GET DIAGNOSTICS CONDITION 1 vMsg = MESSAGE_TEXT;
    ROLLBACK;
    SELECT CONCAT('Import failed: ', vMsg) AS Result;
  END;
  SET vBranch = COALESCE(NULLIF(TRIM(Branch), ''),
                (SELECT b.BranchCode FROM Branches b WHERE b.Company = Company AND b.IsMainWarehouse = 1 LIMIT 1));
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = vBranch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Result; LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM ItemImportBuffer b WHERE b.Company = Company AND b.UserName = UserName) THEN
    SELECT 'There is nothing to import' AS Result; LEAVE proc;
  END IF;
  START TRANSACTION;
  INSERT IGNORE INTO ItemCategories (Company, Category, CreatedBy, CreatedDate)
  SELECT DISTINCT b.Company, b.Category, UserName, NOW() FROM ItemImportBuffer b WHERE b.Company = Company AND b.UserName = UserName;
  INSERT IGNORE INTO ItemSubCategories (Company, SubCategory, Category, CreatedBy, CreatedDate)
  SELECT b.Company, b.SubCategory, MIN(b.Category), UserName, NOW() FROM ItemImportBuffer b
   WHERE b.Company = Company AND b.UserName = UserName AND b.SubCategory IS NOT NULL GROUP BY b.Company, b.SubCategory;
  OPEN cur;
  rowloop: LOOP
    FETCH cur INTO vID, vSupplierText;
    IF vDone = 1 THEN LEAVE rowloop; END IF;
    SET vSupplier = NULL;
    IF vSupplierText IS NOT NULL THEN
      SET vSupplier = (SELECT s.SupplierCode FROM Suppliers s WHERE s.Company = Company
                        AND (s.SupplierCode = vSupplierText OR s.SupplierName = vSupplierText) LIMIT 1);
      IF vSupplier IS NULL THEN
        SET vSupplier = CONCAT('SUP', LPAD(COALESCE((SELECT MAX(CAST(SUBSTRING(s.SupplierCode, 4) AS UNSIGNED)) FROM Suppliers s
                         WHERE s.Company = Company AND s.SupplierCode REGEXP '^SUP[0-9]+$'), 0) + 1, 3, '0'));
        INSERT INTO Suppliers (Company, SupplierCode, SupplierName, CreatedBy, CreatedDate)
        VALUES (Company, vSupplier, LEFT(vSupplierText, 200), UserName, NOW());
      END IF;
    END IF;
    SET vItemCode = (SELECT i.ItemCode FROM Items i JOIN ItemImportBuffer b ON b.PartNumber = i.PartNumber
                      WHERE b.ID = vID AND i.Company = Company LIMIT 1);
    IF vItemCode IS NULL THEN
      SET vItemCode = CONCAT('ITM', LPAD(COALESCE((SELECT MAX(CAST(SUBSTRING(i.ItemCode, 4) AS UNSIGNED)) FROM Items i
                       WHERE i.Company = Company AND i.ItemCode REGEXP '^ITM[0-9]+$'), 0) + 1, 5, '0'));
      INSERT INTO Items (Company, ItemCode, PartNumber, ItemDescription, Category, SubCategory, UOM, Supplier, UnitCost, RetailPrice,
                         WholeSalePrice, MinDiscountQnty, IsTaxable, VATPerc, VATInclusive, CreatedBy, CreatedDate)
      SELECT Company, vItemCode, b.PartNumber, b.ItemDescription, b.Category, b.SubCategory, b.UOM, vSupplier, b.UnitCost,
             b.RetailPrice, b.WholeSalePrice, b.MinDiscountQnty, b.IsTaxable, IF(b.VATPerc > 0, b.VATPerc, 16), b.VATInclusive,
             UserName, NOW()
        FROM ItemImportBuffer b WHERE b.ID = vID;
    ELSE
      UPDATE Items i JOIN ItemImportBuffer b ON b.ID = vID
         SET i.ItemDescription = b.ItemDescription, i.Category = b.Category, i.SubCategory = COALESCE(b.SubCategory, i.SubCategory),
             i.UOM = b.UOM, i.Supplier = COALESCE(vSupplier, i.Supplier), i.IsTaxable = b.IsTaxable,
             i.VATPerc = IF(b.VATPerc > 0, b.VATPerc, i.VATPerc), i.VATInclusive = b.VATInclusive, i.IsActive = 1,
             i.UpdatedBy = UserName, i.UpdatedDate = NOW()
       WHERE i.Company = Company AND i.ItemCode = vItemCode;
    END IF;
    CALL pItemsSetBranchPrices(Company, vBranch, vItemCode,
           (SELECT b.UnitCost FROM ItemImportBuffer b WHERE b.ID = vID), (SELECT b.RetailPrice FROM ItemImportBuffer b WHERE b.ID = vID),
           (SELECT b.WholeSalePrice FROM ItemImportBuffer b WHERE b.ID = vID), (SELECT b.MinDiscountQnty FROM ItemImportBuffer b WHERE b.ID = vID),
           NULL, NULL, NULL, 'Import', UserName, NOW());
  END LOOP;
  CLOSE cur;
  DELETE b FROM ItemImportBuffer b WHERE b.Company = Company AND b.UserName = UserName;
  COMMIT;
  SELECT '1' AS Result;
END $$

-- GetItemBasePricePerPriceBandMainwarehouse (Service.Sales.cs): price and tax data of one active item (by
-- ItemCode or PartNumber; the caller sends the PartNumber) in @Branch (the main warehouse when empty).
-- Band A = retail price from 1 unit, band B = wholesale price from MinDiscountQnty, WholeSale2 from MinQnty2.
-- Tax = VAT in the retail price (VATInclusive) or on top of it; BasePrice = without VAT, ExtendedPrice = with VAT;
-- BuyingTax = VAT in/on the unit cost, UnitCostTax = unit cost with VAT. Every column is non-NULL.
DROP PROCEDURE IF EXISTS sp_GetItemBasePricePerPriceBandMainwarehouse $$
CREATE PROCEDURE sp_GetItemBasePricePerPriceBandMainwarehouse(Company VARCHAR(20), Branch VARCHAR(20), ItemCode VARCHAR(50),
  UserName VARCHAR(100))
BEGIN
  DECLARE vBranch VARCHAR(20);
  SET vBranch = COALESCE(NULLIF(TRIM(Branch), ''),
                (SELECT b.BranchCode FROM Branches b WHERE b.Company = Company AND b.IsMainWarehouse = 1 LIMIT 1));
  SELECT x.ItemDescription, x.UOM, x.PartNumber,
         CAST(IF(x.VATInclusive = 1, x.Price - x.PriceTax, x.Price) AS DECIMAL(18,2)) AS BasePrice,
         CAST(IF(x.VATInclusive = 1, x.Price, x.Price + x.PriceTax) AS DECIMAL(18,2)) AS ExtendedPrice,
         x.PriceTax AS Tax, x.UnitCost,
         CAST(IF(x.VATInclusive = 1, x.UnitCost, x.UnitCost + x.CostTax) AS DECIMAL(18,2)) AS UnitCostTax,
         x.IsTaxable, x.VATInclusive, CAST(x.Rate AS DOUBLE) AS VATPerc, CAST(1 AS DOUBLE) AS Muiltiplier,
         x.CostTax AS BuyingTax, CAST(1 AS DOUBLE) AS PriceBandAQty, CAST(x.MinDiscountQnty AS DOUBLE) AS PriceBandBQty,
         x.Price AS CurrentSP, x.WholeSalePrice, CAST(x.MinDiscountQnty AS DOUBLE) AS MinDiscountQnty,
         x.WholeSalePrice2 AS WholeSale2, CAST(x.MinQty2 AS DOUBLE) AS MinQnty2, x.LogBookTransferFee, x.IsCycleSale
    FROM (SELECT v.*, v.RetailPrice AS Price, IF(v.IsTaxable = 1, v.VATPerc, 0) AS Rate,
                 CAST(IF(v.IsTaxable = 0, 0, IF(v.VATInclusive = 1, v.RetailPrice * v.VATPerc / (100 + v.VATPerc),
                                                 v.RetailPrice * v.VATPerc / 100)) AS DECIMAL(18,2)) AS PriceTax,
                 CAST(IF(v.IsTaxable = 0, 0, IF(v.VATInclusive = 1, v.UnitCost * v.VATPerc / (100 + v.VATPerc),
                                                 v.UnitCost * v.VATPerc / 100)) AS DECIMAL(18,2)) AS CostTax
            FROM vItemBranchPrices v
           WHERE v.Company = Company AND v.Branch = vBranch AND v.IsActive = 1
             AND (v.ItemCode = ItemCode OR v.PartNumber = ItemCode)
           ORDER BY (v.PartNumber = ItemCode) DESC LIMIT 1) x;
END $$

-- GetItemsPricesForAdjustmentWholeSalers (Service.PaymentsPricesAndPettyCashBuffer.cs): the active items' prices in @Branch (the main warehouse
-- when empty), with columns named as spSavePriceAdjustmentsWholeSalers takes them back (PacksCost = unit cost,
-- PacksSP = retail price, PacksCostTax/Tax = VAT in/on them), the item's supplier as Company and its stock balance.
DROP PROCEDURE IF EXISTS spGetItemsPricesForAdjustmentWholeSalers $$
CREATE PROCEDURE spGetItemsPricesForAdjustmentWholeSalers(CompCode VARCHAR(20), Branch VARCHAR(20), UserID VARCHAR(100), IsOnline TINYINT(1))
BEGIN
  SELECT v.Branch, v.ItemCode, v.PartNumber, v.ItemDescription, COALESCE(v.Category, '') AS Category,
         COALESCE(v.SubCategory, '') AS ItemSubCategory, v.UOM, COALESCE(s.SupplierName, v.Supplier, '') AS Company,
         v.UnitCost AS PacksCost,
         CAST(IF(v.IsTaxable = 0, 0, IF(v.VATInclusive = 1, v.UnitCost * v.VATPerc / (100 + v.VATPerc), v.UnitCost * v.VATPerc / 100)) AS DECIMAL(18,2)) AS PacksCostTax,
         v.RetailPrice AS PacksSP,
         CAST(IF(v.IsTaxable = 0, 0, IF(v.VATInclusive = 1, v.RetailPrice * v.VATPerc / (100 + v.VATPerc), v.RetailPrice * v.VATPerc / 100)) AS DECIMAL(18,2)) AS Tax,
         v.IsTaxable AS Taxable, v.VATInclusive, v.VATPerc, v.WholeSalePrice AS WSalePrice, v.MinDiscountQnty AS MinQty,
         v.WholeSalePrice2 AS WSalePrice2, v.MinQty2, v.ReorderLevel,
         fnStockBalance(v.Company, v.Branch, v.ItemCode, NULL) AS Balance
    FROM vItemBranchPrices v LEFT JOIN Suppliers s ON s.Company = v.Company AND s.SupplierCode = v.Supplier
   WHERE v.Company = CompCode AND v.IsActive = 1
     AND v.Branch = COALESCE(NULLIF(TRIM(Branch), ''),
                    (SELECT b.BranchCode FROM Branches b WHERE b.Company = CompCode AND b.IsMainWarehouse = 1 LIMIT 1))
   ORDER BY v.ItemDescription;
END $$

-- AddPriceAdjustmentsWholeSalers (Service.PaymentsPricesAndPettyCashBuffer.cs): one item's prices in @Branch (cost, retail, wholesale
-- tiers with their minimum quantities, reorder level), its tax flags, description and sub-category.
-- @PacksCostTax, @Tax and @LineNumber are derived/unused values.
DROP PROCEDURE IF EXISTS spSavePriceAdjustmentsWholeSalers $$
CREATE PROCEDURE spSavePriceAdjustmentsWholeSalers(Company VARCHAR(20), Branch VARCHAR(20), ItemCode VARCHAR(30),
  PacksCost DECIMAL(18,2), PacksCostTax DECIMAL(18,2), PacksSP DECIMAL(18,2), Taxable TINYINT(1), VATInclusive TINYINT(1),
  LineNumber INT, Tax DECIMAL(18,2), WSalePrice DECIMAL(18,2), MinQty DOUBLE, WSalePrice2 DECIMAL(18,2), MinQty2 DOUBLE,
  UserID VARCHAR(100), ReorderLevel DOUBLE, ItemDescription VARCHAR(200), ItemSubCategory VARCHAR(100), TransDate DATETIME)
proc: BEGIN
  DECLARE vCategory VARCHAR(100);
  IF NOT EXISTS (SELECT 1 FROM Items i WHERE i.Company = Company AND i.ItemCode = ItemCode) THEN
    SELECT CONCAT('Unknown item ', COALESCE(ItemCode, '')) AS Result; LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Result; LEAVE proc;
  END IF;
  IF COALESCE(PacksCost, 0) < 0 OR COALESCE(PacksSP, 0) < 0 OR COALESCE(WSalePrice, 0) < 0 OR COALESCE(WSalePrice2, 0) < 0 THEN
    SELECT 'Prices cannot be negative' AS Result; LEAVE proc;
  END IF;
  IF TRIM(COALESCE(ItemSubCategory, '')) <> '' THEN
    SET vCategory = (SELECT s.Category FROM ItemSubCategories s WHERE s.Company = Company AND s.SubCategory = ItemSubCategory LIMIT 1);
    IF vCategory IS NULL THEN SELECT CONCAT('Unknown sub-category ', ItemSubCategory) AS Result; LEAVE proc; END IF;
  END IF;
  UPDATE Items i
     SET i.ItemDescription = COALESCE(NULLIF(TRIM(ItemDescription), ''), i.ItemDescription),
         i.Category = COALESCE(vCategory, i.Category), i.SubCategory = IF(vCategory IS NULL, i.SubCategory, ItemSubCategory),
         i.IsTaxable = COALESCE(Taxable, i.IsTaxable), i.VATInclusive = COALESCE(VATInclusive, i.VATInclusive),
         i.UpdatedBy = UserID, i.UpdatedDate = NOW()
   WHERE i.Company = Company AND i.ItemCode = ItemCode;
  CALL pItemsSetBranchPrices(Company, Branch, ItemCode, PacksCost, PacksSP, WSalePrice, MinQty, WSalePrice2, MinQty2, ReorderLevel,
                             'PriceAdjustmentWholeSalers', UserID, TransDate);
  SELECT '1' AS Result;
END $$

-- AddPriceAdjustmentsRetailJson (Service.PaymentsPricesAndPettyCashBuffer.cs): bulk price update in @Branch. @Data is the C# list serialised:
-- [{"PartNumber":"..","ItemDescription":"..","Category":"..","BP":"120","RetailPrice":"150","Taxable":"Yes",
--   "VATInclusive":"Yes","Qnty":10,"WSalePrice":140.0,"Qnty2":50,"WSalePrice2":135.0,"Company":"..","ItemCode":".."}]
-- An item is found by ItemCode, else PartNumber. BP/RetailPrice/ItemDescription left empty keep the current value;
-- Taxable/VATInclusive: 1/true/yes/y -> on; Category and Company are not changed here.
DROP PROCEDURE IF EXISTS spSavePriceAdjustmentsRetailJson $$
CREATE PROCEDURE spSavePriceAdjustmentsRetailJson(Company VARCHAR(20), Branch VARCHAR(20), Data LONGTEXT, UserID VARCHAR(100),
  TransDate DATETIME)
proc: BEGIN
  DECLARE vDone INT DEFAULT 0;
  DECLARE vCount INT DEFAULT 0;
  DECLARE vMsg VARCHAR(500);
  DECLARE vBad VARCHAR(100);
  DECLARE vItemCode VARCHAR(30);
  DECLARE vDesc VARCHAR(300);
  DECLARE vBP, vRetail, vTaxable, vVATIncl VARCHAR(100);
  DECLARE vQnty, vWS, vQnty2, vWS2 VARCHAR(100);
  DECLARE cur CURSOR FOR
    SELECT COALESCE((SELECT i.ItemCode FROM Items i WHERE i.Company = Company AND i.ItemCode = j.ItemCode LIMIT 1),
                    (SELECT i.ItemCode FROM Items i WHERE i.Company = Company AND i.PartNumber = j.PartNumber LIMIT 1)),
           j.ItemDescription, j.BP, j.RetailPrice, j.Taxable, j.VATInclusive, j.Qnty, j.WSalePrice, j.Qnty2, j.WSalePrice2
      FROM JSON_TABLE(Data, '$[*]' COLUMNS (ItemCode VARCHAR(50) PATH '$.ItemCode', PartNumber VARCHAR(100) PATH '$.PartNumber',
             ItemDescription VARCHAR(300) PATH '$.ItemDescription', BP VARCHAR(100) PATH '$.BP', RetailPrice VARCHAR(100) PATH '$.RetailPrice',
             Taxable VARCHAR(100) PATH '$.Taxable', VATInclusive VARCHAR(100) PATH '$.VATInclusive', Qnty VARCHAR(100) PATH '$.Qnty',
             WSalePrice VARCHAR(100) PATH '$.WSalePrice', Qnty2 VARCHAR(100) PATH '$.Qnty2', WSalePrice2 VARCHAR(100) PATH '$.WSalePrice2')) j;
  DECLARE CONTINUE HANDLER FOR NOT FOUND SET vDone = 1;
  DECLARE EXIT HANDLER FOR SQLEXCEPTION
  BEGIN
    GET DIAGNOSTICS CONDITION 1 vMsg = MESSAGE_TEXT;
    ROLLBACK;
    SELECT '200' AS ResponseCode, CONCAT('Price adjustment failed: ', vMsg) AS ResponseDesc;
  END;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT '200' AS ResponseCode, CONCAT('Unknown branch ', COALESCE(Branch, '')) AS ResponseDesc; LEAVE proc;
  END IF;
  IF Data IS NULL OR JSON_VALID(Data) = 0 OR JSON_TYPE(Data) <> 'ARRAY' OR JSON_LENGTH(Data) = 0 THEN
    SELECT '200' AS ResponseCode, 'There are no items to adjust' AS ResponseDesc; LEAVE proc;
  END IF;
  SET vBad = (SELECT COALESCE(NULLIF(j.PartNumber, ''), j.ItemCode, '(blank)')
                FROM JSON_TABLE(Data, '$[*]' COLUMNS (ItemCode VARCHAR(50) PATH '$.ItemCode', PartNumber VARCHAR(100) PATH '$.PartNumber')) j
               WHERE NOT EXISTS (SELECT 1 FROM Items i WHERE i.Company = Company AND (i.ItemCode = j.ItemCode OR i.PartNumber = j.PartNumber))
               LIMIT 1);
  IF vBad IS NOT NULL THEN SELECT '200' AS ResponseCode, CONCAT('Unknown item ', vBad) AS ResponseDesc; LEAVE proc; END IF;
  SET vBad = (SELECT COALESCE(NULLIF(j.PartNumber, ''), j.ItemCode)
                FROM JSON_TABLE(Data, '$[*]' COLUMNS (ItemCode VARCHAR(50) PATH '$.ItemCode', PartNumber VARCHAR(100) PATH '$.PartNumber',
                       BP VARCHAR(100) PATH '$.BP', RetailPrice VARCHAR(100) PATH '$.RetailPrice', Qnty VARCHAR(100) PATH '$.Qnty',
                       WSalePrice VARCHAR(100) PATH '$.WSalePrice', Qnty2 VARCHAR(100) PATH '$.Qnty2', WSalePrice2 VARCHAR(100) PATH '$.WSalePrice2')) j
               WHERE COALESCE(fnItemsToDecimal(j.BP), -1) < 0 OR COALESCE(fnItemsToDecimal(j.RetailPrice), -1) < 0
                  OR COALESCE(fnItemsToDecimal(j.Qnty), -1) < 0 OR COALESCE(fnItemsToDecimal(j.WSalePrice), -1) < 0
                  OR COALESCE(fnItemsToDecimal(j.Qnty2), -1) < 0 OR COALESCE(fnItemsToDecimal(j.WSalePrice2), -1) < 0
               LIMIT 1);
  IF vBad IS NOT NULL THEN SELECT '200' AS ResponseCode, CONCAT('Invalid price or quantity for ', vBad) AS ResponseDesc; LEAVE proc; END IF;
  START TRANSACTION;
  OPEN cur;
  rowloop: LOOP
    FETCH cur INTO vItemCode, vDesc, vBP, vRetail, vTaxable, vVATIncl, vQnty, vWS, vQnty2, vWS2;
    IF vDone = 1 THEN LEAVE rowloop; END IF;
    UPDATE Items i
       SET i.ItemDescription = COALESCE(NULLIF(TRIM(vDesc), ''), i.ItemDescription),
           i.IsTaxable = IF(vTaxable IS NULL, i.IsTaxable, fnItemsToFlag(vTaxable)),
           i.VATInclusive = IF(vVATIncl IS NULL, i.VATInclusive, fnItemsToFlag(vVATIncl)),
           i.UpdatedBy = UserID, i.UpdatedDate = NOW()
     WHERE i.Company = Company AND i.ItemCode = vItemCode;
    CALL pItemsSetBranchPrices(Company, Branch, vItemCode,
           IF(TRIM(COALESCE(vBP, '')) = '', NULL, fnItemsToDecimal(vBP)), IF(TRIM(COALESCE(vRetail, '')) = '', NULL, fnItemsToDecimal(vRetail)),
           fnItemsToDecimal(vWS), fnItemsToDecimal(vQnty), fnItemsToDecimal(vWS2), fnItemsToDecimal(vQnty2), NULL,
           'PriceAdjustmentRetail', UserID, TransDate);
    SET vCount = vCount + 1;
  END LOOP;
  CLOSE cur;
  COMMIT;
  SELECT '1' AS ResponseCode, CONCAT(vCount, ' item price(s) adjusted') AS ResponseDesc;
END $$

DELIMITER ;
