-- Stock transfers, stock ledger and stock adjustments. Stock moves through StockLedger (20_items.sql):
-- a transfer leaves the sending branch when it is saved (TRANSFER-OUT), enters the receiving branch when
-- it is approved (TRANSFER-IN) and goes back to the sending branch when it is rejected or short-received
-- (TRANSFER-RETURN); a stock take posts its variances as ADJUSTMENT rows.

-- The caller's transfer list before it is saved (key Company + UserName + ItemCode + UOM).
CREATE TABLE IF NOT EXISTS StockTransferBuffer (
  Company VARCHAR(20) NOT NULL,
  UserName VARCHAR(100) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  UOM VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  Quantity DECIMAL(18,2) NOT NULL,
  PriceBand VARCHAR(5),
  TransDate DATETIME,
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (Company, UserName, ItemCode, UOM)
);

-- Transfer documents. Status: Pending (saved, awaiting the receiving branch), Active (approved),
-- returned (rejected; Reason holds the receiver's comments).
CREATE TABLE IF NOT EXISTS StockTransfers (
  Company VARCHAR(20) NOT NULL,
  DocNo VARCHAR(30) NOT NULL,
  TransDate DATETIME NOT NULL,
  BranchFrom VARCHAR(20) NOT NULL,
  BranchTo VARCHAR(20) NOT NULL,
  ShipBy VARCHAR(100),
  TransferType VARCHAR(50),
  ReceiptNo VARCHAR(50),
  Status VARCHAR(20) NOT NULL DEFAULT 'Pending',
  Reason VARCHAR(500),
  Comments VARCHAR(500),
  CreatedBy VARCHAR(100),
  WorkStation VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  ReceivedBy VARCHAR(100),
  ReceivedDate DATETIME,
  PRIMARY KEY (Company, DocNo)
);

-- Transfer lines. LineStatus: Pending, Received, Rejected.
CREATE TABLE IF NOT EXISTS StockTransferLines (
  Company VARCHAR(20) NOT NULL,
  DocNo VARCHAR(30) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  UOM VARCHAR(20) NOT NULL,
  Quantity DECIMAL(18,2) NOT NULL,
  ReceivedQty DECIMAL(18,2) NOT NULL DEFAULT 0,
  UnitCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  LineStatus VARCHAR(20) NOT NULL DEFAULT 'Pending',
  Comments VARCHAR(500),
  PRIMARY KEY (Company, DocNo, ItemCode, UOM)
);

-- Stock takes: the counted quantity against the system quantity; the variance is posted to StockLedger.
CREATE TABLE IF NOT EXISTS StockAdjustments (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Company VARCHAR(20) NOT NULL,
  DocNo VARCHAR(30) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  ItemCode VARCHAR(30) NOT NULL,
  UOM VARCHAR(20),
  TransDate DATETIME NOT NULL,
  SystemQnty DECIMAL(18,2) NOT NULL,
  PhysicalQnty DECIMAL(18,2) NOT NULL,
  Variance DECIMAL(18,2) NOT NULL,
  UnitCost DECIMAL(18,2) NOT NULL DEFAULT 0,
  UserName VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  KEY ix_adj_doc (Company, DocNo)
);

-- END OF TABLES

-- Seed: a storekeeper at BR2 (same password as admin), so that a transfer to BR2 has a receiver to notify.
INSERT IGNORE INTO `User` (UserName, Company, Branch, Description, Email, MobileNo, IDNo, UserGroup, Password, IsActive, ImmediateChange, UpdatedDate, LoginTrials)
VALUES ('br2store', '001', 'BR2', 'Second Branch Storekeeper', 'br2store@bradabex.test', '0722000004', '10000004', 'ADMIN', 'iQpiXXbefV+KNQGjjPHYvQ==', 1, 0, NOW(), 0);

DELIMITER $$

-- GetDropdownValuesStocksTransfer (Service.ItemsAndCategories.cs): items = [{"value":ItemCode,"label":"PartNumber - Description",
-- "PartNumber","ItemDescription","UOM"}], users = [{"value":UserName,"label":full name,"Branch"}] (active ones).
DROP PROCEDURE IF EXISTS spGetDropdownValuesStocksTransfer $$
CREATE PROCEDURE spGetDropdownValuesStocksTransfer(Company VARCHAR(20))
BEGIN
  SELECT '1' AS ResponseCode, 'Success' AS ResponseDesc,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('value', i.ItemCode, 'label', CONCAT(i.PartNumber, ' - ', i.ItemDescription),
                       'PartNumber', i.PartNumber, 'ItemDescription', i.ItemDescription, 'UOM', i.UOM) ORDER BY i.ItemDescription)
                FROM Items i WHERE i.Company = Company AND i.IsActive = 1), '[]') AS items,
    COALESCE((SELECT JSON_ARRAYAGG(JSON_OBJECT('value', u.UserName, 'label', COALESCE(u.Description, u.UserName),
                       'Branch', COALESCE(u.Branch, '')) ORDER BY u.UserName)
                FROM `User` u WHERE u.Company = Company AND u.IsActive = 1), '[]') AS users;
END $$

