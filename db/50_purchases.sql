-- Purchases and the dashboard. A purchase order is built in PurchaseReceiptBuffer under an order number the
-- client chooses (@OrderNo, also sent as @BatchNo), then posted as purchase receipt OrderNo (= InvoiceNo):
-- header, lines and stock into the branch through StockLedger (PURCHASE, 20_items.sql). The dashboard figures
-- come from the posted sales and returns (40_sales.sql), stock (StockLedger) and petty cash (60_pettycash.sql).

-- Buffer lines: ExtendedCost = Quantity x UnitCost; DiscountAmount = Discount % of it (DiscountType starting
-- with 'Perc' or '%') or Discount as an amount; NetCost = ExtendedCost - DiscountAmount - SpotDiscount (VAT
-- excluded); TotalTax = NetCost x VATPerc / 100; TotalCost = NetCost + TotalTax.
CREATE TABLE IF NOT EXISTS PurchaseReceiptBuffer (
  Company VARCHAR(20) NOT NULL,
  OrderNo VARCHAR(50) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  UOM VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  BatchNo VARCHAR(50),
  Supplier VARCHAR(30) NOT NULL,
  TransDate DATETIME,
  Quantity DECIMAL(18,2) NOT NULL,
  UnitCost DECIMAL(18,2) NOT NULL,
  Amount DECIMAL(18,2) NOT NULL DEFAULT 0,
  DiscountType VARCHAR(30),
  Discount DECIMAL(18,2) NOT NULL DEFAULT 0,
  DiscountAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
  SpotDiscount DECIMAL(18,2) NOT NULL DEFAULT 0,
  VATPerc DECIMAL(5,2) NOT NULL DEFAULT 0,
  ExtendedCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  NetCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalTax DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  UserID VARCHAR(100),
  WorkStation VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (Company, OrderNo, ItemCode, UOM)
);

-- Posted purchase receipts (InvoiceNo = the order number). IsCash: paid at once, else owed to the supplier
-- (AmountPaid 0, due InvoiceDueDate).
CREATE TABLE IF NOT EXISTS PurchaseReceipts (
  Company VARCHAR(20) NOT NULL,
  InvoiceNo VARCHAR(50) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  Supplier VARCHAR(30) NOT NULL,
  InvoiceDate DATETIME NOT NULL,
  InvoiceDueDate DATETIME,
  IsCash TINYINT(1) NOT NULL DEFAULT 0,
  TransportationFee DECIMAL(18,2) NOT NULL DEFAULT 0,
  NetCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalTax DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  AmountPaid DECIMAL(18,2) NOT NULL DEFAULT 0,
  ApprovalStatus VARCHAR(20) NOT NULL DEFAULT 'Approved',
  UserID VARCHAR(100),
  WorkStation VARCHAR(100),
  DateDone DATETIME,
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (Company, InvoiceNo),
  KEY ix_purchases_branch (Company, Branch, InvoiceDate)
);

CREATE TABLE IF NOT EXISTS PurchaseReceiptLines (
  Company VARCHAR(20) NOT NULL,
  InvoiceNo VARCHAR(50) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  UOM VARCHAR(20) NOT NULL,
  PartNumber VARCHAR(50) NOT NULL,
  ItemDescription VARCHAR(200) NOT NULL,
  Quantity DECIMAL(18,2) NOT NULL,
  UnitCost DECIMAL(18,2) NOT NULL,
  DiscountType VARCHAR(30),
  Discount DECIMAL(18,2) NOT NULL DEFAULT 0,
  DiscountAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
  SpotDiscount DECIMAL(18,2) NOT NULL DEFAULT 0,
  VATPerc DECIMAL(5,2) NOT NULL DEFAULT 0,
  ExtendedCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  NetCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalTax DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (Company, InvoiceNo, ItemCode, UOM)
);

DELIMITER $$

