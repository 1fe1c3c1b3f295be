-- Sales: customers, bank accounts, the per-user sales cart, posted sales (header, lines, payments), sale
-- returns, invoice conditions and company logos. Stock moves through StockLedger (20_items.sql): a sale takes
-- stock out of its branch (SALE), a return puts it back (SALE-RETURN), deleting a receipt reverses the sale
-- (SALE-DELETE). A sale of a cycle item (Items.IsCycleSale) also writes the EF table Cycles.

CREATE TABLE IF NOT EXISTS Customers (
  Company VARCHAR(20) NOT NULL,
  CustomerNo VARCHAR(20) NOT NULL,
  CustomerName VARCHAR(200) NOT NULL,
  MobileNo VARCHAR(30),
  Email VARCHAR(200),
  PinNo VARCHAR(50),
  IDNo VARCHAR(50),
  PhysicalAddress VARCHAR(300),
  County VARCHAR(100),
  CustomerType VARCHAR(50),
  IsActive TINYINT(1) NOT NULL DEFAULT 1,
  CreatedBy VARCHAR(100),
  WorkStation VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  UpdatedBy VARCHAR(100),
  UpdatedDate DATETIME,
  PRIMARY KEY (Company, CustomerNo)
);

-- The company's bank accounts (BankCode = SetCodes Category 'BANK'); a sale paid by bank names one.
CREATE TABLE IF NOT EXISTS BankAccounts (
  Company VARCHAR(20) NOT NULL,
  AccNumber VARCHAR(50) NOT NULL,
  BankCode VARCHAR(50) NOT NULL,
  AccountName VARCHAR(200),
  Branch VARCHAR(20),
  CreatedBy VARCHAR(100),
  WorkStation VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (Company, AccNumber)
);

-- The caller's cart before the sale is posted (key Company + UserName + PartNumber + UOM).
CREATE TABLE IF NOT EXISTS SalesBuffer (
  Company VARCHAR(20) NOT NULL,
  UserName VARCHAR(100) NOT NULL,
  PartNumber VARCHAR(50) NOT NULL,
  UOM VARCHAR(20) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  Branch VARCHAR(20),
  Customer VARCHAR(20),
  Quantity DECIMAL(18,2) NOT NULL,
  SellingPrice DECIMAL(18,2) NOT NULL,
  SpotDiscount DECIMAL(18,2) NOT NULL DEFAULT 0,
  TransDate DATETIME,
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (Company, UserName, PartNumber, UOM)
);

-- Posted sales. DocNo (RCTnnnnnn, unique over all companies as Cycles.DocNo is) is the receipt / invoice
-- number. TotalAmount = lines - SpotDiscount + LogBkTranferFee + ServiceFee; Balance = what a credit sale
-- still owes (due InvoiceDueDate). The vehicle and cycle-buyer columns are filled on cycle sales.
CREATE TABLE IF NOT EXISTS Sales (
  DocNo VARCHAR(30) NOT NULL PRIMARY KEY,
  Company VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  Customer VARCHAR(20) NOT NULL DEFAULT '',
  RefNo VARCHAR(100),
  TransDate DATETIME NOT NULL,
  SaleType VARCHAR(20) NOT NULL,
  PaymentMode VARCHAR(30),
  BankAccount VARCHAR(50),
  IsCreditSale TINYINT(1) NOT NULL DEFAULT 0,
  SpotDiscount DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
  TaxAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
  PaidAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
  CashAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
  Balance DECIMAL(18,2) NOT NULL DEFAULT 0,
  InvoiceDueDate DATETIME,
  IsCycleSale TINYINT(1) NOT NULL DEFAULT 0,
  MYear INT, Make VARCHAR(100), ChasisNo VARCHAR(100), OdometerReading DECIMAL(18,2), RegistrationNo VARCHAR(50),
  Color VARCHAR(50), EngineNo VARCHAR(100), Model VARCHAR(100),
  CycleCustomer VARCHAR(200), CycleCustomerID VARCHAR(50), CycleCustomerPinNo VARCHAR(50), CycleCustomerTelNo VARCHAR(30),
  PhysicalAddress VARCHAR(300), LogBkTranferFee DECIMAL(18,2) NOT NULL DEFAULT 0, ServiceFee DECIMAL(18,2) NOT NULL DEFAULT 0,
  Financier VARCHAR(200),
  UserID VARCHAR(100),
  WorkStation VARCHAR(100),
  DateDone DATETIME,
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  KEY ix_sales_branch (Company, Branch, TransDate),
  KEY ix_sales_customer (Company, Customer)
);

-- Sale lines: TotalSale = Quantity x SellingPrice - SpotDiscount (VAT included); Tax = the VAT in it.
CREATE TABLE IF NOT EXISTS SalesLines (
  DocNo VARCHAR(30) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  UOM VARCHAR(20) NOT NULL,
  Company VARCHAR(20) NOT NULL,
  PartNumber VARCHAR(50) NOT NULL,
  ItemDescription VARCHAR(200) NOT NULL,
  Quantity DECIMAL(18,2) NOT NULL,
  SellingPrice DECIMAL(18,2) NOT NULL,
  SpotDiscount DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalSale DECIMAL(18,2) NOT NULL,
  Tax DECIMAL(18,2) NOT NULL DEFAULT 0,
  UnitCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (DocNo, ItemCode, UOM)
);

CREATE TABLE IF NOT EXISTS SalesPayments (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Company VARCHAR(20) NOT NULL,
  DocNo VARCHAR(30) NOT NULL,
  PaymentMode VARCHAR(30) NOT NULL,
  BankAccount VARCHAR(50),
  Amount DECIMAL(18,2) NOT NULL,
  TransDate DATETIME NOT NULL,
  UserID VARCHAR(100),
  KEY ix_payments_doc (DocNo)
);

-- Returns against a receipt line (RefNo = Sales.DocNo).
CREATE TABLE IF NOT EXISTS SaleReturns (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Company VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  RefNo VARCHAR(30) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  UOM VARCHAR(20) NOT NULL,
  Quantity DECIMAL(18,2) NOT NULL,
  SellingPrice DECIMAL(18,2) NOT NULL,
  Amount DECIMAL(18,2) NOT NULL,
  TransDate DATETIME NOT NULL,
  UserID VARCHAR(100),
  DateDone DATETIME,
  KEY ix_returns_ref (Company, RefNo),
  KEY ix_returns_branch (Company, Branch, TransDate)
);

-- Invoice conditions by position (VisibleIndex 1-3 = POSConfiguration.InvoiceCondition1-3, 5 = invoice footer).
CREATE TABLE IF NOT EXISTS InvoiceDetails (
  Company VARCHAR(20) NOT NULL,
  VisibleIndex INT NOT NULL,
  InvoiceCondition VARCHAR(500) NOT NULL DEFAULT '',
  UpdatedBy VARCHAR(100),
  WorkStation VARCHAR(100),
  UpdatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (Company, VisibleIndex)
);