-- ItemsLedger (Service.ItemsAndCategories.cs): per item, the stock of @Branch (of all branches when @AllBranches or no branch)
-- between @FromDate and @ToDate: OpeningQnty before FromDate, QtyIn/QtyOut in the period, SystemQnty at the
-- end of ToDate, valued at the branch's cost (UnitCost) and retail price (SP). PhysicalQnty starts equal to
-- SystemQnty (the stock-take sheet spSaveStocksAdjustmentRetailExceljson takes back).
DROP PROCEDURE IF EXISTS spGetStockBalanceRetail $$
CREATE PROCEDURE spGetStockBalanceRetail(Company VARCHAR(20), Branch VARCHAR(20), AllBranches TINYINT(1), FromDate DATE, ToDate DATE)
BEGIN
  DECLARE vAll TINYINT DEFAULT IF(COALESCE(AllBranches, 0) = 1 OR TRIM(COALESCE(Branch, '')) = '', 1, 0);
  DECLARE vPriceBranch VARCHAR(20);
  DECLARE vFrom DATE DEFAULT COALESCE(FromDate, '1900-01-01');
  DECLARE vTo DATE DEFAULT COALESCE(ToDate, CURDATE());
  SET vPriceBranch = IF(vAll = 1, (SELECT b.BranchCode FROM Branches b WHERE b.Company = Company AND b.IsMainWarehouse = 1 LIMIT 1), Branch);
  SELECT IF(vAll = 1, 'ALL', Branch) AS Branch, p.PartNumber, p.ItemCode, p.ItemDescription, COALESCE(p.Category, '') AS ItemCategory,
         p.UOM, COALESCE(s.SupplierName, p.Supplier, '') AS Company,
         COALESCE(m.OpeningQnty, 0) AS OpeningQnty, COALESCE(m.QtyIn, 0) AS QtyIn, COALESCE(m.QtyOut, 0) AS QtyOut,
         COALESCE(m.Closing, 0) AS SystemQnty, COALESCE(m.Closing, 0) AS PhysicalQnty, CAST(0 AS DECIMAL(18,2)) AS Variance,
         p.UnitCost, p.RetailPrice AS SP, CAST(0 AS DECIMAL(18,2)) AS VarianceTotal,
         CAST(COALESCE(m.Closing, 0) * p.UnitCost AS DECIMAL(18,2)) AS StockValue,
         CAST(COALESCE(m.Closing, 0) * p.RetailPrice AS DECIMAL(18,2)) AS Value2
    FROM vItemBranchPrices p
    LEFT JOIN (SELECT l.ItemCode,
                      SUM(IF(l.TransDate < vFrom, l.QtyIn - l.QtyOut, 0)) AS OpeningQnty,
                      SUM(IF(l.TransDate >= vFrom, l.QtyIn, 0)) AS QtyIn,
                      SUM(IF(l.TransDate >= vFrom, l.QtyOut, 0)) AS QtyOut,
                      SUM(l.QtyIn - l.QtyOut) AS Closing
                 FROM StockLedger l
                WHERE l.Company = Company AND (vAll = 1 OR l.Branch = Branch) AND l.TransDate < vTo + INTERVAL 1 DAY
                GROUP BY l.ItemCode) m ON m.ItemCode = p.ItemCode
    LEFT JOIN Suppliers s ON s.Company = p.Company AND s.SupplierCode = p.Supplier
   WHERE p.Company = Company AND p.Branch = vPriceBranch AND (p.IsActive = 1 OR m.ItemCode IS NOT NULL)
   ORDER BY p.ItemDescription;
END $$

-- SaveStockTransferBuffer (Service.ItemMasterAndStockTransfers.cs): adds @Quantity of an item (ItemCode or PartNumber) to the caller's
-- transfer list, as long as @Branch holds that much stock.
DROP PROCEDURE IF EXISTS spSaveStockTransferBuffer $$
CREATE PROCEDURE spSaveStockTransferBuffer(Company VARCHAR(20), Branch VARCHAR(20), ItemCode VARCHAR(50), Quantity DOUBLE,
  PriceBand VARCHAR(5), TransDate VARCHAR(50), UserName VARCHAR(100))
proc: BEGIN
  DECLARE vItemCode VARCHAR(30);
  DECLARE vUOM VARCHAR(20);
  DECLARE vQty DECIMAL(18,2);
  DECLARE vBalance DECIMAL(18,2);
  IF COALESCE(Quantity, 0) <= 0 THEN SELECT 'Quantity must be greater than zero' AS Result; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Result; LEAVE proc;
  END IF;
  SELECT i.ItemCode, i.UOM INTO vItemCode, vUOM FROM Items i
   WHERE i.Company = Company AND i.IsActive = 1 AND (i.ItemCode = ItemCode OR i.PartNumber = ItemCode)
   ORDER BY (i.ItemCode = ItemCode) DESC LIMIT 1;
  IF vItemCode IS NULL THEN SELECT CONCAT('Unknown item ', COALESCE(ItemCode, '')) AS Result; LEAVE proc; END IF;
  SET vQty = Quantity + COALESCE((SELECT t.Quantity FROM StockTransferBuffer t WHERE t.Company = Company AND t.UserName = UserName
                                     AND t.ItemCode = vItemCode AND t.UOM = vUOM), 0);
  SET vBalance = fnStockBalance(Company, Branch, vItemCode, NULL);
  IF vQty > vBalance THEN
    SELECT CONCAT('Insufficient stock of ', vItemCode, ' in branch ', Branch, ': balance ', vBalance, ', requested ', vQty) AS Result;
    LEAVE proc;
  END IF;
  INSERT INTO StockTransferBuffer (Company, UserName, ItemCode, UOM, Branch, Quantity, PriceBand, TransDate, CreatedDate)
  VALUES (Company, UserName, vItemCode, vUOM, Branch, vQty, PriceBand, COALESCE(fnItemsParseDate(TransDate), NOW()), NOW())
  ON DUPLICATE KEY UPDATE Quantity = VALUES(Quantity), Branch = VALUES(Branch), PriceBand = VALUES(PriceBand), TransDate = VALUES(TransDate);
  SELECT '1' AS Result;