-- SavePurchaseReceiptBuffer (Service.PurchasesAndDashboard.cs): adds (or replaces) an item line of order @OrderNo; the order's
-- branch, supplier and date follow the latest line. VAT rate: 16 / 14 / 0 as flagged, else the item's own.
DROP PROCEDURE IF EXISTS sp_SavePurchaseReceiptBufferV3 $$
CREATE PROCEDURE sp_SavePurchaseReceiptBufferV3(Company VARCHAR(20), Branch VARCHAR(20), OrderNo VARCHAR(50), BatchNo VARCHAR(50),
  ItemCode VARCHAR(50), Quantity DOUBLE, Amount DECIMAL(18,2), TransDate VARCHAR(30), Supplier VARCHAR(200), UnitCost DECIMAL(18,2),
  DiscountType VARCHAR(30), Discount DOUBLE, SpotDiscount DECIMAL(18,2), SixteenVATPerc TINYINT(1), FourteenVATPer TINYINT(1),
  ZeroVATPer TINYINT(1), UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  DECLARE vOrder VARCHAR(50) DEFAULT TRIM(COALESCE(OrderNo, ''));
  DECLARE vSupplier VARCHAR(30);
  DECLARE vItem VARCHAR(30);
  DECLARE vUOM VARCHAR(20);
  DECLARE vItemVAT DECIMAL(5,2);
  DECLARE vVAT DECIMAL(5,2);
  DECLARE vExt DECIMAL(18,2);
  DECLARE vDisc DECIMAL(18,2);
  DECLARE vNet DECIMAL(18,2);
  DECLARE vDate DATETIME;
  IF vOrder = '' THEN SELECT 'Order number is required' AS Results; LEAVE proc; END IF;
  IF EXISTS (SELECT 1 FROM PurchaseReceipts p WHERE p.Company = Company AND p.InvoiceNo = vOrder) THEN
    SELECT CONCAT('Order ', vOrder, ' has already been received') AS Results; LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Results; LEAVE proc;
  END IF;
  SET vSupplier = (SELECT s.SupplierCode FROM Suppliers s WHERE s.Company = Company
                      AND (s.SupplierCode = TRIM(Supplier) OR s.SupplierName = TRIM(Supplier)) LIMIT 1);
  IF TRIM(COALESCE(Supplier, '')) = '' THEN SELECT 'Supplier is required' AS Results; LEAVE proc; END IF;
  IF vSupplier IS NULL THEN SELECT CONCAT('Unknown supplier ', Supplier) AS Results; LEAVE proc; END IF;
  SELECT i.ItemCode, i.UOM, IF(i.IsTaxable = 1, i.VATPerc, 0) INTO vItem, vUOM, vItemVAT
    FROM Items i WHERE i.Company = Company AND (i.ItemCode = ItemCode OR i.PartNumber = ItemCode)
   ORDER BY (i.ItemCode = ItemCode) DESC LIMIT 1;
  IF vItem IS NULL THEN SELECT CONCAT('Item ', COALESCE(ItemCode, ''), ' not found') AS Results; LEAVE proc; END IF;
  IF COALESCE(Quantity, 0) <= 0 THEN SELECT 'Quantity must be greater than zero' AS Results; LEAVE proc; END IF;
  IF COALESCE(UnitCost, 0) < 0 OR COALESCE(Discount, 0) < 0 OR COALESCE(SpotDiscount, 0) < 0 THEN
    SELECT 'Cost and discounts cannot be negative' AS Results; LEAVE proc;
  END IF;
  SET vVAT = CASE WHEN SixteenVATPerc = 1 THEN 16 WHEN FourteenVATPer = 1 THEN 14 WHEN ZeroVATPer = 1 THEN 0 ELSE vItemVAT END;
  SET vExt = CAST(Quantity AS DECIMAL(18,2)) * COALESCE(UnitCost, 0);
  SET vDisc = IF(UPPER(TRIM(COALESCE(DiscountType, ''))) LIKE 'PERC%' OR TRIM(COALESCE(DiscountType, '')) = '%',
                 vExt * COALESCE(Discount, 0) / 100, COALESCE(Discount, 0));
  SET vNet = vExt - vDisc - COALESCE(SpotDiscount, 0);
  IF vNet < 0 THEN SELECT 'Discounts exceed the cost of the line' AS Results; LEAVE proc; END IF;
  SET vDate = COALESCE(fnItemsParseDate(TransDate), NOW());
  INSERT INTO PurchaseReceiptBuffer (Company, OrderNo, ItemCode, UOM, Branch, BatchNo, Supplier, TransDate, Quantity, UnitCost, Amount,
         DiscountType, Discount, DiscountAmount, SpotDiscount, VATPerc, ExtendedCost, NetCost, TotalTax, TotalCost, UserID, WorkStation, CreatedDate)
  VALUES (Company, vOrder, vItem, vUOM, Branch, BatchNo, vSupplier, vDate, Quantity, COALESCE(UnitCost, 0), COALESCE(Amount, 0),
          DiscountType, COALESCE(Discount, 0), vDisc, COALESCE(SpotDiscount, 0), vVAT, vExt, vNet, vNet * vVAT / 100,
          vNet + vNet * vVAT / 100, UserID, WorkStation, NOW())
  ON DUPLICATE KEY UPDATE BatchNo = VALUES(BatchNo), Quantity = VALUES(Quantity), UnitCost = VALUES(UnitCost), Amount = VALUES(Amount),
          DiscountType = VALUES(DiscountType), Discount = VALUES(Discount), DiscountAmount = VALUES(DiscountAmount),
          SpotDiscount = VALUES(SpotDiscount), VATPerc = VALUES(VATPerc), ExtendedCost = VALUES(ExtendedCost), NetCost = VALUES(NetCost),
          TotalTax = VALUES(TotalTax), TotalCost = VALUES(TotalCost), UserID = VALUES(UserID), WorkStation = VALUES(WorkStation);
  UPDATE PurchaseReceiptBuffer b SET b.Branch = Branch, b.Supplier = vSupplier, b.TransDate = vDate
   WHERE b.Company = Company AND b.OrderNo = vOrder;
  SELECT '1' AS Results;
END $$

-- LoadPurchaseReceiptBuffer (Service.PurchasesAndDashboard.cs): the lines of order @OrderNo.
DROP PROCEDURE IF EXISTS spGetPurchaseReceiptBuffer $$
CREATE PROCEDURE spGetPurchaseReceiptBuffer(Company VARCHAR(20), OrderNo VARCHAR(50), UserID VARCHAR(100))
BEGIN
  SELECT i.PartNumber, i.ItemDescription, CAST(b.Quantity AS DOUBLE) AS Quantity, b.UnitCost, b.UOM,
         CAST(b.Discount AS DOUBLE) AS Discount, COALESCE(b.DiscountType, '') AS DiscountType, b.DiscountAmount,
         b.ExtendedCost, b.NetCost, b.SpotDiscount, b.TotalCost, b.TotalTax, b.OrderNo, b.ItemCode, b.Supplier, b.Branch
    FROM PurchaseReceiptBuffer b JOIN Items i ON i.Company = b.Company AND i.ItemCode = b.ItemCode
   WHERE b.Company = Company AND b.OrderNo = TRIM(OrderNo)
   ORDER BY b.CreatedDate, i.PartNumber;
END $$

-- DeletePurchaseReceiptBuffer (Service.PurchasesAndDashboard.cs): @ItemCode = item code or part number; any UOM when empty.
DROP PROCEDURE IF EXISTS spDeletePurchaseReceiptBuffer $$
CREATE PROCEDURE spDeletePurchaseReceiptBuffer(Company VARCHAR(20), OrderNo VARCHAR(50), ItemCode VARCHAR(50), UOM VARCHAR(20),
  UserID VARCHAR(100))
BEGIN
  DELETE b FROM PurchaseReceiptBuffer b
   WHERE b.Company = Company AND b.OrderNo = TRIM(OrderNo) AND (TRIM(COALESCE(UOM, '')) = '' OR b.UOM = UOM)
     AND (b.ItemCode = ItemCode OR b.ItemCode IN (SELECT i.ItemCode FROM Items i WHERE i.Company = Company AND i.PartNumber = ItemCode));
  IF ROW_COUNT() > 0 THEN SELECT '1' AS Result;
  ELSE SELECT CONCAT('Item ', COALESCE(ItemCode, ''), ' is not on order ', COALESCE(OrderNo, '')) AS Result; END IF;
END $$

-- SavePurchaseReceipt (Service.PurchasesAndDashboard.cs): posts order @OrderNo as purchase receipt (InvoiceNo = OrderNo) in
-- @Branch: header, lines, stock in at the net unit cost (PURCHASE); empties the order's buffer.
DROP PROCEDURE IF EXISTS sp_SavePurchaseReceipt $$
CREATE PROCEDURE sp_SavePurchaseReceipt(Company VARCHAR(20), Branch VARCHAR(20), OrderNo VARCHAR(50), IsCash TINYINT(1),
  TransDate VARCHAR(30), TransportationFee INT, InvoiceDueDate VARCHAR(30), UserID VARCHAR(100), WorkStation VARCHAR(100),
  DateDone DATETIME)
proc: BEGIN
  DECLARE vOrder VARCHAR(50) DEFAULT TRIM(COALESCE(OrderNo, ''));
  DECLARE vBranch VARCHAR(20);
  DECLARE vDate DATETIME;
  DECLARE vTotal DECIMAL(18,2);
  DECLARE vMsg VARCHAR(500);
  DECLARE EXIT HANDLER FOR SQLEXCEPTION
  BEGIN
    GET DIAGNOSTICS CONDITION 1 vMsg = MESSAGE_TEXT;
    ROLLBACK;
    SELECT CONCAT('Purchase failed: ', vMsg) AS Results;
  END;
  IF EXISTS (SELECT 1 FROM PurchaseReceipts p WHERE p.Company = Company AND p.InvoiceNo = vOrder) THEN
    SELECT CONCAT('Order ', vOrder, ' has already been received') AS Results; LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM PurchaseReceiptBuffer b WHERE b.Company = Company AND b.OrderNo = vOrder) THEN
    SELECT CONCAT('There are no items on order ', vOrder) AS Results; LEAVE proc;
  END IF;
  SET vBranch = COALESCE(NULLIF(TRIM(Branch), ''), (SELECT b.Branch FROM PurchaseReceiptBuffer b WHERE b.Company = Company AND b.OrderNo = vOrder LIMIT 1));
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = vBranch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Results; LEAVE proc;
  END IF;
  SET vDate = COALESCE(fnItemsParseDate(TransDate), (SELECT MAX(b.TransDate) FROM PurchaseReceiptBuffer b WHERE b.Company = Company AND b.OrderNo = vOrder),
                       DateDone, NOW());
  START TRANSACTION;
  INSERT INTO PurchaseReceiptLines (Company, InvoiceNo, ItemCode, UOM, PartNumber, ItemDescription, Quantity, UnitCost, DiscountType, Discount,
         DiscountAmount, SpotDiscount, VATPerc, ExtendedCost, NetCost, TotalTax, TotalCost)
  SELECT Company, vOrder, b.ItemCode, b.UOM, i.PartNumber, i.ItemDescription, b.Quantity, b.UnitCost, b.DiscountType, b.Discount,
         b.DiscountAmount, b.SpotDiscount, b.VATPerc, b.ExtendedCost, b.NetCost, b.TotalTax, b.TotalCost
    FROM PurchaseReceiptBuffer b JOIN Items i ON i.Company = b.Company AND i.ItemCode = b.ItemCode
   WHERE b.Company = Company AND b.OrderNo = vOrder;
  SET vTotal = (SELECT SUM(l.TotalCost) FROM PurchaseReceiptLines l WHERE l.Company = Company AND l.InvoiceNo = vOrder)
               + COALESCE(TransportationFee, 0);
  INSERT INTO PurchaseReceipts (Company, InvoiceNo, Branch, Supplier, InvoiceDate, InvoiceDueDate, IsCash, TransportationFee, NetCost,
         TotalTax, TotalCost, AmountPaid, ApprovalStatus, UserID, WorkStation, DateDone, CreatedDate)
  SELECT Company, vOrder, vBranch, (SELECT b.Supplier FROM PurchaseReceiptBuffer b WHERE b.Company = Company AND b.OrderNo = vOrder LIMIT 1),
         vDate, COALESCE(fnItemsParseDate(InvoiceDueDate), vDate), COALESCE(IsCash, 0), COALESCE(TransportationFee, 0),
         SUM(l.NetCost), SUM(l.TotalTax), vTotal, IF(COALESCE(IsCash, 0) = 1, vTotal, 0), 'Approved', UserID, WorkStation,
         COALESCE(DateDone, NOW()), NOW()
    FROM PurchaseReceiptLines l WHERE l.Company = Company AND l.InvoiceNo = vOrder;
  INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, UnitPrice, Description, UserName)
  SELECT Company, vBranch, l.ItemCode, l.UOM, vDate, 'PURCHASE', vOrder, l.Quantity, 0, l.NetCost / l.Quantity, 0,
         CONCAT('Purchase ', vOrder), UserID
    FROM PurchaseReceiptLines l WHERE l.Company = Company AND l.InvoiceNo = vOrder;
  DELETE b FROM PurchaseReceiptBuffer b WHERE b.Company = Company AND b.OrderNo = vOrder;
  COMMIT;
  SELECT '1' AS Results;