-- The company's logo (PDF, or the uploaded image converted to TIFF), AdminCode = Company.AdminCode.
CREATE TABLE IF NOT EXISTS AgencyLogos (
  AdminCode VARCHAR(20) NOT NULL PRIMARY KEY,
  Logo LONGBLOB,
  UpdatedBy VARCHAR(100),
  WorkStation VARCHAR(100),
  UpdatedDate DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- Seed: a customer, a bank account, the invoice conditions of POSConfiguration plus a footer, and a cycle item
-- (motorcycle) with opening stock at HQ for cycle sales.
INSERT IGNORE INTO Customers (Company, CustomerNo, CustomerName, MobileNo, Email, PinNo, IDNo, PhysicalAddress, County, CustomerType, CreatedBy)
VALUES ('001', 'C00001', 'Jane Wanjiku', '0711000001', 'jane.wanjiku@customer.test', 'A000000001Z', '20000001', 'Moi Avenue, Nairobi', 'Nairobi', 'Individual', 'admin');

INSERT IGNORE INTO BankAccounts (Company, AccNumber, BankCode, AccountName, Branch, CreatedBy)
VALUES ('001', '1100223344', 'KCB', 'Bradabex Demo Ltd - Collections', 'HQ', 'admin');

INSERT IGNORE INTO InvoiceDetails (Company, VisibleIndex, InvoiceCondition, UpdatedBy)
SELECT p.Company, n.i, COALESCE(CASE n.i WHEN 1 THEN p.InvoiceCondition1 WHEN 2 THEN p.InvoiceCondition2 ELSE p.InvoiceCondition3 END, ''), 'admin'
FROM POSConfiguration p JOIN (SELECT 1 AS i UNION ALL SELECT 2 UNION ALL SELECT 3) n;
INSERT IGNORE INTO InvoiceDetails (Company, VisibleIndex, InvoiceCondition, UpdatedBy)
VALUES ('001', 5, 'Thank you for your business.', 'admin');

INSERT IGNORE INTO ItemCategories (Company, Category, CreatedBy) VALUES ('001', 'Motorcycles', 'admin');
INSERT IGNORE INTO ItemSubCategories (Company, SubCategory, Category, CreatedBy) VALUES ('001', 'Motorcycles', 'Motorcycles', 'admin');
INSERT IGNORE INTO Items (Company, ItemCode, PartNumber, ItemDescription, Category, SubCategory, UOM, Supplier, UnitCost, RetailPrice,
                          WholeSalePrice, MinDiscountQnty, WholeSalePrice2, MinQty2, IsTaxable, VATPerc, VATInclusive, ReorderLevel,
                          IsCycleSale, LogBookTransferFee, CreatedBy)
VALUES ('001', 'MCY00001', 'MC150-0001', 'Motorcycle 150cc', 'Motorcycles', 'Motorcycles', 'UNIT', 'SUP001', 95000, 125000,
        0, 0, 0, 0, 1, 16, 1, 1, 1, 1500, 'admin');
INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, UnitPrice, Description, UserName)
SELECT '001', 'HQ', 'MCY00001', 'UNIT', '2024-01-01', 'OPENING', 'OPENING', 5, 0, 95000, 125000, 'Opening stock', 'admin' FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM StockLedger l WHERE l.Company = '001' AND l.ItemCode = 'MCY00001' AND l.DocType = 'OPENING');


DELIMITER $$

-- GetSalesMntBuffer (Service.Sales.cs): the caller's cart lines (JSON to the client). Total = Qty x SellingPrice
-- - SpotDiscount, GrossPrice = Qty x SellingPrice, NetPrice = Total less its VAT (Tax).
DROP PROCEDURE IF EXISTS spGetSalesMntBufferMain $$
CREATE PROCEDURE spGetSalesMntBufferMain(Company VARCHAR(20), UserName VARCHAR(100))
BEGIN
  SELECT x.PartNumber, x.ItemCode, x.Item, x.UOM, x.Qty, x.SellingPrice, x.Total, x.SpotDiscount, x.GrossPrice,
         CAST(x.Total - x.Tax AS DECIMAL(18,2)) AS NetPrice, x.Tax, x.Customer, x.Branch, x.SubCategory, x.Company,
         1 AS ViewCompany, 1 AS ViewPartNumber, 1 AS ViewVATOutPuts, 1 AS ApplyMinDiscountQntyPrice,
         1 AS ViewItemSubCategory, 1 AS ViewUOM, x.IsCycleSale
    FROM (SELECT b.PartNumber, b.ItemCode, i.ItemDescription AS Item, b.UOM, CAST(b.Quantity AS DOUBLE) AS Qty, b.SellingPrice,
                 CAST(b.Quantity * b.SellingPrice - b.SpotDiscount AS DECIMAL(18,2)) AS Total, b.SpotDiscount,
                 CAST(b.Quantity * b.SellingPrice AS DECIMAL(18,2)) AS GrossPrice,
                 CAST(IF(i.IsTaxable = 1, (b.Quantity * b.SellingPrice - b.SpotDiscount) * i.VATPerc / (100 + i.VATPerc), 0)
                      AS DECIMAL(18,2)) AS Tax,
                 COALESCE(b.Customer, '') AS Customer, COALESCE(b.Branch, '') AS Branch, COALESCE(i.SubCategory, '') AS SubCategory,
                 COALESCE(s.SupplierName, i.Supplier, '') AS Company, i.IsCycleSale + 0 AS IsCycleSale, b.CreatedDate
            FROM SalesBuffer b
            JOIN Items i ON i.Company = b.Company AND i.ItemCode = b.ItemCode
            LEFT JOIN Suppliers s ON s.Company = i.Company AND s.SupplierCode = i.Supplier
           WHERE b.Company = Company AND b.UserName = UserName) x
   ORDER BY x.CreatedDate, x.PartNumber;
END $$

-- AddSalesBuffer (Service.Sales.cs): adds an item (PartNumber, or ItemCode) to the caller's cart; the same item
-- again adds to its quantity and takes the new price and discount. Checks branch, customer and stock.
DROP PROCEDURE IF EXISTS spSaveSalesMntMainBuffer $$
CREATE PROCEDURE spSaveSalesMntMainBuffer(Company VARCHAR(20), Branch VARCHAR(20), PartNumber VARCHAR(50), Customer VARCHAR(50),
  Quantity DOUBLE, SellingPrice DECIMAL(18,2), TransDate VARCHAR(30), SpotDiscount DECIMAL(18,2), UserName VARCHAR(100))