END $$

-- GetStockTransferBuffer (Service.ItemMasterAndStockTransfers.cs): the caller's transfer list with the stock of the sending branch.
DROP PROCEDURE IF EXISTS spGetStockTransferBuffer $$
CREATE PROCEDURE spGetStockTransferBuffer(Company VARCHAR(20), UserName VARCHAR(100))
BEGIN
  SELECT t.Branch, t.ItemCode, i.PartNumber, i.ItemDescription, t.UOM, t.Quantity,
         fnStockBalance(t.Company, t.Branch, t.ItemCode, NULL) AS Balance, i.UnitCost, DATE_FORMAT(t.TransDate, '%Y-%m-%d') AS TransDate
    FROM StockTransferBuffer t JOIN Items i ON i.Company = t.Company AND i.ItemCode = t.ItemCode
   WHERE t.Company = Company AND t.UserName = UserName
   ORDER BY t.CreatedDate;
END $$

-- DeleteStockTransferBuffer (Service.ItemMasterAndStockTransfers.cs): removes one line (any UOM when @UOM is empty).
DROP PROCEDURE IF EXISTS spDeleteStockTransferBuffer $$
CREATE PROCEDURE spDeleteStockTransferBuffer(Company VARCHAR(20), ItemCode VARCHAR(50), UOM VARCHAR(20), UserName VARCHAR(100))
BEGIN
  DELETE t FROM StockTransferBuffer t
   WHERE t.Company = Company AND t.UserName = UserName
     AND (t.ItemCode = ItemCode OR t.ItemCode IN (SELECT i.ItemCode FROM Items i WHERE i.Company = Company AND i.PartNumber = ItemCode))
     AND (TRIM(COALESCE(UOM, '')) = '' OR t.UOM = UOM);
  IF ROW_COUNT() > 0 THEN SELECT '1' AS Result;
  ELSE SELECT CONCAT('Item ', COALESCE(ItemCode, ''), ' is not in the transfer list') AS Result;
  END IF;
END $$

-- SaveStockTransferMain (Service.ItemMasterAndStockTransfers.cs): the caller's transfer list becomes transfer document STnnnnnn from
-- @Branch to @ShipTo (Status Pending); the stock leaves @Branch now (TRANSFER-OUT); the list is emptied.
-- @ReceiptNo is always NULL from the caller.
DROP PROCEDURE IF EXISTS spSaveStockTransfers $$
CREATE PROCEDURE spSaveStockTransfers(Agency VARCHAR(20), Branch VARCHAR(20), ReceiptNo VARCHAR(50), TransDate VARCHAR(50),
  ShipBy VARCHAR(100), ShipTo VARCHAR(20), TransferType VARCHAR(50), UserID VARCHAR(100), WorkStation VARCHAR(100))