END $$

-- LoadPurchasesList (Service.CustomersAndReturns.cs): purchase receipt lines of @Branch (all when empty) dated @FromDate..@ToDate;
-- Supplier = the supplier's name, Discount = the discount amount, LastInvoiceNo = the latest receipt of the branch.
DROP PROCEDURE IF EXISTS spGetSupplierDetailes $$
CREATE PROCEDURE spGetSupplierDetailes(Company VARCHAR(20), Branch VARCHAR(20), FromDate DATETIME, ToDate DATETIME)
BEGIN
  DECLARE vLast VARCHAR(50) DEFAULT COALESCE((SELECT p.InvoiceNo FROM PurchaseReceipts p WHERE p.Company = Company
                   AND (TRIM(COALESCE(Branch, '')) = '' OR p.Branch = Branch) ORDER BY p.InvoiceDate DESC, p.CreatedDate DESC LIMIT 1), '');
  SELECT COALESCE(s.SupplierName, p.Supplier) AS Supplier, p.InvoiceNo, p.ApprovalStatus, p.InvoiceDate, l.PartNumber, l.ItemCode,
         l.ItemDescription, l.UOM, CAST(l.Quantity AS DOUBLE) AS Quantity, l.UnitCost, l.ExtendedCost, l.SpotDiscount, l.NetCost,
         l.TotalTax AS Tax, l.DiscountAmount AS Discount, vLast AS LastInvoiceNo, p.Branch
    FROM PurchaseReceipts p
    JOIN PurchaseReceiptLines l ON l.Company = p.Company AND l.InvoiceNo = p.InvoiceNo
    LEFT JOIN Suppliers s ON s.Company = p.Company AND s.SupplierCode = p.Supplier
   WHERE p.Company = Company AND (TRIM(COALESCE(Branch, '')) = '' OR p.Branch = Branch)
     AND DATE(p.InvoiceDate) BETWEEN DATE(FromDate) AND DATE(ToDate)
   ORDER BY p.InvoiceDate, p.InvoiceNo, l.ItemCode;