proc: BEGIN
  DECLARE vItemCode VARCHAR(30);
  DECLARE vPart VARCHAR(50);
  DECLARE vUOM VARCHAR(20);
  DECLARE vDesc VARCHAR(200);
  DECLARE vQty DECIMAL(18,2);
  DECLARE vStock DECIMAL(18,2);
  SELECT i.ItemCode, i.PartNumber, i.UOM, i.ItemDescription INTO vItemCode, vPart, vUOM, vDesc
    FROM Items i WHERE i.Company = Company AND i.IsActive = 1 AND (i.PartNumber = PartNumber OR i.ItemCode = PartNumber)
   ORDER BY (i.PartNumber = PartNumber) DESC LIMIT 1;
  IF vItemCode IS NULL THEN SELECT CONCAT('Item ', COALESCE(PartNumber, ''), ' not found') AS Result; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Result; LEAVE proc;
  END IF;
  IF COALESCE(Quantity, 0) <= 0 THEN SELECT 'Quantity must be greater than zero' AS Result; LEAVE proc; END IF;
  IF COALESCE(SellingPrice, 0) <= 0 THEN SELECT 'Selling price must be greater than zero' AS Result; LEAVE proc; END IF;
  IF COALESCE(SpotDiscount, 0) < 0 THEN SELECT 'Discount cannot be negative' AS Result; LEAVE proc; END IF;
  IF TRIM(COALESCE(Customer, '')) <> '' AND NOT EXISTS (SELECT 1 FROM Customers c WHERE c.Company = Company AND c.CustomerNo = TRIM(Customer)) THEN
    SELECT CONCAT('Customer ', Customer, ' not found') AS Result; LEAVE proc;
  END IF;
  SET vQty = CAST(Quantity AS DECIMAL(18,2)) + COALESCE((SELECT b.Quantity FROM SalesBuffer b WHERE b.Company = Company
               AND b.UserName = UserName AND b.PartNumber = vPart AND b.UOM = vUOM), 0);
  SET vStock = fnStockBalance(Company, Branch, vItemCode, NULL);
  IF vQty > vStock THEN
    SELECT CONCAT('Insufficient stock of ', vDesc, ' in branch ', Branch, ' (available ', vStock, ')') AS Result; LEAVE proc;
  END IF;
  INSERT INTO SalesBuffer (Company, UserName, PartNumber, UOM, ItemCode, Branch, Customer, Quantity, SellingPrice, SpotDiscount, TransDate, CreatedDate)
  VALUES (Company, UserName, vPart, vUOM, vItemCode, Branch, NULLIF(TRIM(COALESCE(Customer, '')), ''), vQty, SellingPrice,
          COALESCE(SpotDiscount, 0), COALESCE(fnItemsParseDate(TransDate), NOW()), NOW())
  ON DUPLICATE KEY UPDATE Quantity = vQty, SellingPrice = VALUES(SellingPrice), SpotDiscount = VALUES(SpotDiscount),
          Branch = VALUES(Branch), Customer = COALESCE(VALUES(Customer), SalesBuffer.Customer), TransDate = VALUES(TransDate);
  SELECT '1' AS Result;
END $$

-- DeleteSalesBuffer (Service.Sales.cs): removes a cart line (any UOM when @UOM is empty).
DROP PROCEDURE IF EXISTS spDeleteSalesMntBufferMainBuffer $$
CREATE PROCEDURE spDeleteSalesMntBufferMainBuffer(Company VARCHAR(20), PartNumber VARCHAR(50), UOM VARCHAR(20), UserName VARCHAR(100))
BEGIN
  DELETE b FROM SalesBuffer b
   WHERE b.Company = Company AND b.UserName = UserName AND (b.PartNumber = PartNumber OR b.ItemCode = PartNumber)
     AND (TRIM(COALESCE(UOM, '')) = '' OR b.UOM = UOM);
  IF ROW_COUNT() > 0 THEN SELECT '1' AS Result; ELSE SELECT CONCAT('Item ', COALESCE(PartNumber, ''), ' is not in the cart') AS Result; END IF;
END $$

-- AddSales (Service.Sales.cs): posts the caller's cart as sale DocNo (RCTnnnnnn) in @Branch: lines, the payment
-- (@PaidAmount by @PaymentMode into @BankAccount; a credit sale owes the rest by @InvoiceDueDate), stock out,
-- an SMS to the customer when it has a mobile number, and for a cycle item the Cycles row (InvoiceNo = DocNo;
-- buyer = @CycleCustomer* or the customer). Empties the cart. Returns Result, DocNo, IsCycleSale.
DROP PROCEDURE IF EXISTS spSaveSalesMntMain $$
CREATE PROCEDURE spSaveSalesMntMain(Company VARCHAR(20), Branch VARCHAR(20), Customer VARCHAR(50), RefNo VARCHAR(100),
  TransDate VARCHAR(30), PaidAmount DECIMAL(18,2), PaymentMode VARCHAR(30), BankAccount VARCHAR(50), IsCreditSale TINYINT(1),
  SpotDiscount DECIMAL(18,2), CashAmount DECIMAL(18,2), InvoiceDueDate VARCHAR(30), MYear INT, Make VARCHAR(100),
  ChasisNo VARCHAR(100), OdometerReading DECIMAL(18,2), RegistrationNo VARCHAR(50), Color VARCHAR(50), EngineNo VARCHAR(100),
  Model VARCHAR(100), CycleCustomer VARCHAR(200), CycleCustomerID VARCHAR(50), CycleCustomerPinNo VARCHAR(50),
  CycleCustomerTelNo VARCHAR(30), PhysicalAddress VARCHAR(300), LogBkTranferFee DECIMAL(18,2), ServiceFee DECIMAL(18,2),
  UserID VARCHAR(100), WorkStation VARCHAR(100), Financier VARCHAR(200), DateDone DATETIME)