proc: BEGIN
  DECLARE vDate DATETIME;
  DECLARE vDocNo VARCHAR(30);
  DECLARE vShort VARCHAR(300);
  DECLARE vMsg VARCHAR(500);
  DECLARE EXIT HANDLER FOR SQLEXCEPTION
  BEGIN
    GET DIAGNOSTICS CONDITION 1 vMsg = MESSAGE_TEXT;
    ROLLBACK;
    SELECT CONCAT('Transfer failed: ', vMsg) AS Result, '' AS DocNo, '' AS Status;
  END;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Agency AND b.BranchCode = Branch) THEN
    SELECT CONCAT('Unknown branch ', COALESCE(Branch, '')) AS Result, '' AS DocNo, '' AS Status; LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Agency AND b.BranchCode = ShipTo) THEN
    SELECT CONCAT('Unknown receiving branch ', COALESCE(ShipTo, '')) AS Result, '' AS DocNo, '' AS Status; LEAVE proc;
  END IF;
  IF ShipTo = Branch THEN SELECT 'The receiving branch must differ from the sending branch' AS Result, '' AS DocNo, '' AS Status; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM StockTransferBuffer t WHERE t.Company = Agency AND t.UserName = UserID) THEN
    SELECT 'There are no items to transfer' AS Result, '' AS DocNo, '' AS Status; LEAVE proc;
  END IF;
  SET vDate = COALESCE(fnItemsParseDate(TransDate), NOW());
  SET vShort = (SELECT GROUP_CONCAT(CONCAT(t.ItemCode, ' (balance ', fnStockBalance(Agency, Branch, t.ItemCode, NULL), ')') SEPARATOR ', ')
                  FROM StockTransferBuffer t WHERE t.Company = Agency AND t.UserName = UserID
                   AND t.Quantity > fnStockBalance(Agency, Branch, t.ItemCode, NULL));
  IF vShort IS NOT NULL THEN
    SELECT CONCAT('Insufficient stock in branch ', Branch, ': ', vShort) AS Result, '' AS DocNo, '' AS Status; LEAVE proc;
  END IF;
  START TRANSACTION;
  SET vDocNo = CONCAT('ST', LPAD(COALESCE((SELECT MAX(CAST(SUBSTRING(s.DocNo, 3) AS UNSIGNED)) FROM StockTransfers s
                WHERE s.Company = Agency AND s.DocNo REGEXP '^ST[0-9]+$'), 0) + 1, 6, '0'));
  INSERT INTO StockTransfers (Company, DocNo, TransDate, BranchFrom, BranchTo, ShipBy, TransferType, ReceiptNo, Status, CreatedBy, WorkStation, CreatedDate)
  VALUES (Agency, vDocNo, vDate, Branch, ShipTo, ShipBy, TransferType, ReceiptNo, 'Pending', UserID, WorkStation, NOW());
  INSERT INTO StockTransferLines (Company, DocNo, ItemCode, UOM, Quantity, UnitCost, LineStatus)
  SELECT Agency, vDocNo, t.ItemCode, t.UOM, t.Quantity, p.UnitCost, 'Pending'
    FROM StockTransferBuffer t JOIN vItemBranchPrices p ON p.Company = t.Company AND p.Branch = Branch AND p.ItemCode = t.ItemCode
   WHERE t.Company = Agency AND t.UserName = UserID;
  INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, Description, UserName)
  SELECT Agency, Branch, l.ItemCode, l.UOM, vDate, 'TRANSFER-OUT', vDocNo, 0, l.Quantity, l.UnitCost, CONCAT('Transfer to ', ShipTo), UserID
    FROM StockTransferLines l WHERE l.Company = Agency AND l.DocNo = vDocNo;
  DELETE t FROM StockTransferBuffer t WHERE t.Company = Agency AND t.UserName = UserID;
  COMMIT;
  SELECT '1' AS Result, vDocNo AS DocNo, 'Pending' AS Status;
END $$

-- AddStocksAdjustmentRetailExceljson (Service.ImportsAndStockTransfers.cs): stock take of @Branch as at the end of @ToDate. @Data is the
-- C# list serialised: [{"ItemCode":"..","PartNumber":"..","ItemDescription":"..","Company":"..","PhysicalQnty":"12"}]
-- (item found by ItemCode, else PartNumber; rows with an empty PhysicalQnty are skipped). Each counted item's
-- variance (counted - system) is posted as an ADJUSTMENT (document ADJnnnnnn) and kept in StockAdjustments.
DROP PROCEDURE IF EXISTS spSaveStocksAdjustmentRetailExceljson $$
CREATE PROCEDURE spSaveStocksAdjustmentRetailExceljson(Company VARCHAR(20), Branch VARCHAR(20), Data LONGTEXT, UserName VARCHAR(100),
  FromDate DATETIME, ToDate DATETIME)