END $$

-- GetDashboard (Service.PurchasesAndDashboard.cs): for the period of @Frequency (Daily, Weekly = Monday..Sunday, Monthly, Yearly;
-- Weekly when anything else) holding @TransDate: Sales = sales less returns, SalesPrev = the same for the
-- period before, Expenses = petty cash spent, all branches; InventoryValue = stock now x unit cost;
-- UserGroup = @UserID's group.
DROP PROCEDURE IF EXISTS spGetDashboard $$
CREATE PROCEDURE spGetDashboard(Company VARCHAR(20), Frequency VARCHAR(20), TransDate DATETIME, UserID VARCHAR(100))
proc: BEGIN
  DECLARE vDay DATE DEFAULT DATE(COALESCE(TransDate, NOW()));
  DECLARE vFrom DATE;
  DECLARE vTo DATE;
  DECLARE vPrevFrom DATE;
  IF NOT EXISTS (SELECT 1 FROM Company c WHERE c.AdminCode = Company) THEN
    SELECT '200' AS ResponseCode, CONCAT('Unknown company ', COALESCE(Company, '')) AS ResponseDesc; LEAVE proc;
  END IF;
  CASE LOWER(COALESCE(Frequency, ''))
    WHEN 'daily' THEN SET vFrom = vDay, vTo = vDay + INTERVAL 1 DAY, vPrevFrom = vDay - INTERVAL 1 DAY;
    WHEN 'monthly' THEN SET vFrom = vDay - INTERVAL (DAY(vDay) - 1) DAY, vTo = vFrom + INTERVAL 1 MONTH, vPrevFrom = vFrom - INTERVAL 1 MONTH;
    WHEN 'yearly' THEN SET vFrom = MAKEDATE(YEAR(vDay), 1), vTo = vFrom + INTERVAL 1 YEAR, vPrevFrom = vFrom - INTERVAL 1 YEAR;
    ELSE SET vFrom = vDay - INTERVAL WEEKDAY(vDay) DAY, vTo = vFrom + INTERVAL 7 DAY, vPrevFrom = vFrom - INTERVAL 7 DAY;
  END CASE;
  SELECT '1' AS ResponseCode, 'Success' AS ResponseDesc,
    CAST(COALESCE((SELECT SUM(s.TotalAmount) FROM Sales s WHERE s.Company = Company AND s.TransDate >= vFrom AND s.TransDate < vTo), 0)
       - COALESCE((SELECT SUM(r.Amount) FROM SaleReturns r WHERE r.Company = Company AND r.TransDate >= vFrom AND r.TransDate < vTo), 0)
       AS DECIMAL(18,2)) AS Sales,
    CAST(COALESCE((SELECT SUM(s.TotalAmount) FROM Sales s WHERE s.Company = Company AND s.TransDate >= vPrevFrom AND s.TransDate < vFrom), 0)
       - COALESCE((SELECT SUM(r.Amount) FROM SaleReturns r WHERE r.Company = Company AND r.TransDate >= vPrevFrom AND r.TransDate < vFrom), 0)
       AS DECIMAL(18,2)) AS SalesPrev,
    CAST(COALESCE((SELECT SUM(b.Balance * p.UnitCost) FROM vStockBalances b
                     JOIN vItemBranchPrices p ON p.Company = b.Company AND p.Branch = b.Branch AND p.ItemCode = b.ItemCode
                    WHERE b.Company = Company), 0) AS DECIMAL(18,2)) AS InventoryValue,
    CAST(COALESCE((SELECT SUM(e.Amount) FROM PettyCash e WHERE e.Company = Company AND e.TransDate >= vFrom AND e.TransDate < vTo), 0)
       AS DECIMAL(18,2)) AS Expenses,
    COALESCE((SELECT u.UserGroup FROM `User` u WHERE u.UserName = UserID), '') AS UserGroup;
