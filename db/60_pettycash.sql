-- Petty cash: expense accounts, the per-user entry buffer, expense documents, allocations (money in) and
-- consolidations. Balance of a branch = allocations - expenses + consolidation differences.
-- Uses Branches (20_items.sql) for the branch check and its currency.

CREATE TABLE IF NOT EXISTS ExpenseAccounts (
  Company VARCHAR(20) NOT NULL,
  AccountCode VARCHAR(20) NOT NULL,
  AccountName VARCHAR(200) NOT NULL,
  PRIMARY KEY (Company, AccountCode)
);

CREATE TABLE IF NOT EXISTS PettyCashBuffer (
  Company VARCHAR(20) NOT NULL,
  UserName VARCHAR(100) NOT NULL,
  AccountCode VARCHAR(20) NOT NULL,
  Amount DECIMAL(18,2) NOT NULL,
  DateAdded DATETIME NOT NULL,
  PRIMARY KEY (Company, UserName, AccountCode)
);

CREATE TABLE IF NOT EXISTS PettyCash (
  Company VARCHAR(20) NOT NULL,
  RefNo VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  TransDate DATETIME NOT NULL,
  Descriptions VARCHAR(500),
  Amount DECIMAL(18,2) NOT NULL,
  UserID VARCHAR(100),
  WorkStation VARCHAR(100),
  CreatedDate DATETIME NOT NULL,
  PRIMARY KEY (Company, RefNo)
);

CREATE TABLE IF NOT EXISTS PettyCashDetails (
  Company VARCHAR(20) NOT NULL,
  RefNo VARCHAR(20) NOT NULL,
  AccountCode VARCHAR(20) NOT NULL,
  Amount DECIMAL(18,2) NOT NULL,
  PRIMARY KEY (Company, RefNo, AccountCode)
);

CREATE TABLE IF NOT EXISTS PettyCashAllocation (
  Company VARCHAR(20) NOT NULL,
  RefNo VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  TransDate DATETIME NOT NULL,
  Amount DECIMAL(18,2) NOT NULL,
  UserID VARCHAR(100),
  WorkStation VARCHAR(100),
  CreatedDate DATETIME NOT NULL,
  PRIMARY KEY (Company, RefNo)
);

-- Balance is the balance the procedure computed on TransDate, CurrentBal the one declared; Difference is
-- what the consolidation adds to (or takes from) the branch's petty cash.
CREATE TABLE IF NOT EXISTS PettyCashConsolidation (
  Company VARCHAR(20) NOT NULL,
  DocNo VARCHAR(20) NOT NULL,
  Branch VARCHAR(20) NOT NULL,
  TransDate DATETIME NOT NULL,
  Balance DECIMAL(18,2) NOT NULL,
  CurrentBal DECIMAL(18,2) NOT NULL,
  Difference DECIMAL(18,2) NOT NULL,
  Remarks VARCHAR(500),
  UserID VARCHAR(100),
  WorkStation VARCHAR(100),
  CreatedDate DATETIME NOT NULL,
  PRIMARY KEY (Company, DocNo)
);

INSERT IGNORE INTO ExpenseAccounts (Company, AccountCode, AccountName) VALUES
  ('001', '6001', 'Office Supplies'),
  ('001', '6002', 'Transport'),
  ('001', '6003', 'Meals and Refreshments'),
  ('001', '6004', 'Cleaning'),
  ('001', '6005', 'Postage and Courier');

DELIMITER $$

-- helper: petty cash balance of a branch up to and including a day
DROP FUNCTION IF EXISTS fnPettyCashBalance $$
CREATE FUNCTION fnPettyCashBalance(pCompany VARCHAR(20), pBranch VARCHAR(20), pToDate DATE) RETURNS DECIMAL(18,2)
READS SQL DATA
BEGIN
  RETURN COALESCE((SELECT SUM(a.Amount) FROM PettyCashAllocation a
                   WHERE a.Company = pCompany AND a.Branch = pBranch AND DATE(a.TransDate) <= pToDate), 0)
       - COALESCE((SELECT SUM(p.Amount) FROM PettyCash p
                   WHERE p.Company = pCompany AND p.Branch = pBranch AND DATE(p.TransDate) <= pToDate), 0)
       + COALESCE((SELECT SUM(c.Difference) FROM PettyCashConsolidation c
                   WHERE c.Company = pCompany AND c.Branch = pBranch AND DATE(c.TransDate) <= pToDate), 0);
END $$

-- GetPettyCashBalance (Service.PettyCashConsolidationAndPrintouts.cs)
DROP PROCEDURE IF EXISTS spGetPettyCashBalance $$
CREATE PROCEDURE spGetPettyCashBalance(IN Company VARCHAR(20), IN Branch VARCHAR(20), IN ToDate DATETIME)
BEGIN
  SELECT fnPettyCashBalance(Company, Branch, DATE(ToDate)) AS Balance;