proc: BEGIN
  DECLARE vAt DATETIME DEFAULT CAST(COALESCE(DATE(ToDate), CURDATE()) AS DATETIME) + INTERVAL 86399 SECOND;
  DECLARE vDocNo VARCHAR(30);
  DECLARE vBad VARCHAR(200);
  DECLARE vMsg VARCHAR(500);
  DECLARE vCount INT;
  DECLARE EXIT HANDLER FOR SQLEXCEPTION
  BEGIN
    GET DIAGNOSTICS CONDITION 1 vMsg = MESSAGE_TEXT;
    ROLLBACK;
    SELECT '200' AS ResponseCode, CONCAT('Stock adjustment failed: ', vMsg) AS ResponseDesc;
  END;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT '200' AS ResponseCode, CONCAT('Unknown branch ', COALESCE(Branch, '')) AS ResponseDesc; LEAVE proc;
  END IF;
  IF Data IS NULL OR JSON_VALID(Data) = 0 OR JSON_TYPE(Data) <> 'ARRAY' OR JSON_LENGTH(Data) = 0 THEN
    SELECT '200' AS ResponseCode, 'There are no items to adjust' AS ResponseDesc; LEAVE proc;
  END IF;
  DROP TEMPORARY TABLE IF EXISTS tmpStockTake;
  CREATE TEMPORARY TABLE tmpStockTake AS
  SELECT j.ItemCode AS GivenCode, j.PartNumber AS GivenPart, j.PhysicalQnty AS GivenQty,
         COALESCE((SELECT i.ItemCode FROM Items i WHERE i.Company = Company AND i.ItemCode = j.ItemCode LIMIT 1),
                  (SELECT i.ItemCode FROM Items i WHERE i.Company = Company AND i.PartNumber = j.PartNumber LIMIT 1)) AS ItemCode,
         fnItemsToDecimal(j.PhysicalQnty) AS PhysicalQnty
    FROM JSON_TABLE(Data, '$[*]' COLUMNS (ItemCode VARCHAR(50) PATH '$.ItemCode', PartNumber VARCHAR(100) PATH '$.PartNumber',
           PhysicalQnty VARCHAR(100) PATH '$.PhysicalQnty')) j
   WHERE TRIM(COALESCE(j.PhysicalQnty, '')) <> '';
  SET vBad = (SELECT COALESCE(NULLIF(t.GivenPart, ''), t.GivenCode, '(blank)') FROM tmpStockTake t WHERE t.ItemCode IS NULL LIMIT 1);
  IF vBad IS NOT NULL THEN SELECT '200' AS ResponseCode, CONCAT('Unknown item ', vBad) AS ResponseDesc; LEAVE proc; END IF;
  SET vBad = (SELECT t.ItemCode FROM tmpStockTake t WHERE t.PhysicalQnty IS NULL OR t.PhysicalQnty < 0 LIMIT 1);
  IF vBad IS NOT NULL THEN SELECT '200' AS ResponseCode, CONCAT('Invalid physical quantity for ', vBad) AS ResponseDesc; LEAVE proc; END IF;
  SET vBad = (SELECT t.ItemCode FROM tmpStockTake t GROUP BY t.ItemCode HAVING COUNT(*) > 1 LIMIT 1);
  IF vBad IS NOT NULL THEN SELECT '200' AS ResponseCode, CONCAT('Item ', vBad, ' is listed more than once') AS ResponseDesc; LEAVE proc; END IF;
  SET vCount = (SELECT COUNT(*) FROM tmpStockTake);
  IF vCount = 0 THEN SELECT '200' AS ResponseCode, 'No physical quantities were given' AS ResponseDesc; LEAVE proc; END IF;
  START TRANSACTION;
  SET vDocNo = CONCAT('ADJ', LPAD(COALESCE((SELECT MAX(CAST(SUBSTRING(a.DocNo, 4) AS UNSIGNED)) FROM StockAdjustments a
                WHERE a.Company = Company AND a.DocNo REGEXP '^ADJ[0-9]+$'), 0) + 1, 6, '0'));
  INSERT INTO StockAdjustments (Company, DocNo, Branch, ItemCode, UOM, TransDate, SystemQnty, PhysicalQnty, Variance, UnitCost, UserName)
  SELECT Company, vDocNo, Branch, t.ItemCode, p.UOM, vAt, fnStockBalance(Company, Branch, t.ItemCode, vAt), t.PhysicalQnty,
         t.PhysicalQnty - fnStockBalance(Company, Branch, t.ItemCode, vAt), p.UnitCost, UserName
    FROM tmpStockTake t JOIN vItemBranchPrices p ON p.Company = Company AND p.Branch = Branch AND p.ItemCode = t.ItemCode;
  INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, Description, UserName)
  SELECT a.Company, a.Branch, a.ItemCode, a.UOM, vAt, 'ADJUSTMENT', vDocNo, GREATEST(a.Variance, 0), GREATEST(-a.Variance, 0), a.UnitCost,
         'Stock take', UserName
    FROM StockAdjustments a WHERE a.Company = Company AND a.DocNo = vDocNo AND a.Variance <> 0;
  COMMIT;
  DROP TEMPORARY TABLE IF EXISTS tmpStockTake;
  SELECT '1' AS ResponseCode, CONCAT('Stock adjustment ', vDocNo, ' saved for ', vCount, ' item(s)') AS ResponseDesc;
END $$

-- GetStockTransfers (Service.ImportsAndStockTransfers.cs): transfer lines sent from or received by @Branch (all branches when empty)
-- dated between @FromDate and @ToDate, one row per line with its document's header.
DROP PROCEDURE IF EXISTS spGetStockTransfers $$
CREATE PROCEDURE spGetStockTransfers(Company VARCHAR(20), Branch VARCHAR(20), FromDate DATETIME, ToDate DATETIME)
BEGIN
  SELECT s.DocNo AS ReferenceNo, DATE_FORMAT(s.TransDate, '%Y-%m-%d') AS TransDate, s.BranchFrom AS BranchFromCode,
         bf.BranchName AS BranchFrom, s.BranchTo AS BranchToCode, bt.BranchName AS BranchTo, COALESCE(s.ShipBy, '') AS ShipBy,
         COALESCE(s.TransferType, '') AS TransferType, s.Status, COALESCE(s.Reason, '') AS Reason, s.CreatedBy AS TransferedBy,
         COALESCE(s.ReceivedBy, '') AS ReceivedBy, COALESCE(DATE_FORMAT(s.ReceivedDate, '%Y-%m-%d %H:%i'), '') AS ReceivedDate,
         l.ItemCode, i.PartNumber, i.ItemDescription, l.UOM, l.Quantity, l.ReceivedQty, l.UnitCost,
         CAST(l.Quantity * l.UnitCost AS DECIMAL(18,2)) AS Total, l.LineStatus
    FROM StockTransfers s
    JOIN StockTransferLines l ON l.Company = s.Company AND l.DocNo = s.DocNo
    JOIN Items i ON i.Company = l.Company AND i.ItemCode = l.ItemCode
    LEFT JOIN Branches bf ON bf.Company = s.Company AND bf.BranchCode = s.BranchFrom
    LEFT JOIN Branches bt ON bt.Company = s.Company AND bt.BranchCode = s.BranchTo
   WHERE s.Company = Company AND (TRIM(COALESCE(Branch, '')) = '' OR s.BranchFrom = Branch OR s.BranchTo = Branch)
     AND s.TransDate >= DATE(COALESCE(FromDate, '1900-01-01')) AND s.TransDate < DATE(COALESCE(ToDate, NOW())) + INTERVAL 1 DAY
   ORDER BY s.TransDate DESC, s.DocNo DESC, i.ItemDescription;