proc: BEGIN
  DECLARE vCustomer VARCHAR(20);
  DECLARE vCustName VARCHAR(200);
  DECLARE vCustMobile VARCHAR(30);
  DECLARE vCustID VARCHAR(50);
  DECLARE vCustPin VARCHAR(50);
  DECLARE vDate DATETIME;
  DECLARE vDocNo VARCHAR(30);
  DECLARE vLastNo BIGINT;
  DECLARE vShort VARCHAR(500);
  DECLARE vCycle INT DEFAULT 0;
  DECLARE vLines DECIMAL(18,2);
  DECLARE vTax DECIMAL(18,2);
  DECLARE vTotal DECIMAL(18,2);
  DECLARE vPaid DECIMAL(18,2) DEFAULT COALESCE(PaidAmount, 0);
  DECLARE vMode VARCHAR(30) DEFAULT COALESCE(NULLIF(TRIM(PaymentMode), ''), 'CASH');
  DECLARE vPhone VARCHAR(30);
  DECLARE vMsg VARCHAR(500);
  DECLARE EXIT HANDLER FOR SQLEXCEPTION
  BEGIN
    GET DIAGNOSTICS CONDITION 1 vMsg = MESSAGE_TEXT;
    ROLLBACK;
    SELECT CONCAT('Sale failed: ', vMsg) AS Result, '' AS DocNo, 0 AS IsCycleSale;
  END;
  IF NOT EXISTS (SELECT 1 FROM SalesBuffer b WHERE b.Company = Company AND b.UserName = UserID) THEN
    SELECT 'There are no items in the cart' AS Result, '' AS DocNo, 0 AS IsCycleSale; LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Result, '' AS DocNo, 0 AS IsCycleSale; LEAVE proc;
  END IF;
  SET vCustomer = COALESCE(NULLIF(TRIM(Customer), ''),
                  (SELECT b.Customer FROM SalesBuffer b WHERE b.Company = Company AND b.UserName = UserID AND b.Customer IS NOT NULL
                    ORDER BY b.CreatedDate DESC LIMIT 1), '');
  IF vCustomer <> '' THEN
    SELECT c.CustomerName, c.MobileNo, c.IDNo, c.PinNo INTO vCustName, vCustMobile, vCustID, vCustPin
      FROM Customers c WHERE c.Company = Company AND c.CustomerNo = vCustomer;
    IF vCustName IS NULL THEN SELECT CONCAT('Customer ', vCustomer, ' not found') AS Result, '' AS DocNo, 0 AS IsCycleSale; LEAVE proc; END IF;
  END IF;
  IF COALESCE(IsCreditSale, 0) = 1 AND vCustomer = '' THEN
    SELECT 'A credit sale needs a customer' AS Result, '' AS DocNo, 0 AS IsCycleSale; LEAVE proc;
  END IF;
  IF TRIM(COALESCE(BankAccount, '')) <> '' AND NOT EXISTS (SELECT 1 FROM BankAccounts a WHERE a.Company = Company AND a.AccNumber = TRIM(BankAccount)) THEN
    SELECT CONCAT('Unknown bank account ', BankAccount) AS Result, '' AS DocNo, 0 AS IsCycleSale; LEAVE proc;
  END IF;
  SET vShort = (SELECT GROUP_CONCAT(CONCAT(i.ItemDescription, ' (available ', fnStockBalance(Company, Branch, b.ItemCode, NULL), ')') SEPARATOR ', ')
                  FROM SalesBuffer b JOIN Items i ON i.Company = b.Company AND i.ItemCode = b.ItemCode
                 WHERE b.Company = Company AND b.UserName = UserID AND b.Quantity > fnStockBalance(Company, Branch, b.ItemCode, NULL));
  IF vShort IS NOT NULL THEN
    SELECT CONCAT('Insufficient stock in branch ', Branch, ': ', vShort) AS Result, '' AS DocNo, 0 AS IsCycleSale; LEAVE proc;
  END IF;
  SET vDate = COALESCE(fnItemsParseDate(TransDate), DateDone, NOW());
  SET vCycle = IF(EXISTS (SELECT 1 FROM SalesBuffer b JOIN Items i ON i.Company = b.Company AND i.ItemCode = b.ItemCode
                           WHERE b.Company = Company AND b.UserName = UserID AND i.IsCycleSale = 1), 1, 0);
  START TRANSACTION;
  -- The next number after every receipt ever posted (a deleted receipt keeps its SALE rows in the ledger).
  SELECT COALESCE(MAX(CAST(SUBSTRING(s.DocNo, 4) AS UNSIGNED)), 0) INTO vLastNo
    FROM Sales s WHERE s.DocNo REGEXP '^RCT[0-9]+$' FOR UPDATE;
  SET vLastNo = GREATEST(vLastNo, COALESCE((SELECT MAX(CAST(SUBSTRING(l.DocNo, 4) AS UNSIGNED)) FROM StockLedger l
                                             WHERE l.DocType = 'SALE' AND l.DocNo REGEXP '^RCT[0-9]+$'), 0));
  SET vDocNo = CONCAT('RCT', LPAD(vLastNo + 1, 6, '0'));
  INSERT INTO SalesLines (DocNo, ItemCode, UOM, Company, PartNumber, ItemDescription, Quantity, SellingPrice, SpotDiscount, TotalSale, Tax, UnitCost)
  SELECT vDocNo, b.ItemCode, b.UOM, Company, b.PartNumber, p.ItemDescription, b.Quantity, b.SellingPrice, b.SpotDiscount,
         b.Quantity * b.SellingPrice - b.SpotDiscount,
         IF(p.IsTaxable = 1, (b.Quantity * b.SellingPrice - b.SpotDiscount) * p.VATPerc / (100 + p.VATPerc), 0), p.UnitCost
    FROM SalesBuffer b JOIN vItemBranchPrices p ON p.Company = b.Company AND p.Branch = Branch AND p.ItemCode = b.ItemCode
   WHERE b.Company = Company AND b.UserName = UserID;
  SELECT SUM(l.TotalSale), SUM(l.Tax) INTO vLines, vTax FROM SalesLines l WHERE l.DocNo = vDocNo;
  SET vTotal = vLines - COALESCE(SpotDiscount, 0) + COALESCE(LogBkTranferFee, 0) + COALESCE(ServiceFee, 0);
  INSERT INTO Sales (DocNo, Company, Branch, Customer, RefNo, TransDate, SaleType, PaymentMode, BankAccount, IsCreditSale, SpotDiscount,
                     TotalAmount, TaxAmount, PaidAmount, CashAmount, Balance, InvoiceDueDate, IsCycleSale, MYear, Make, ChasisNo,
                     OdometerReading, RegistrationNo, Color, EngineNo, Model, CycleCustomer, CycleCustomerID, CycleCustomerPinNo,
                     CycleCustomerTelNo, PhysicalAddress, LogBkTranferFee, ServiceFee, Financier, UserID, WorkStation, DateDone, CreatedDate)
  VALUES (vDocNo, Company, Branch, vCustomer, RefNo, vDate, IF(COALESCE(IsCreditSale, 0) = 1, 'Credit', 'Cash'), vMode,
          NULLIF(TRIM(COALESCE(BankAccount, '')), ''), COALESCE(IsCreditSale, 0), COALESCE(SpotDiscount, 0), vTotal, vTax, vPaid,
          COALESCE(CashAmount, 0), IF(COALESCE(IsCreditSale, 0) = 1, GREATEST(vTotal - vPaid, 0), 0),
          IF(COALESCE(IsCreditSale, 0) = 1, fnItemsParseDate(InvoiceDueDate), NULL), vCycle, MYear, Make, ChasisNo,
          OdometerReading, RegistrationNo, Color, EngineNo, Model, CycleCustomer, CycleCustomerID, CycleCustomerPinNo,
          CycleCustomerTelNo, PhysicalAddress, COALESCE(LogBkTranferFee, 0), COALESCE(ServiceFee, 0), Financier, UserID,
          WorkStation, COALESCE(DateDone, NOW()), NOW());
  IF vPaid > 0 THEN
    INSERT INTO SalesPayments (Company, DocNo, PaymentMode, BankAccount, Amount, TransDate, UserID)
    VALUES (Company, vDocNo, vMode, NULLIF(TRIM(COALESCE(BankAccount, '')), ''), vPaid, vDate, UserID);
  END IF;
  INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, UnitPrice, Description, UserName)
  SELECT Company, Branch, l.ItemCode, l.UOM, vDate, 'SALE', vDocNo, 0, l.Quantity, l.UnitCost, l.SellingPrice,
         CONCAT('Sale ', vDocNo), UserID
    FROM SalesLines l WHERE l.DocNo = vDocNo;
  IF vCycle = 1 THEN
    INSERT INTO Cycles (DocNo, Company, InvoiceNo, TransDate, Customer, CustomerID, PinNo, RegistrationNo)
    VALUES (vDocNo, Company, vDocNo, vDate, COALESCE(NULLIF(TRIM(CycleCustomer), ''), vCustName, ''),
            COALESCE(NULLIF(TRIM(CycleCustomerID), ''), vCustID, ''), COALESCE(NULLIF(TRIM(CycleCustomerPinNo), ''), vCustPin, ''),
            COALESCE(RegistrationNo, ''));
  END IF;
  SET vPhone = REPLACE(REPLACE(TRIM(COALESCE(NULLIF(TRIM(CycleCustomerTelNo), ''), vCustMobile, '')), ' ', ''), '+', '');
  IF vPhone REGEXP '^0[17][0-9]{8}$' THEN SET vPhone = CONCAT('254', SUBSTRING(vPhone, 2)); END IF;
  IF vPhone REGEXP '^[0-9]{9,15}$' THEN
    INSERT INTO SMSOutbox (Company, DocNo, PhoneNo, SMSText, TransactionType, TransDate)
    SELECT Company, vDocNo, vPhone,
           CONCAT('Dear ', COALESCE(NULLIF(TRIM(CycleCustomer), ''), vCustName, 'Customer'), ', thank you for shopping with ',
                  COALESCE(b.CompanyName, c.AdminName, ''), '. Receipt ', vDocNo, ', amount ', COALESCE(b.Currency, 'KES'), ' ',
                  FORMAT(vTotal, 2), '.'), 'Sale', NOW()
      FROM Branches b LEFT JOIN Company c ON c.AdminCode = b.Company
     WHERE b.Company = Company AND b.BranchCode = Branch;
  END IF;
  DELETE b FROM SalesBuffer b WHERE b.Company = Company AND b.UserName = UserID;
  COMMIT;
  SELECT '1' AS Result, vDocNo AS DocNo, vCycle AS IsCycleSale;