END $$

-- AddPettyCashConsolidation (Service.PettyCashConsolidationAndPrintouts.cs)
DROP PROCEDURE IF EXISTS spSavePettyCashConsolidation $$
CREATE PROCEDURE spSavePettyCashConsolidation(IN Company VARCHAR(20), IN Branch VARCHAR(20), IN CurrentBal VARCHAR(50),
  IN TransDate DATETIME, IN Remarks VARCHAR(500), IN UserID VARCHAR(100), IN WorkStation VARCHAR(100))
BEGIN
  DECLARE vBal VARCHAR(50) DEFAULT TRIM(REPLACE(COALESCE(CurrentBal, ''), ',', ''));
  DECLARE vComputed DECIMAL(18,2);
  DECLARE vDocNo VARCHAR(20);
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT 'Unknown branch' AS Result;
  ELSEIF vBal NOT REGEXP '^-?[0-9]+(\\.[0-9]+)?$' THEN
    SELECT 'Invalid current balance' AS Result;
  ELSE
    SET vComputed = fnPettyCashBalance(Company, Branch, DATE(TransDate));
    SELECT CONCAT('PCC', LPAD(COALESCE(MAX(CAST(SUBSTRING(c.DocNo, 4) AS UNSIGNED)), 0) + 1, 6, '0')) INTO vDocNo
      FROM PettyCashConsolidation c WHERE c.Company = Company;
    INSERT INTO PettyCashConsolidation (Company, DocNo, Branch, TransDate, Balance, CurrentBal, Difference, Remarks, UserID, WorkStation, CreatedDate)
    VALUES (Company, vDocNo, Branch, TransDate, vComputed, CAST(vBal AS DECIMAL(18,2)), CAST(vBal AS DECIMAL(18,2)) - vComputed,
            Remarks, UserID, WorkStation, NOW());
    SELECT '1' AS Result;
  END IF;
END $$

-- DeletePettyCashConsolidation (Service.PettyCashConsolidationAndPrintouts.cs)
DROP PROCEDURE IF EXISTS spDeletePettyCashConsolidation $$
CREATE PROCEDURE spDeletePettyCashConsolidation(IN Company VARCHAR(20), IN DocNo VARCHAR(20), IN UserID VARCHAR(100), IN WorkStation VARCHAR(100))
BEGIN
  DELETE c FROM PettyCashConsolidation c WHERE c.Company = Company AND c.DocNo = DocNo;
  IF ROW_COUNT() = 0 THEN
    SELECT 'Consolidation not found' AS Result;
  ELSE
    SELECT '1' AS Result;
  END IF;
END $$

-- GetPettyCashConsolidation (Service.PettyCashConsolidationAndPrintouts.cs)
DROP PROCEDURE IF EXISTS spGetPettyCashConsolidation $$
CREATE PROCEDURE spGetPettyCashConsolidation(IN Company VARCHAR(20), IN UserID VARCHAR(100))
BEGIN
  SELECT c.DocNo, c.Branch, DATE_FORMAT(c.TransDate, '%Y-%m-%d') AS TransDate, c.Balance, c.CurrentBal, c.Difference,
         c.Remarks, c.UserID AS DoneBy
    FROM PettyCashConsolidation c WHERE c.Company = Company ORDER BY c.TransDate DESC, c.DocNo DESC;
END $$

-- GetExpenseAccounts (Service.PaymentsPricesAndPettyCashBuffer.cs)
DROP PROCEDURE IF EXISTS spGetExpenseAccounts $$
CREATE PROCEDURE spGetExpenseAccounts(IN Company VARCHAR(20), IN IsOnline TINYINT(1))
BEGIN
  SELECT e.AccountCode, e.AccountName FROM ExpenseAccounts e WHERE e.Company = Company ORDER BY e.AccountCode;
END $$

-- AddPettyCashBuffer (Service.PaymentsPricesAndPettyCashBuffer.cs): adds or replaces the caller's line for that account
DROP PROCEDURE IF EXISTS spSavePettyCashEnteryBuffer $$
CREATE PROCEDURE spSavePettyCashEnteryBuffer(IN Company VARCHAR(20), IN ExpenseAccountcode VARCHAR(20), IN Amount DECIMAL(18,2), IN UserName VARCHAR(100))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ExpenseAccounts e WHERE e.Company = Company AND e.AccountCode = ExpenseAccountcode) THEN
    SELECT 'Unknown expense account' AS Result;
  ELSEIF COALESCE(Amount, 0) <= 0 THEN
    SELECT 'Amount must be greater than zero' AS Result;
  ELSE
    INSERT INTO PettyCashBuffer (Company, UserName, AccountCode, Amount, DateAdded)
    VALUES (Company, UserName, ExpenseAccountcode, Amount, NOW())
    ON DUPLICATE KEY UPDATE Amount = VALUES(Amount), DateAdded = VALUES(DateAdded);
    SELECT '1' AS Result;
  END IF;