END $$

-- GetItemsLedgerPerItemAndAllBranches (Service.StockTransferApprovalAndSales.cs): one item (ItemCode or PartNumber) in every branch of the
-- company: opening before @FromDate, in/out in the period, balance at the end of @ToDate.
DROP PROCEDURE IF EXISTS spGetStockBalanceRetailPerItemAndAllBranches $$
CREATE PROCEDURE spGetStockBalanceRetailPerItemAndAllBranches(Company VARCHAR(20), ItemCode VARCHAR(50), FromDate DATE, ToDate DATE)
BEGIN
  DECLARE vFrom DATE DEFAULT COALESCE(FromDate, '1900-01-01');
  DECLARE vTo DATE DEFAULT COALESCE(ToDate, CURDATE());
  SELECT p.Branch, b.BranchName, p.ItemCode, p.PartNumber, p.ItemDescription, p.UOM,
         COALESCE(SUM(IF(l.TransDate < vFrom, l.QtyIn - l.QtyOut, 0)), 0) AS OpeningQnty,
         COALESCE(SUM(IF(l.TransDate >= vFrom, l.QtyIn, 0)), 0) AS QtyIn,
         COALESCE(SUM(IF(l.TransDate >= vFrom, l.QtyOut, 0)), 0) AS QtyOut,
         COALESCE(SUM(l.QtyIn - l.QtyOut), 0) AS Balance, p.UnitCost, p.RetailPrice,
         CAST(COALESCE(SUM(l.QtyIn - l.QtyOut), 0) * p.UnitCost AS DECIMAL(18,2)) AS StockValue
    FROM vItemBranchPrices p
    JOIN Branches b ON b.Company = p.Company AND b.BranchCode = p.Branch
    LEFT JOIN StockLedger l ON l.Company = p.Company AND l.Branch = p.Branch AND l.ItemCode = p.ItemCode AND l.TransDate < vTo + INTERVAL 1 DAY
   WHERE p.Company = Company AND (p.ItemCode = ItemCode OR p.PartNumber = ItemCode)
   GROUP BY p.Branch, b.BranchName, b.IsMainWarehouse, p.ItemCode, p.PartNumber, p.ItemDescription, p.UOM, p.UnitCost, p.RetailPrice
   ORDER BY b.IsMainWarehouse DESC, p.Branch;
END $$