END $$

-- DashboardSalesChart (Service.PurchasesAndDashboard.cs): sales less returns per month of @Year and of @Year - 1, for @Branch or
-- all branches (@AllBranches, or @Branch empty); one row, 24 non-NULL totals and a Header. No row for an unknown
-- company or branch (the service then answers no chart).
DROP PROCEDURE IF EXISTS spGetDashBoardSalesBarGraph $$
CREATE PROCEDURE spGetDashBoardSalesBarGraph(Company VARCHAR(20), Branch VARCHAR(20), AllBranches TINYINT(1), `Year` BIGINT, UserID VARCHAR(100))
BEGIN
  DECLARE vAll INT DEFAULT IF(COALESCE(AllBranches, 0) = 1 OR TRIM(COALESCE(Branch, '')) = '', 1, 0);
  DECLARE vYear INT DEFAULT COALESCE(`Year`, YEAR(NOW()));
  DECLARE vKnown INT DEFAULT IF(EXISTS (SELECT 1 FROM Company c WHERE c.AdminCode = Company)
                                AND (vAll = 1 OR EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch)), 1, 0);
  SELECT
    SUM(IF(m.Y = vYear AND m.M = 1, m.Amt, 0)) AS JanTotal,   SUM(IF(m.Y = vYear - 1 AND m.M = 1, m.Amt, 0)) AS JanTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 2, m.Amt, 0)) AS FebTotal,   SUM(IF(m.Y = vYear - 1 AND m.M = 2, m.Amt, 0)) AS FebTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 3, m.Amt, 0)) AS MarTotal,   SUM(IF(m.Y = vYear - 1 AND m.M = 3, m.Amt, 0)) AS MarTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 4, m.Amt, 0)) AS AprTotal,   SUM(IF(m.Y = vYear - 1 AND m.M = 4, m.Amt, 0)) AS AprTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 5, m.Amt, 0)) AS MayTotal,   SUM(IF(m.Y = vYear - 1 AND m.M = 5, m.Amt, 0)) AS MayTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 6, m.Amt, 0)) AS JunTotal,   SUM(IF(m.Y = vYear - 1 AND m.M = 6, m.Amt, 0)) AS JunTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 7, m.Amt, 0)) AS JulTotal,   SUM(IF(m.Y = vYear - 1 AND m.M = 7, m.Amt, 0)) AS JulTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 8, m.Amt, 0)) AS AugTotal,   SUM(IF(m.Y = vYear - 1 AND m.M = 8, m.Amt, 0)) AS AugTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 9, m.Amt, 0)) AS SeptTotal,  SUM(IF(m.Y = vYear - 1 AND m.M = 9, m.Amt, 0)) AS SeptTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 10, m.Amt, 0)) AS OctTotal,  SUM(IF(m.Y = vYear - 1 AND m.M = 10, m.Amt, 0)) AS OctTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 11, m.Amt, 0)) AS NovTotal,  SUM(IF(m.Y = vYear - 1 AND m.M = 11, m.Amt, 0)) AS NovTotalPrev,
    SUM(IF(m.Y = vYear AND m.M = 12, m.Amt, 0)) AS DecTotal,  SUM(IF(m.Y = vYear - 1 AND m.M = 12, m.Amt, 0)) AS DecTotalPrev,
    CONCAT('Monthly sales ', vYear, ' and ', vYear - 1, ' - ',
           IF(vAll = 1, 'All branches', COALESCE((SELECT b.BranchName FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch), Branch)))
      AS Header
  FROM (SELECT 0 AS Y, 0 AS M, CAST(0 AS DECIMAL(18,2)) AS Amt
        UNION ALL
        SELECT YEAR(s.TransDate), MONTH(s.TransDate), s.TotalAmount FROM Sales s
         WHERE s.Company = Company AND (vAll = 1 OR s.Branch = Branch) AND YEAR(s.TransDate) IN (vYear, vYear - 1)
        UNION ALL
        SELECT YEAR(r.TransDate), MONTH(r.TransDate), -r.Amount FROM SaleReturns r
         WHERE r.Company = Company AND (vAll = 1 OR r.Branch = Branch) AND YEAR(r.TransDate) IN (vYear, vYear - 1)) m
  HAVING vKnown = 1;
END $$

DELIMITER ;