END $$

-- DeletePettyCashBuffer (Service.PaymentsPricesAndPettyCashBuffer.cs)
DROP PROCEDURE IF EXISTS spDeletePettyCashEnteryBuffer $$
CREATE PROCEDURE spDeletePettyCashEnteryBuffer(IN Company VARCHAR(20), IN Account VARCHAR(20), IN UserName VARCHAR(100))
BEGIN
  DELETE b FROM PettyCashBuffer b WHERE b.Company = Company AND b.UserName = UserName AND b.AccountCode = Account;
  IF ROW_COUNT() = 0 THEN
    SELECT 'Account not found in the buffer' AS Result;
  ELSE
    SELECT '1' AS Result;
  END IF;
END $$

-- GetPettyCashBuffer (Service.PaymentsPricesAndPettyCashBuffer.cs)
DROP PROCEDURE IF EXISTS spGetPettyCashEnteryBuffer $$
CREATE PROCEDURE spGetPettyCashEnteryBuffer(IN Company VARCHAR(20), IN UserName VARCHAR(100))
BEGIN
  SELECT b.AccountCode AS Account, e.AccountName, b.Amount
    FROM PettyCashBuffer b LEFT JOIN ExpenseAccounts e ON e.Company = b.Company AND e.AccountCode = b.AccountCode
   WHERE b.Company = Company AND b.UserName = UserName ORDER BY b.DateAdded, b.AccountCode;
END $$

-- AddPettyCash (Service.PettyCash.cs): posts the caller's buffer as one expense document and empties the buffer
DROP PROCEDURE IF EXISTS spSavePettyCashEntery $$
CREATE PROCEDURE spSavePettyCashEntery(IN Company VARCHAR(20), IN Branch VARCHAR(20), IN TransDate VARCHAR(30),
  IN Descriptions VARCHAR(500), IN UserID VARCHAR(100), IN WorkStation VARCHAR(100))
BEGIN
  DECLARE vDate DATETIME DEFAULT fnItemsParseDate(TransDate);
  DECLARE vRefNo VARCHAR(20);
  DECLARE vTotal DECIMAL(18,2);
  SELECT SUM(b.Amount) INTO vTotal FROM PettyCashBuffer b WHERE b.Company = Company AND b.UserName = UserID;
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT 'Unknown branch' AS Result;
  ELSEIF vDate IS NULL THEN
    SELECT 'Invalid transaction date' AS Result;
  ELSEIF vTotal IS NULL THEN
    SELECT 'No petty cash entries in the buffer' AS Result;
  ELSE
    SELECT CONCAT('PC', LPAD(COALESCE(MAX(CAST(SUBSTRING(p.RefNo, 3) AS UNSIGNED)), 0) + 1, 6, '0')) INTO vRefNo
      FROM PettyCash p WHERE p.Company = Company;
    INSERT INTO PettyCash (Company, RefNo, Branch, TransDate, Descriptions, Amount, UserID, WorkStation, CreatedDate)
    VALUES (Company, vRefNo, Branch, vDate, Descriptions, vTotal, UserID, WorkStation, NOW());
    INSERT INTO PettyCashDetails (Company, RefNo, AccountCode, Amount)
    SELECT b.Company, vRefNo, b.AccountCode, b.Amount FROM PettyCashBuffer b WHERE b.Company = Company AND b.UserName = UserID;
    DELETE b FROM PettyCashBuffer b WHERE b.Company = Company AND b.UserName = UserID;
    SELECT '1' AS Result, vRefNo AS RefNo;
  END IF;
END $$

-- DeletePettyCash (Service.PettyCash.cs)
DROP PROCEDURE IF EXISTS spDeletePettyCash $$
CREATE PROCEDURE spDeletePettyCash(IN Company VARCHAR(20), IN RefNo VARCHAR(20), IN UserID VARCHAR(100), IN WorkStation VARCHAR(100))
BEGIN
  DELETE p FROM PettyCash p WHERE p.Company = Company AND p.RefNo = RefNo;
  IF ROW_COUNT() = 0 THEN
    SELECT 'Petty cash reference not found' AS Result;
  ELSE
    DELETE d FROM PettyCashDetails d WHERE d.Company = Company AND d.RefNo = RefNo;
    SELECT '1' AS Result;
  END IF;
END $$