END $$

-- LoadSales (Service.StockTransferApprovalAndSales.cs): sale lines of @Branch (all branches when empty) dated @FromDate..@ToDate.
-- Company = the item's supplier (as in Sp_GetItemCodes); ItemCategory = the item's category, Category = its
-- sub-category; DeleteSales = 1 for the ADMIN group.
DROP PROCEDURE IF EXISTS spGetSalesDetailsRetail $$
CREATE PROCEDURE spGetSalesDetailsRetail(Company VARCHAR(20), Branch VARCHAR(20), FromDate DATETIME, ToDate DATETIME, UserID VARCHAR(100))
BEGIN
  DECLARE vDelete INT DEFAULT IF(EXISTS (SELECT 1 FROM `User` u WHERE u.UserName = UserID AND u.UserGroup = 'ADMIN'), 1, 0);
  SELECT s.Customer, COALESCE(c.CustomerName, NULLIF(s.CycleCustomer, ''), 'Cash Customer') AS CustomerName, s.DocNo AS ReceiptNo,
         l.ItemCode, l.ItemDescription, CAST(l.Quantity AS DOUBLE) AS Quantity, l.SellingPrice, l.TotalSale,
         COALESCE(i.Category, '') AS ItemCategory, l.PartNumber, s.TransDate, s.SaleType, l.SpotDiscount,
         COALESCE(s.UserID, '') AS Staff, l.Tax, CAST(l.TotalSale - l.Tax AS DECIMAL(18,2)) AS TotalLessTax, l.UOM,
         COALESCE(sp.SupplierName, i.Supplier, '') AS Company, COALESCE(i.SubCategory, '') AS Category,
         1 AS ViewCompany, 1 AS ViewPartNumber, vDelete AS DeleteSales, s.Branch
    FROM Sales s
    JOIN SalesLines l ON l.DocNo = s.DocNo
    LEFT JOIN Items i ON i.Company = s.Company AND i.ItemCode = l.ItemCode
    LEFT JOIN Suppliers sp ON sp.Company = i.Company AND sp.SupplierCode = i.Supplier
    LEFT JOIN Customers c ON c.Company = s.Company AND c.CustomerNo = s.Customer
   WHERE s.Company = Company AND (TRIM(COALESCE(Branch, '')) = '' OR s.Branch = Branch)
     AND DATE(s.TransDate) BETWEEN DATE(FromDate) AND DATE(ToDate)
   ORDER BY s.TransDate, s.DocNo, l.ItemCode;
END $$

-- DeleteSales (Service.Sales.cs): reverses receipt @OrderNo of @Branch (stock back in as SALE-DELETE) and removes
-- the sale, its payments and its Cycles row; a receipt with returns is kept.
DROP PROCEDURE IF EXISTS sp_DeleteSaleReceipt $$
CREATE PROCEDURE sp_DeleteSaleReceipt(Company VARCHAR(20), Branch VARCHAR(20), OrderNo VARCHAR(30), UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  DECLARE vBranch VARCHAR(20);
  DECLARE vMsg VARCHAR(500);
  DECLARE EXIT HANDLER FOR SQLEXCEPTION
  BEGIN
    GET DIAGNOSTICS CONDITION 1 vMsg = MESSAGE_TEXT;
    ROLLBACK;
    SELECT CONCAT('Delete failed: ', vMsg) AS Result;
  END;
  SET vBranch = (SELECT s.Branch FROM Sales s WHERE s.Company = Company AND s.DocNo = OrderNo
                    AND (TRIM(COALESCE(Branch, '')) = '' OR s.Branch = Branch));
  IF vBranch IS NULL THEN SELECT CONCAT('Sale receipt ', COALESCE(OrderNo, ''), ' not found') AS Result; LEAVE proc; END IF;
  IF EXISTS (SELECT 1 FROM SaleReturns r WHERE r.Company = Company AND r.RefNo = OrderNo) THEN
    SELECT CONCAT('Sale receipt ', OrderNo, ' has returns and cannot be deleted') AS Result; LEAVE proc;
  END IF;
  START TRANSACTION;
  INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, UnitPrice, Description, UserName)
  SELECT Company, vBranch, l.ItemCode, l.UOM, NOW(), 'SALE-DELETE', OrderNo, l.Quantity, 0, l.UnitCost, l.SellingPrice,
         CONCAT('Deleted sale ', OrderNo), UserID
    FROM SalesLines l WHERE l.DocNo = OrderNo;
  DELETE p FROM SalesPayments p WHERE p.DocNo = OrderNo;
  DELETE l FROM SalesLines l WHERE l.DocNo = OrderNo;
  DELETE c FROM Cycles c WHERE c.DocNo = OrderNo;
  DELETE s FROM Sales s WHERE s.DocNo = OrderNo;
  COMMIT;
  SELECT '1' AS Result;
END $$

-- GetPOSDropdownValues (Service.StockTransferApprovalAndSales.cs): bankaccounts = JSON [{value: AccNumber, label, BankCode, BankName, AccountName}].
DROP PROCEDURE IF EXISTS spGetDropdownValuesPOS $$
CREATE PROCEDURE spGetDropdownValuesPOS(Company VARCHAR(20))
BEGIN
  SELECT '1' AS ResponseCode, 'Success' AS ResponseDesc,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('value', a.AccNumber,
                       'label', CONCAT(COALESCE(k.Description, a.BankCode), ' - ', a.AccNumber, IF(COALESCE(a.AccountName, '') = '', '', CONCAT(' (', a.AccountName, ')'))),
                       'BankCode', a.BankCode, 'BankName', COALESCE(k.Description, a.BankCode), 'AccountName', COALESCE(a.AccountName, ''))
                       ORDER BY a.AccNumber)
                FROM BankAccounts a LEFT JOIN SetCodes k ON k.Category = 'BANK' AND k.Code = a.BankCode
               WHERE a.Company = Company), '[]') AS bankaccounts;
END $$