-- AddStocksTransferReceivingJson (Service.StockTransferApprovalAndSales.cs): the receiving branch approves or rejects pending transfer
-- @ReferenceNo. @ApprovalStatus: Approved/Approve/Accepted/Active/Received/Confirmed/1/true approve,
-- Rejected/Reject/Returned/Declined/0/false reject. @Data (the client's JSON "Data") may give the quantities
-- actually received: [{"ItemCode":"ITM00001","UOM":"PCS","ReceivedQty":5,"Comments":".."}] (ItemCode or
-- PartNumber; UOM and Comments optional); lines it does not list, or any other/empty @Data, are received in full.
-- Approval: received quantities enter the receiving branch (TRANSFER-IN), any shortfall goes back to the sending
-- branch (TRANSFER-RETURN), Status Active, Reason empty. Rejection: everything goes back, Status returned,
-- Reason = @CorrectionDescription (or 'Rejected').
DROP PROCEDURE IF EXISTS spSaveStocksTransferReceivingJson $$
CREATE PROCEDURE spSaveStocksTransferReceivingJson(Company VARCHAR(20), ReferenceNo VARCHAR(30), Data LONGTEXT, DoneBy VARCHAR(100),
  CorrectionDescription VARCHAR(500), ApprovalStatus VARCHAR(50), DateDone DATETIME)
proc: BEGIN
  DECLARE vStatus VARCHAR(20);
  DECLARE vFrom, vTo VARCHAR(20);
  DECLARE vApprove TINYINT;
  DECLARE vAt DATETIME DEFAULT COALESCE(DateDone, NOW());
  DECLARE vBad VARCHAR(100);
  DECLARE vMsg VARCHAR(500);
  DECLARE vJson LONGTEXT DEFAULT IF(JSON_VALID(COALESCE(Data, '')) AND JSON_TYPE(Data) = 'ARRAY', Data, '[]');
  DECLARE EXIT HANDLER FOR SQLEXCEPTION
  BEGIN
    GET DIAGNOSTICS CONDITION 1 vMsg = MESSAGE_TEXT;
    ROLLBACK;
    SELECT '200' AS ResponseCode, CONCAT('Receiving failed: ', vMsg) AS ResponseDesc;
  END;
  SELECT s.Status, s.BranchFrom, s.BranchTo INTO vStatus, vFrom, vTo FROM StockTransfers s
   WHERE s.Company = Company AND s.DocNo = ReferenceNo LIMIT 1;
  IF vStatus IS NULL THEN SELECT '200' AS ResponseCode, CONCAT('Unknown transfer ', COALESCE(ReferenceNo, '')) AS ResponseDesc; LEAVE proc; END IF;
  IF vStatus <> 'Pending' THEN
    SELECT '200' AS ResponseCode, CONCAT('Transfer ', ReferenceNo, ' has already been ', IF(vStatus = 'Active', 'approved', 'returned')) AS ResponseDesc;
    LEAVE proc;
  END IF;
  SET vApprove = CASE WHEN LOWER(TRIM(COALESCE(ApprovalStatus, ''))) IN ('approved', 'approve', 'accepted', 'accept', 'active', 'received',
                                                                         'confirmed', 'confirm', '1', 'true') THEN 1
                      WHEN LOWER(TRIM(COALESCE(ApprovalStatus, ''))) IN ('rejected', 'reject', 'returned', 'return', 'declined', '0', 'false') THEN 0
                 END;
  IF vApprove IS NULL THEN SELECT '200' AS ResponseCode, CONCAT('Unknown approval status ', COALESCE(ApprovalStatus, '')) AS ResponseDesc; LEAVE proc; END IF;
  DROP TEMPORARY TABLE IF EXISTS tmpReceived;
  CREATE TEMPORARY TABLE tmpReceived AS
  SELECT l.ItemCode, l.UOM, l.Quantity, j.ReceivedQty AS GivenQty, j.Comments,
         IF(j.ReceivedQty IS NULL OR TRIM(j.ReceivedQty) = '', l.Quantity, fnItemsToDecimal(j.ReceivedQty)) AS ReceivedQty
    FROM StockTransferLines l
    JOIN Items i ON i.Company = l.Company AND i.ItemCode = l.ItemCode
    LEFT JOIN JSON_TABLE(vJson, '$[*]' COLUMNS (ItemCode VARCHAR(100) PATH '$.ItemCode', UOM VARCHAR(20) PATH '$.UOM',
                ReceivedQty VARCHAR(100) PATH '$.ReceivedQty', Comments VARCHAR(500) PATH '$.Comments')) j
           ON (j.ItemCode = l.ItemCode OR j.ItemCode = i.PartNumber) AND (TRIM(COALESCE(j.UOM, '')) = '' OR j.UOM = l.UOM)
   WHERE l.Company = Company AND l.DocNo = ReferenceNo;
  IF vApprove = 1 THEN
    SET vBad = (SELECT t.ItemCode FROM tmpReceived t WHERE t.ReceivedQty IS NULL OR t.ReceivedQty < 0 OR t.ReceivedQty > t.Quantity LIMIT 1);
    IF vBad IS NOT NULL THEN
      SELECT '200' AS ResponseCode, CONCAT('Invalid received quantity for ', vBad) AS ResponseDesc; LEAVE proc;
    END IF;
    SET vBad = (SELECT t.ItemCode FROM tmpReceived t GROUP BY t.ItemCode, t.UOM HAVING COUNT(*) > 1 LIMIT 1);
    IF vBad IS NOT NULL THEN SELECT '200' AS ResponseCode, CONCAT('Item ', vBad, ' is listed more than once') AS ResponseDesc; LEAVE proc; END IF;
  ELSE
    UPDATE tmpReceived t SET t.ReceivedQty = 0;
  END IF;
  START TRANSACTION;
  UPDATE StockTransferLines l JOIN tmpReceived t ON t.ItemCode = l.ItemCode AND t.UOM = l.UOM
     SET l.ReceivedQty = t.ReceivedQty, l.Comments = t.Comments,
         l.LineStatus = IF(t.ReceivedQty = 0, 'Rejected', IF(t.ReceivedQty < l.Quantity, 'Partially Received', 'Received'))
   WHERE l.Company = Company AND l.DocNo = ReferenceNo;
  INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, Description, UserName)
  SELECT Company, vTo, l.ItemCode, l.UOM, vAt, 'TRANSFER-IN', ReferenceNo, l.ReceivedQty, 0, l.UnitCost, CONCAT('Transfer from ', vFrom), DoneBy
    FROM StockTransferLines l WHERE l.Company = Company AND l.DocNo = ReferenceNo AND l.ReceivedQty > 0;
  INSERT INTO StockLedger (Company, Branch, ItemCode, UOM, TransDate, DocType, DocNo, QtyIn, QtyOut, UnitCost, Description, UserName)
  SELECT Company, vFrom, l.ItemCode, l.UOM, vAt, 'TRANSFER-RETURN', ReferenceNo, l.Quantity - l.ReceivedQty, 0, l.UnitCost,
         CONCAT('Returned by ', vTo), DoneBy
    FROM StockTransferLines l WHERE l.Company = Company AND l.DocNo = ReferenceNo AND l.ReceivedQty < l.Quantity;
  UPDATE StockTransfers s
     SET s.Status = IF(vApprove = 1, 'Active', 'returned'),
         s.Reason = IF(vApprove = 1, NULL, COALESCE(NULLIF(TRIM(CorrectionDescription), ''), 'Rejected')),
         s.Comments = CorrectionDescription, s.ReceivedBy = DoneBy, s.ReceivedDate = vAt
   WHERE s.Company = Company AND s.DocNo = ReferenceNo;
  COMMIT;
  DROP TEMPORARY TABLE IF EXISTS tmpReceived;
  SELECT '1' AS ResponseCode, CONCAT('Transfer ', ReferenceNo, IF(vApprove = 1, ' approved', ' rejected')) AS ResponseDesc;