-- GetPettyCash (Service.PettyCash.cs): one row per expense line of the documents dated FromDate..ToDate
DROP PROCEDURE IF EXISTS spGetPettyCash $$
CREATE PROCEDURE spGetPettyCash(IN Company VARCHAR(20), IN FromDate DATETIME, IN ToDate DATETIME, IN UserID VARCHAR(100))
BEGIN
  SELECT p.RefNo, p.Branch, DATE_FORMAT(p.TransDate, '%Y-%m-%d') AS TransDate, p.Descriptions,
         d.AccountCode AS Account, e.AccountName, d.Amount, p.Amount AS TotalAmount, p.UserID AS DoneBy
    FROM PettyCash p
    JOIN PettyCashDetails d ON d.Company = p.Company AND d.RefNo = p.RefNo
    LEFT JOIN ExpenseAccounts e ON e.Company = d.Company AND e.AccountCode = d.AccountCode
   WHERE p.Company = Company AND DATE(p.TransDate) BETWEEN DATE(FromDate) AND DATE(ToDate)
   ORDER BY p.TransDate, p.RefNo, d.AccountCode;
END $$

-- AddPettyCashAllocation (Service.PettyCash.cs): returns Result and the new RefNo
DROP PROCEDURE IF EXISTS spSavePettyCashAllocation $$
CREATE PROCEDURE spSavePettyCashAllocation(IN Company VARCHAR(20), IN Branch VARCHAR(20), IN TransDate VARCHAR(30),
  IN Amount DECIMAL(18,2), IN UserID VARCHAR(100), IN WorkStation VARCHAR(100))
BEGIN
  DECLARE vDate DATETIME DEFAULT fnItemsParseDate(TransDate);
  DECLARE vRefNo VARCHAR(20);
  IF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT 'Unknown branch' AS Result, '' AS RefNo;
  ELSEIF vDate IS NULL THEN
    SELECT 'Invalid transaction date' AS Result, '' AS RefNo;
  ELSEIF COALESCE(Amount, 0) <= 0 THEN
    SELECT 'Amount must be greater than zero' AS Result, '' AS RefNo;
  ELSE
    SELECT CONCAT('PCA', LPAD(COALESCE(MAX(CAST(SUBSTRING(a.RefNo, 4) AS UNSIGNED)), 0) + 1, 6, '0')) INTO vRefNo
      FROM PettyCashAllocation a WHERE a.Company = Company;
    INSERT INTO PettyCashAllocation (Company, RefNo, Branch, TransDate, Amount, UserID, WorkStation, CreatedDate)
    VALUES (Company, vRefNo, Branch, vDate, Amount, UserID, WorkStation, NOW());
    SELECT '1' AS Result, vRefNo AS RefNo;
  END IF;
END $$

-- SendPettyCashAllocationNotification (Service.PettyCash.cs): the allocation with its requester; FromDate..ToDate is
-- the period since the branch's previous allocation, for the petty cash report attached to the mail
DROP PROCEDURE IF EXISTS spGetPettyCashAllocationDetailsByRefNo $$
CREATE PROCEDURE spGetPettyCashAllocationDetailsByRefNo(IN Company VARCHAR(20), IN ReferenceNo VARCHAR(20))
BEGIN
  SELECT a.Branch, COALESCE(b.Currency, 'KES') AS Currency, a.Amount, DATE_FORMAT(a.TransDate, '%Y-%m-%d') AS TransDate,
         COALESCE(u.Description, a.UserID, '') AS DoneBy,
         DATE_FORMAT(COALESCE((SELECT MAX(x.TransDate) FROM PettyCashAllocation x
                                WHERE x.Company = a.Company AND x.Branch = a.Branch AND x.RefNo <> a.RefNo
                                  AND x.TransDate <= a.TransDate), a.TransDate), '%Y-%m-%d') AS FromDate,
         DATE_FORMAT(a.TransDate, '%Y-%m-%d') AS ToDate,
         COALESCE(u.Email, '') AS Email, COALESCE(u.MobileNo, '') AS MobileNo
    FROM PettyCashAllocation a LEFT JOIN `User` u ON u.UserName = a.UserID
    LEFT JOIN Branches b ON b.Company = a.Company AND b.BranchCode = a.Branch
   WHERE a.Company = Company AND a.RefNo = ReferenceNo;
END $$

-- GetPettyCashAllocation (Service.PettyCash.cs)
DROP PROCEDURE IF EXISTS spSelectAllPettyCashAllocation $$
CREATE PROCEDURE spSelectAllPettyCashAllocation(IN Company VARCHAR(20), IN UserID VARCHAR(100))
BEGIN
  SELECT a.RefNo, a.Branch, DATE_FORMAT(a.TransDate, '%Y-%m-%d') AS TransDate, a.Amount,
         a.UserID AS DoneBy, COALESCE(u.Description, '') AS DoneByName
    FROM PettyCashAllocation a LEFT JOIN `User` u ON u.UserName = a.UserID
   WHERE a.Company = Company ORDER BY a.TransDate DESC, a.RefNo DESC;
END $$

DELIMITER ;