-- AddBankAccount (Service.Sales.cs): @Narration = the account name; @BankCode = SetCodes 'BANK'.
DROP PROCEDURE IF EXISTS sp_REBSaveBankAccount $$
CREATE PROCEDURE sp_REBSaveBankAccount(Company VARCHAR(20), Branch VARCHAR(20), BankCode VARCHAR(50), AccNumber VARCHAR(50),
  Narration VARCHAR(200), UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  IF TRIM(COALESCE(AccNumber, '')) = '' THEN SELECT 'Account number is required' AS Result; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM SetCodes k WHERE k.Category = 'BANK' AND k.Code = BankCode) THEN
    SELECT CONCAT('Unknown bank ', COALESCE(BankCode, '')) AS Result; LEAVE proc;
  END IF;
  IF EXISTS (SELECT 1 FROM BankAccounts a WHERE a.Company = Company AND a.AccNumber = TRIM(AccNumber)) THEN
    SELECT CONCAT('Bank account ', TRIM(AccNumber), ' already exists') AS Result; LEAVE proc;
  END IF;
  INSERT INTO BankAccounts (Company, AccNumber, BankCode, AccountName, Branch, CreatedBy, WorkStation, CreatedDate)
  VALUES (Company, TRIM(AccNumber), BankCode, Narration, Branch, UserID, WorkStation, NOW());
  SELECT '1' AS Result;
END $$

-- DeleteBankAccount (Service.POSSettings.cs)
DROP PROCEDURE IF EXISTS sp_REBDeleteBankAccount $$
CREATE PROCEDURE sp_REBDeleteBankAccount(Company VARCHAR(20), AccNumber VARCHAR(50), UserID VARCHAR(100), WorkStation VARCHAR(100))
BEGIN
  DELETE a FROM BankAccounts a WHERE a.Company = Company AND a.AccNumber = AccNumber;
  IF ROW_COUNT() > 0 THEN
    SELECT '1' AS ResponseCode, 'Bank account deleted' AS ResponseDesc;
  ELSE
    SELECT '200' AS ResponseCode, CONCAT('Bank account ', COALESCE(AccNumber, ''), ' not found') AS ResponseDesc;
  END IF;
END $$

-- AddPOSConfigurations (Service.POSSettings.cs), once per position: @VisibleIndex 1-3 = invoice conditions (also kept in
-- POSConfiguration.InvoiceCondition1-3), 5 = invoice footer.
DROP PROCEDURE IF EXISTS spSaveInvoiceDetails $$
CREATE PROCEDURE spSaveInvoiceDetails(Company VARCHAR(20), `Condition` VARCHAR(500), UserID VARCHAR(100), WorkStation VARCHAR(100),
  VisibleIndex INT)
BEGIN
  INSERT INTO InvoiceDetails (Company, VisibleIndex, InvoiceCondition, UpdatedBy, WorkStation, UpdatedDate)
  VALUES (Company, VisibleIndex, COALESCE(`Condition`, ''), UserID, WorkStation, NOW())
  ON DUPLICATE KEY UPDATE InvoiceCondition = VALUES(InvoiceCondition), UpdatedBy = VALUES(UpdatedBy),
                          WorkStation = VALUES(WorkStation), UpdatedDate = VALUES(UpdatedDate);
  UPDATE POSConfiguration p
     SET p.InvoiceCondition1 = IF(VisibleIndex = 1, `Condition`, p.InvoiceCondition1),
         p.InvoiceCondition2 = IF(VisibleIndex = 2, `Condition`, p.InvoiceCondition2),
         p.InvoiceCondition3 = IF(VisibleIndex = 3, `Condition`, p.InvoiceCondition3)
   WHERE p.Company = Company AND VisibleIndex IN (1, 2, 3);
  SELECT '1' AS Result;
END $$

-- GetDropdownValuesPOSInvoiceDetails (Service.POSSettings.cs): JSON arrays for the invoice settings screen:
-- companyheader [{Branch, BranchName, CompanyName, DealersIn, OfficeAddress, TelNos, Email, PINNo, Currency}] of
-- @Branch (the main warehouse when empty); currencies and counties [{value, label}] (SetCodes);
-- invoiceConditions [{VisibleIndex, Condition}]; reportsThemeColors [{ReportsThemeColor}] (POSConfiguration);
-- banks = the company's accounts [{AccNumber, AccountName, BankCode, BankName}].
DROP PROCEDURE IF EXISTS spGetDropdownValuesPOSInvoiceDetails $$
CREATE PROCEDURE spGetDropdownValuesPOSInvoiceDetails(Company VARCHAR(20), Branch VARCHAR(20))
proc: BEGIN
  DECLARE vBranch VARCHAR(20);
  SET vBranch = COALESCE(NULLIF(TRIM(Branch), ''),
                (SELECT b.BranchCode FROM Branches b WHERE b.Company = Company ORDER BY b.IsMainWarehouse DESC, b.BranchCode LIMIT 1));
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = vBranch) THEN
    SELECT '200' AS ResponseCode, CONCAT('Unknown branch ', COALESCE(Branch, '')) AS ResponseDesc; LEAVE proc;
  END IF;
  SELECT '1' AS ResponseCode, 'Success' AS ResponseDesc,
    (SELECT JSON_ARRAYAGG(JSON_OBJECT('Branch', b.BranchCode, 'BranchName', b.BranchName,
              'CompanyName', COALESCE(b.CompanyName, c.AdminName, ''), 'DealersIn', COALESCE(b.DealersIn, ''),
              'OfficeAddress', COALESCE(b.OfficeAddress, ''), 'TelNos', COALESCE(b.TelNos, ''), 'Email', COALESCE(b.Email, ''),
              'PINNo', COALESCE(b.PINNo, ''), 'Currency', b.Currency))
       FROM Branches b LEFT JOIN Company c ON c.AdminCode = b.Company
      WHERE b.Company = Company AND b.BranchCode = vBranch) AS companyheader,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('value', k.Code, 'label', k.Description) ORDER BY k.SortOrder)
                FROM SetCodes k WHERE k.Category = 'CURRENCY'), '[]') AS currencies,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('VisibleIndex', d.VisibleIndex, 'Condition', d.InvoiceCondition) ORDER BY d.VisibleIndex)
                FROM InvoiceDetails d WHERE d.Company = Company), '[]') AS invoiceConditions,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('ReportsThemeColor', COALESCE(p.ReportsThemeColor, '')))
                FROM POSConfiguration p WHERE p.Company = Company), '[]') AS reportsThemeColors,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('AccNumber', a.AccNumber, 'AccountName', COALESCE(a.AccountName, ''),
                       'BankCode', a.BankCode, 'BankName', COALESCE(k.Description, a.BankCode)) ORDER BY a.AccNumber)
                FROM BankAccounts a LEFT JOIN SetCodes k ON k.Category = 'BANK' AND k.Code = a.BankCode
               WHERE a.Company = Company), '[]') AS banks,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('value', k.Code, 'label', k.Description) ORDER BY k.SortOrder)
                FROM SetCodes k WHERE k.Category = 'COUNTY'), '[]') AS counties;
END $$