END $$

-- SendStocksTransferNotification (Service.StockTransferNotification.cs) and SendStocksTransferNotificationAfterApproval (Service.StockTransferApprovalAndSales.cs):
-- the transfer's header with branch names, the initiator's contacts and ShipToDetails = the active users of the
-- receiving branch as {"results":[{"Email","FullName","MobileNo","UserName","BranchTo"}]}, or '200' when it has none.
-- TransferedBy = the initiator's full name; DoneBy = the receiver's full name once received, else the initiator's.
DROP PROCEDURE IF EXISTS spGetStockTransferDetailsByRefNo $$
CREATE PROCEDURE spGetStockTransferDetailsByRefNo(Company VARCHAR(20), ReferenceNo VARCHAR(30))
BEGIN
  SELECT s.DocNo AS ReferenceNo, s.Status, COALESCE(bf.BranchName, s.BranchFrom) AS BranchFrom, s.BranchFrom AS BranchFromCode,
         COALESCE(bt.BranchName, s.BranchTo) AS BranchTo, s.BranchTo AS BranchToCode,
         DATE_FORMAT(s.TransDate, '%d-%b-%Y') AS TransDate,
         COALESCE(ui.Description, s.CreatedBy) AS TransferedBy,
         COALESCE(ur.Description, s.ReceivedBy, ui.Description, s.CreatedBy) AS DoneBy,
         COALESCE(s.Reason, '') AS Reason,
         COALESCE(ui.Email, '') AS InitiatorEmail, COALESCE(ui.Description, s.CreatedBy) AS InitiatorFullName,
         COALESCE(ui.MobileNo, '') AS InitiatorMobileNo,
         COALESCE((SELECT JSON_OBJECT('results', JSON_ARRAYAGG(JSON_OBJECT('Email', COALESCE(u.Email, ''),
                     'FullName', COALESCE(u.Description, u.UserName), 'MobileNo', COALESCE(u.MobileNo, ''), 'UserName', u.UserName,
                     'BranchTo', COALESCE(bt.BranchName, s.BranchTo))))
                     FROM `User` u WHERE u.Company = s.Company AND u.Branch = s.BranchTo AND u.IsActive = 1
                   HAVING COUNT(*) > 0), '200') AS ShipToDetails
    FROM StockTransfers s
    LEFT JOIN Branches bf ON bf.Company = s.Company AND bf.BranchCode = s.BranchFrom
    LEFT JOIN Branches bt ON bt.Company = s.Company AND bt.BranchCode = s.BranchTo
    LEFT JOIN `User` ui ON ui.UserName = s.CreatedBy
    LEFT JOIN `User` ur ON ur.UserName = s.ReceivedBy
   WHERE s.Company = Company AND s.DocNo = ReferenceNo;
END $$

-- GetStockTransfersPerItem (Service.StockTransferNotification.cs): the transfer lines of one item (@ItemCode = the client's PartNumber;
-- an ItemCode works too) sent from or received by @Branch (any branch when empty) between the dates.
DROP PROCEDURE IF EXISTS spGetStockTransfersPerItem $$
CREATE PROCEDURE spGetStockTransfersPerItem(Company VARCHAR(20), Branch VARCHAR(20), ItemCode VARCHAR(50), FromDate DATETIME, ToDate DATETIME)
BEGIN
  SELECT s.DocNo AS ReferenceNo, DATE_FORMAT(s.TransDate, '%Y-%m-%d') AS TransDate, s.BranchFrom AS BranchFromCode,
         bf.BranchName AS BranchFrom, s.BranchTo AS BranchToCode, bt.BranchName AS BranchTo,
         IF(s.BranchFrom = Branch, 'Out', IF(s.BranchTo = Branch, 'In', '')) AS Direction,
         s.Status, COALESCE(s.Reason, '') AS Reason, s.CreatedBy AS TransferedBy, COALESCE(s.ReceivedBy, '') AS ReceivedBy,
         l.ItemCode, i.PartNumber, i.ItemDescription, l.UOM, l.Quantity, l.ReceivedQty, l.UnitCost, l.LineStatus
    FROM StockTransferLines l
    JOIN StockTransfers s ON s.Company = l.Company AND s.DocNo = l.DocNo
    JOIN Items i ON i.Company = l.Company AND i.ItemCode = l.ItemCode
    LEFT JOIN Branches bf ON bf.Company = s.Company AND bf.BranchCode = s.BranchFrom
    LEFT JOIN Branches bt ON bt.Company = s.Company AND bt.BranchCode = s.BranchTo
   WHERE l.Company = Company AND (i.PartNumber = ItemCode OR i.ItemCode = ItemCode)
     AND (TRIM(COALESCE(Branch, '')) = '' OR s.BranchFrom = Branch OR s.BranchTo = Branch)
     AND s.TransDate >= DATE(COALESCE(FromDate, '1900-01-01')) AND s.TransDate < DATE(COALESCE(ToDate, NOW())) + INTERVAL 1 DAY
   ORDER BY s.TransDate DESC, s.DocNo DESC;
END $$

DELIMITER ;