-- UPDateBranchOtherInformation (Service.POSSettings.cs): the document header of a branch.
DROP PROCEDURE IF EXISTS spUPDateBranchOtherInformation $$
CREATE PROCEDURE spUPDateBranchOtherInformation(Company VARCHAR(20), Branch VARCHAR(20), DealersIn VARCHAR(300),
  OfficeAddress VARCHAR(300), TelNos VARCHAR(100), Email VARCHAR(200), Currency VARCHAR(10), CompanyName VARCHAR(200),
  UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Result; LEAVE proc;
  END IF;
  IF TRIM(COALESCE(Currency, '')) <> '' AND NOT EXISTS (SELECT 1 FROM SetCodes k WHERE k.Category = 'CURRENCY' AND k.Code = Currency) THEN
    SELECT CONCAT('Unknown currency ', Currency) AS Result; LEAVE proc;
  END IF;
  UPDATE Branches b
     SET b.DealersIn = DealersIn, b.OfficeAddress = OfficeAddress, b.TelNos = TelNos, b.Email = Email,
         b.Currency = COALESCE(NULLIF(TRIM(Currency), ''), b.Currency), b.CompanyName = COALESCE(NULLIF(TRIM(CompanyName), ''), b.CompanyName),
         b.UpdatedBy = UserID, b.UpdatedDate = NOW()
   WHERE b.Company = Company AND b.BranchCode = Branch;
  SELECT '1' AS Result;
END $$

-- AddLogo (Service.POSSettings.cs): keeps the company's logo bytes (the file itself is written to disk by the service).
DROP PROCEDURE IF EXISTS sp_SaveAgencyLogos $$
CREATE PROCEDURE sp_SaveAgencyLogos(AdminCode VARCHAR(20), Logo LONGBLOB, UserID VARCHAR(100), WorkStation VARCHAR(100))
BEGIN
  INSERT INTO AgencyLogos (AdminCode, Logo, UpdatedBy, WorkStation, UpdatedDate)
  VALUES (AdminCode, Logo, UserID, WorkStation, NOW())
  ON DUPLICATE KEY UPDATE Logo = VALUES(Logo), UpdatedBy = VALUES(UpdatedBy), WorkStation = VALUES(WorkStation), UpdatedDate = VALUES(UpdatedDate);
  SELECT '1' AS Result;
END $$

-- AddCustomer (Service.CustomersAndReturns.cs): new customer Cnnnnn; a mobile number or ID number already used is refused.
DROP PROCEDURE IF EXISTS spSaveCustomerClothing $$
CREATE PROCEDURE spSaveCustomerClothing(Company VARCHAR(20), CustomerName VARCHAR(200), MobileNo VARCHAR(30), Email VARCHAR(200),
  PinNo VARCHAR(50), IDNo VARCHAR(50), PhysicalAddress VARCHAR(300), County VARCHAR(100), UserID VARCHAR(100),
  WorkStation VARCHAR(100), CustomerType VARCHAR(50))
proc: BEGIN
  DECLARE vNo VARCHAR(20);
  IF TRIM(COALESCE(CustomerName, '')) = '' THEN SELECT 'Customer name is required' AS Result; LEAVE proc; END IF;
  IF TRIM(COALESCE(MobileNo, '')) <> '' AND EXISTS (SELECT 1 FROM Customers c WHERE c.Company = Company AND c.MobileNo = TRIM(MobileNo)) THEN
    SELECT CONCAT('A customer with mobile number ', TRIM(MobileNo), ' already exists') AS Result; LEAVE proc;
  END IF;
  IF TRIM(COALESCE(IDNo, '')) <> '' AND EXISTS (SELECT 1 FROM Customers c WHERE c.Company = Company AND c.IDNo = TRIM(IDNo)) THEN
    SELECT CONCAT('A customer with ID number ', TRIM(IDNo), ' already exists') AS Result; LEAVE proc;
  END IF;
  SET vNo = CONCAT('C', LPAD(COALESCE((SELECT MAX(CAST(SUBSTRING(c.CustomerNo, 2) AS UNSIGNED)) FROM Customers c
              WHERE c.Company = Company AND c.CustomerNo REGEXP '^C[0-9]+$'), 0) + 1, 5, '0'));
  INSERT INTO Customers (Company, CustomerNo, CustomerName, MobileNo, Email, PinNo, IDNo, PhysicalAddress, County, CustomerType,
                         CreatedBy, WorkStation, CreatedDate)
  VALUES (Company, vNo, TRIM(CustomerName), NULLIF(TRIM(COALESCE(MobileNo, '')), ''), Email, PinNo, NULLIF(TRIM(COALESCE(IDNo, '')), ''),
          PhysicalAddress, County, CustomerType, UserID, WorkStation, NOW());
  SELECT '1' AS Result, vNo AS CustomerNo;
END $$

-- UPDateCustomer (Service.POSSettings.cs)
DROP PROCEDURE IF EXISTS spUPDateCustomerClothing $$
CREATE PROCEDURE spUPDateCustomerClothing(Company VARCHAR(20), CustomerNo VARCHAR(20), CustomerName VARCHAR(200), MobileNo VARCHAR(30),
  Email VARCHAR(200), UserID VARCHAR(100), WorkStation VARCHAR(100), PhysicalAddress VARCHAR(300), County VARCHAR(100))
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM Customers c WHERE c.Company = Company AND c.CustomerNo = CustomerNo) THEN
    SELECT CONCAT('Customer ', COALESCE(CustomerNo, ''), ' not found') AS Result; LEAVE proc;
  END IF;
  IF TRIM(COALESCE(CustomerName, '')) = '' THEN SELECT 'Customer name is required' AS Result; LEAVE proc; END IF;
  IF TRIM(COALESCE(MobileNo, '')) <> '' AND EXISTS (SELECT 1 FROM Customers c WHERE c.Company = Company
       AND c.MobileNo = TRIM(MobileNo) AND c.CustomerNo <> CustomerNo) THEN
    SELECT CONCAT('Another customer has mobile number ', TRIM(MobileNo)) AS Result; LEAVE proc;
  END IF;
  UPDATE Customers c
     SET c.CustomerName = TRIM(CustomerName), c.MobileNo = NULLIF(TRIM(COALESCE(MobileNo, '')), ''), c.Email = Email,
         c.PhysicalAddress = PhysicalAddress, c.County = County, c.UpdatedBy = UserID, c.UpdatedDate = NOW()
   WHERE c.Company = Company AND c.CustomerNo = CustomerNo;
  SELECT '1' AS Result;
END $$

-- GetCustomers (Service.CustomersAndReturns.cs): the company's customers (JSON to the client).
DROP PROCEDURE IF EXISTS spGetCustomersClothing $$
CREATE PROCEDURE spGetCustomersClothing(Company VARCHAR(20), IsOnline TINYINT(1))
BEGIN
  SELECT c.CustomerNo, c.CustomerName, COALESCE(c.MobileNo, '') AS MobileNo, COALESCE(c.Email, '') AS Email,
         COALESCE(c.PinNo, '') AS PinNo, COALESCE(c.IDNo, '') AS IDNo, COALESCE(c.PhysicalAddress, '') AS PhysicalAddress,
         COALESCE(c.County, '') AS County, COALESCE(c.CustomerType, '') AS CustomerType
    FROM Customers c WHERE c.Company = Company AND c.IsActive = 1
   ORDER BY c.CustomerName;
END $$

-- AddSaleReturns (Service.CustomersAndReturns.cs): returns @Quantity (text) of item @ItemCode (or its part number) of receipt
-- @RefNo; at most what was sold less what was returned before; stock back into the sale's branch. Amount = what
-- the customer paid for that quantity (the line's total after its discount, per unit).
DROP PROCEDURE IF EXISTS spSaveSaleReturns $$
CREATE PROCEDURE spSaveSaleReturns(Company VARCHAR(20), Branch VARCHAR(20), RefNo VARCHAR(30), TransDate DATETIME,
  ItemCode VARCHAR(50), Quantity VARCHAR(50), UOM VARCHAR(20), UserID VARCHAR(100), DateDone DATETIME)
proc: BEGIN
  DECLARE vBranch VARCHAR(20);
  DECLARE vItem VARCHAR(30);
  DECLARE vUOM VARCHAR(20);
  DECLARE vPrice DECIMAL(18,2);
  DECLARE vCost DECIMAL(18,2);
  DECLARE vSold DECIMAL(18,2);
  DECLARE vPaidEach DECIMAL(18,6);
  DECLARE vLeft DECIMAL(18,2);
  DECLARE vQty DECIMAL(18,2);
  DECLARE vMsg VARCHAR(500);
  DECLARE EXIT HANDLER FOR SQLEXCEPTION
  BEGIN
    GET DIAGNOSTICS CONDITION 1 vMsg = MESSAGE_TEXT;
    ROLLBACK;
    SELECT CONCAT('Return failed: ', vMsg) AS Result;
  END;
  IF NOT (TRIM(COALESCE(Quantity, '')) REGEXP '^[0-9]*\\.?[0-9]+$') OR CAST(TRIM(Quantity) AS DECIMAL(18,2)) <= 0 THEN
    SELECT 'Quantity must be a number greater than zero' AS Result; LEAVE proc;
  END IF;
  SET vQty = CAST(TRIM(Quantity) AS DECIMAL(18,2));
  SET vBranch = (SELECT s.Branch FROM Sales s WHERE s.Company = Company AND s.DocNo = RefNo
                    AND (TRIM(COALESCE(Branch, '')) = '' OR s.Branch = Branch));
  IF vBranch IS NULL THEN SELECT CONCAT('Sale receipt ', COALESCE(RefNo, ''), ' not found') AS Result; LEAVE proc; END IF;
  SELECT l.ItemCode, l.UOM, l.SellingPrice, l.UnitCost, l.Quantity, l.TotalSale / l.Quantity INTO vItem, vUOM, vPrice, vCost, vSold, vPaidEach
    FROM SalesLines l WHERE l.DocNo = RefNo AND (l.ItemCode = ItemCode OR l.PartNumber = ItemCode)
     AND (TRIM(COALESCE(UOM, '')) = '' OR l.UOM = UOM) LIMIT 1;
  IF vItem IS NULL THEN
    SELECT CONCAT('Item ', COALESCE(ItemCode, ''), ' is not on receipt ', RefNo) AS Result; LEAVE proc;
  END IF;
  SET vLeft = vSold - COALESCE((SELECT SUM(r.Quantity) FROM SaleReturns r WHERE r.Company = Company AND r.RefNo = RefNo
                                   AND r.ItemCode = vItem AND r.UOM = vUOM), 0);
  IF vQty > vLeft THEN
    SELECT CONCAT('Only ', vLeft, ' of item ', vItem, ' on receipt ', RefNo, ' can be returned') AS Result; LEAVE proc;
  END IF;
  START TRANSACTION;
  INSERT INTO SaleReturns (Company, Branch, RefNo, ItemCode, UOM, Quantity, SellingPrice, Amount, TransDate, UserID, DateDone)
  VALUES (Company, vBranch, RefNo, vItem, vUOM, vQty, vPrice, ROUND(vQty * vPaidEach, 2), COALESCE(TransDate, NOW()), UserID, COALESCE(DateDone, NOW()));
  INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, UnitPrice, Description, UserName)
  VALUES (Company, vBranch, vItem, vUOM, COALESCE(TransDate, NOW()), 'SALE-RETURN', RefNo, vQty, 0, vCost, vPrice,
          CONCAT('Return on sale ', RefNo), UserID);
  COMMIT;
  SELECT '1' AS Result;
END $$

-- GetSaleReceiptNos (Service.CustomersAndReturns.cs): the customer's receipts, one row per line with what can still be returned
-- (JSON to the client, for AddSaleReturns).
DROP PROCEDURE IF EXISTS spGetSaleReceiptNos $$
CREATE PROCEDURE spGetSaleReceiptNos(Company VARCHAR(20), CustomerNo VARCHAR(20))
BEGIN
  SELECT s.DocNo AS ReceiptNo, s.TransDate, s.Branch, l.ItemCode, l.PartNumber, l.ItemDescription, l.UOM,
         l.Quantity, l.SellingPrice,
         CAST(l.Quantity - COALESCE((SELECT SUM(r.Quantity) FROM SaleReturns r WHERE r.Company = s.Company AND r.RefNo = s.DocNo
                                        AND r.ItemCode = l.ItemCode AND r.UOM = l.UOM), 0) AS DECIMAL(18,2)) AS ReturnableQty
    FROM Sales s JOIN SalesLines l ON l.DocNo = s.DocNo
   WHERE s.Company = Company AND s.Customer = COALESCE(TRIM(CustomerNo), '')
   ORDER BY s.TransDate DESC, s.DocNo DESC, l.ItemCode;
END $$

-- GetReturnedSales (Service.CustomersAndReturns.cs): returns of @Branch (all when empty) dated @FromDate..@ToDate (JSON).
DROP PROCEDURE IF EXISTS spGetReturnedSales $$
CREATE PROCEDURE spGetReturnedSales(Company VARCHAR(20), Branch VARCHAR(20), FromDate DATETIME, ToDate DATETIME)
BEGIN
  SELECT r.RefNo AS ReceiptNo, r.TransDate, r.Branch, s.Customer,
         COALESCE(c.CustomerName, NULLIF(s.CycleCustomer, ''), 'Cash Customer') AS CustomerName,
         r.ItemCode, COALESCE(i.PartNumber, '') AS PartNumber, COALESCE(i.ItemDescription, '') AS ItemDescription, r.UOM,
         r.Quantity, r.SellingPrice, r.Amount, COALESCE(r.UserID, '') AS ReturnedBy
    FROM SaleReturns r
    LEFT JOIN Sales s ON s.DocNo = r.RefNo
    LEFT JOIN Customers c ON c.Company = r.Company AND c.CustomerNo = s.Customer
    LEFT JOIN Items i ON i.Company = r.Company AND i.ItemCode = r.ItemCode
   WHERE r.Company = Company AND (TRIM(COALESCE(Branch, '')) = '' OR r.Branch = Branch)
     AND DATE(r.TransDate) BETWEEN DATE(FromDate) AND DATE(ToDate)
   ORDER BY r.TransDate, r.ID;
END $$

DELIMITER ;
