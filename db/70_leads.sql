-- M-Pesa payments of OTP items, and leads (prospective customers) with their quotations.

-- A payable item tied to one OTP (RandomNumbers.RandomNumber); its ID is what spValidateOTP returns as
-- RandomNumberItems and the client sends back as RandomNumberItemId once it has paid.
CREATE TABLE IF NOT EXISTS RandomNumberItems (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  RandomNumber BIGINT NOT NULL,
  UserName VARCHAR(100),
  Company VARCHAR(20),
  Description VARCHAR(200),
  Amount DECIMAL(18,2) NOT NULL,
  PaybillNo VARCHAR(20),
  AccountNo VARCHAR(50),
  Status VARCHAR(20) NOT NULL DEFAULT 'Unpaid',
  CreatedDate DATETIME,
  PaidDate DATETIME
);

-- Companies whose users pay for each log-in: every OTP issued to one of their users gets a payable item
-- (trigger trRandomNumbersLoginCharge below), paid by M-Pesa to PaybillNo/AccountNo before the OTP validates.
CREATE TABLE IF NOT EXISTS LoginCharges (
  Company VARCHAR(20) NOT NULL PRIMARY KEY,
  Description VARCHAR(200),
  Amount DECIMAL(18,2) NOT NULL,
  PaybillNo VARCHAR(20),
  AccountNo VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS MpesaC2BPayments (
  MpesaTransactionId VARCHAR(50) NOT NULL PRIMARY KEY,
  TransactionType VARCHAR(50),
  TransactionAmount DECIMAL(18,2) NOT NULL,
  BusinessShortcode VARCHAR(20),
  BillReferenceNumber VARCHAR(50),
  CustomerPhoneNumber VARCHAR(30),
  CustomerFirstName VARCHAR(100),
  CustomerLastName VARCHAR(100),
  TransactionStatus VARCHAR(50),
  MpesaTransactionDate DATETIME,
  RandomNumberItemId INT NOT NULL,
  RandomNumber BIGINT NOT NULL,
  CreatedDate DATETIME NOT NULL
);

-- A company that pays per log-in (KES 50 to paybill 400200, account 002) and its one user (password Admin@123).
INSERT IGNORE INTO Company (AdminCode, AdminName, CompanyType, Email, Mobile)
VALUES ('002', 'Paygo Traders', 'Retail', 'info@paygo.test', '0700000002');
INSERT IGNORE INTO POSConfiguration (Company, POSType) VALUES ('002', 'Retail');
INSERT IGNORE INTO LoginCharges (Company, Description, Amount, PaybillNo, AccountNo)
VALUES ('002', 'Log-in charge', 50, '400200', '002');
INSERT IGNORE INTO `User` (UserName, Company, Branch, Description, Email, MobileNo, IDNo, UserGroup, Password, IsActive, ImmediateChange, UpdatedDate, LoginTrials)
VALUES ('paygo', '002', 'MAIN', 'Paygo Cashier', 'paygo@paygo.test', '0733000070', '10000070', 'CASHIER', 'iQpiXXbefV+KNQGjjPHYvQ==', 1, 0, NOW(), 0);

ALTER TABLE Leads ADD COLUMN IF NOT EXISTS Country VARCHAR(100);

-- Quotation prices (KES): installation per user by company type, travel by county, hosting by pay mode
-- (names as in the COMPANYTYPE, BUSINESSTYPE, HOSTINGTYPE, HOSTINGPAYMODE set codes).
CREATE TABLE IF NOT EXISTS LeadsCompanyTypes (
  CompanyType VARCHAR(50) NOT NULL PRIMARY KEY,
  InstallationAmountPerUser DECIMAL(18,2) NOT NULL
);

CREATE TABLE IF NOT EXISTS LeadsBusinessTypes (
  CompanyType VARCHAR(50) NOT NULL,
  BusinessType VARCHAR(100) NOT NULL,
  PRIMARY KEY (CompanyType, BusinessType)
);

CREATE TABLE IF NOT EXISTS LeadsCounties (
  County VARCHAR(50) NOT NULL PRIMARY KEY,
  TransportFee DECIMAL(18,2) NOT NULL,
  AccomodationFeePerNight DECIMAL(18,2) NOT NULL
);

CREATE TABLE IF NOT EXISTS LeadsHostingPrices (
  HostingType VARCHAR(50) NOT NULL,
  HostingPaymode VARCHAR(50) NOT NULL,
  Amount DECIMAL(18,2) NOT NULL,
  PRIMARY KEY (HostingType, HostingPaymode)
);

-- TotalAmount (KES) = NoOfUsers * InstallationAmountPerUser + TransportFee
--                     + AccomodationFeePerNight * NoOfBranches (one night a branch) + HostingAmount
CREATE TABLE IF NOT EXISTS LeadsQuotes (
  QuoteNo VARCHAR(20) NOT NULL PRIMARY KEY,
  LeadsID INT NOT NULL,
  Email VARCHAR(200) NOT NULL,
  CompanyType VARCHAR(50),
  BusinessType VARCHAR(100),
  OtherBusinessType VARCHAR(100),
  County VARCHAR(50),
  OtherCounty VARCHAR(100),
  Town VARCHAR(100),
  NoOfBranches INT,
  NoOfUsers INT,
  InstallationAmountPerUser DECIMAL(18,2),
  TransportFee DECIMAL(18,2),
  AccomodationFeePerNight DECIMAL(18,2),
  HostingType VARCHAR(50),
  HostingPaymode VARCHAR(50),
  HostingAmount DECIMAL(18,2),
  TotalAmount DECIMAL(18,2),
  CurrencyRate INT,
  TotalAmountUSD DECIMAL(18,2),
  DateDone DATETIME
);

INSERT IGNORE INTO LeadsCompanyTypes (CompanyType, InstallationAmountPerUser) VALUES
  ('Retail', 2000), ('Wholesale', 2500), ('Clothing', 2000), ('Motorcycles', 3000), ('Hardware', 2000), ('Pharmacy', 2500);
INSERT IGNORE INTO LeadsBusinessTypes (CompanyType, BusinessType) VALUES
  ('Retail', 'Shop'), ('Retail', 'Supermarket'), ('Retail', 'Other'), ('Wholesale', 'Distributor'), ('Wholesale', 'Other'),
  ('Clothing', 'Boutique'), ('Clothing', 'Other'), ('Motorcycles', 'Motorcycle Dealer'), ('Motorcycles', 'Other'),
  ('Hardware', 'Shop'), ('Hardware', 'Other'), ('Pharmacy', 'Shop'), ('Pharmacy', 'Other');
INSERT IGNORE INTO LeadsCounties (County, TransportFee, AccomodationFeePerNight) VALUES
  ('Nairobi', 0, 0), ('Kiambu', 1500, 0), ('Nakuru', 3000, 4000), ('Mombasa', 6000, 5000),
  ('Kisumu', 5000, 4500), ('Other', 7000, 5000);
INSERT IGNORE INTO LeadsHostingPrices (HostingType, HostingPaymode, Amount) VALUES
  ('Cloud', 'Monthly', 2500), ('Cloud', 'Annually', 25000), ('OnPremise', 'Monthly', 1500), ('OnPremise', 'Annually', 15000);

DELIMITER $$

-- Authentification/ResendOTP (EF) issue an OTP: for a company in LoginCharges it becomes payable. A resent OTP
-- takes over the unpaid item of the one it replaces (ResendOTP has just marked that one 'Resend'), paid part and all.
DROP TRIGGER IF EXISTS trRandomNumbersLoginCharge $$
CREATE TRIGGER trRandomNumbersLoginCharge AFTER INSERT ON RandomNumbers FOR EACH ROW
BEGIN
  DECLARE vItem INT;
  SET vItem = (SELECT MAX(i.ID) FROM RandomNumberItems i
               JOIN RandomNumbers r ON r.RandomNumber = i.RandomNumber AND r.UserName = i.UserName
               WHERE i.UserName = NEW.UserName AND i.Status <> 'Paid' AND r.VStatus = 'Resend');
  IF vItem IS NOT NULL THEN
    UPDATE RandomNumberItems i SET i.RandomNumber = NEW.RandomNumber WHERE i.ID = vItem;
  ELSE
    INSERT INTO RandomNumberItems (RandomNumber, UserName, Company, Description, Amount, PaybillNo, AccountNo, Status, CreatedDate)
    SELECT NEW.RandomNumber, NEW.UserName, NEW.Company, c.Description, c.Amount, c.PaybillNo, c.AccountNo, 'Unpaid', NEW.CreatedDate
    FROM LoginCharges c WHERE c.Company = NEW.Company AND c.Amount > 0;
  END IF;
END $$

-- AddMPesaPaymentUsingOTP (Service.PaymentsPricesAndPettyCashBuffer.cs): records the payment of an OTP item; when the item is paid in
-- full it answers with the phone number and SMS text that give the user the code
DROP PROCEDURE IF EXISTS spSaveMpesaC2BPayments $$
CREATE PROCEDURE spSaveMpesaC2BPayments(IN TransactionType VARCHAR(50), IN MpesaTransactionId VARCHAR(50),
  IN TransactionAmount DECIMAL(18,2), IN BusinessShortcode VARCHAR(20), IN BillReferenceNumber VARCHAR(50),
  IN CustomerPhoneNumber VARCHAR(30), IN CustomerFirstName VARCHAR(100), IN CustomerLastName VARCHAR(100),
  IN TransactionStatus VARCHAR(50), IN MpesaTransactionDate DATETIME, IN RandomNumberItemId INT, IN RandomNumber BIGINT)
BEGIN
  DECLARE vAmount DECIMAL(18,2);
  DECLARE vStatus VARCHAR(20);
  DECLARE vUser VARCHAR(100);
  DECLARE vPaid DECIMAL(18,2);
  DECLARE vMobile VARCHAR(30);
  SET vAmount = (SELECT i.Amount FROM RandomNumberItems i WHERE i.ID = RandomNumberItemId AND i.RandomNumber = RandomNumber);
  SET vStatus = (SELECT i.Status FROM RandomNumberItems i WHERE i.ID = RandomNumberItemId);
  SET vUser = (SELECT i.UserName FROM RandomNumberItems i WHERE i.ID = RandomNumberItemId);
  IF vAmount IS NULL THEN
    SELECT '200' AS ResponseCode, 'Payment item not found' AS ResponseDesc, '' AS OTPMobileNo, '' AS SMSTextOTP;
  ELSEIF COALESCE(MpesaTransactionId, '') = '' THEN
    SELECT '200' AS ResponseCode, 'M-Pesa transaction id is required' AS ResponseDesc, '' AS OTPMobileNo, '' AS SMSTextOTP;
  ELSEIF EXISTS (SELECT 1 FROM MpesaC2BPayments p WHERE p.MpesaTransactionId = MpesaTransactionId) THEN
    SELECT '200' AS ResponseCode, 'This M-Pesa transaction is already recorded' AS ResponseDesc, '' AS OTPMobileNo, '' AS SMSTextOTP;
  ELSEIF vStatus = 'Paid' THEN
    SELECT '200' AS ResponseCode, 'This item is already paid' AS ResponseDesc, '' AS OTPMobileNo, '' AS SMSTextOTP;
  ELSE
    INSERT INTO MpesaC2BPayments (MpesaTransactionId, TransactionType, TransactionAmount, BusinessShortcode, BillReferenceNumber,
      CustomerPhoneNumber, CustomerFirstName, CustomerLastName, TransactionStatus, MpesaTransactionDate, RandomNumberItemId,
      RandomNumber, CreatedDate)
    VALUES (MpesaTransactionId, TransactionType, COALESCE(TransactionAmount, 0), BusinessShortcode, BillReferenceNumber,
      CustomerPhoneNumber, CustomerFirstName, CustomerLastName, TransactionStatus, MpesaTransactionDate, RandomNumberItemId,
      RandomNumber, NOW());
    SELECT SUM(p.TransactionAmount) INTO vPaid FROM MpesaC2BPayments p WHERE p.RandomNumberItemId = RandomNumberItemId;
    IF vPaid < vAmount THEN
      SELECT '200' AS ResponseCode, CONCAT('Payment received; KES ', FORMAT(vAmount - vPaid, 2), ' is still due') AS ResponseDesc,
             '' AS OTPMobileNo, '' AS SMSTextOTP;
    ELSE
      UPDATE RandomNumberItems i SET i.Status = 'Paid', i.PaidDate = NOW() WHERE i.ID = RandomNumberItemId;
      SET vMobile = (SELECT u.MobileNo FROM `User` u WHERE u.UserName = vUser);
      SELECT '1' AS ResponseCode, 'Payment received successfully' AS ResponseDesc,
             COALESCE(NULLIF(vMobile, ''), CustomerPhoneNumber, '') AS OTPMobileNo,
             CONCAT('Payment of KES ', FORMAT(vPaid, 2), ' received, M-Pesa ref ', MpesaTransactionId,
                    '. Your verification code is ', RandomNumber, '.') AS SMSTextOTP;
    END IF;
  END IF;
END $$

-- AddLeadsStepOne (Service.Leads.cs): creates the lead; Response = '1?message?{sms json}?{smtp json}' (settings
-- of company 001; any '?' inside the JSON is written \u003f) or '0?reason'
--   sms json:  {"smsurl","username","apikey","senderid"}
--   smtp json: {"servername","sender","port","username","password","url","CompanyName"}
DROP PROCEDURE IF EXISTS spSaveLeadsStepOne $$
CREATE PROCEDURE spSaveLeadsStepOne(IN Username VARCHAR(200), IN Country VARCHAR(100), IN Email VARCHAR(200),
  IN DateDone DATETIME, OUT Response VARCHAR(4000))
BEGIN
  DECLARE vSms VARCHAR(1500);
  DECLARE vSmtp VARCHAR(1500);
  IF COALESCE(TRIM(Email), '') = '' THEN
    SET Response = '0?Email is required';
  ELSEIF COALESCE(TRIM(Username), '') = '' THEN
    SET Response = '0?Name is required';
  ELSEIF EXISTS (SELECT 1 FROM Leads l WHERE l.Email = TRIM(Email)) THEN
    SET Response = '0?This e-mail address is already registered';
  ELSE
    INSERT INTO Leads (Email, Status, Username, Country, IsActive, ImmediateChange, DateModified, LoginTrials, CreatedDate)
    VALUES (TRIM(Email), 'Active', TRIM(Username), Country, 1, 0, DateDone, 0, DateDone);
    SET vSms = (SELECT JSON_OBJECT('smsurl', COALESCE(s.SMSURL, ''), 'username', COALESCE(s.UserName, ''),
                                   'apikey', COALESCE(s.APIKey, ''), 'senderid', COALESCE(s.SenderID, ''))
                  FROM Company c LEFT JOIN SMSSetting s ON s.Company = c.AdminCode AND s.Status = 'Active'
                 WHERE c.AdminCode = '001');
    SET vSmtp = (SELECT JSON_OBJECT('servername', COALESCE(m.ServerName, ''), 'sender', COALESCE(m.Sender, ''),
                                    'port', COALESCE(m.Port, ''), 'username', COALESCE(m.UserName, ''),
                                    'password', COALESCE(m.Password, ''), 'url', COALESCE(m.Url, ''),
                                    'CompanyName', c.AdminName)
                   FROM Company c LEFT JOIN SMTPServer m ON m.Company = c.AdminCode AND m.Status = 'Active'
                  WHERE c.AdminCode = '001');
    SET Response = CONCAT('1?Registration successful. Your login details have been sent to your e-mail?',
                          REPLACE(COALESCE(vSms, '{}'), '?', '\\u003f'), '?', REPLACE(COALESCE(vSmtp, '{}'), '?', '\\u003f'));
  END IF;
END $$

-- CalculateLeadsQuote (Service.Leads.cs): responseDesc is the quote as JSON:
--   {"CompanyType","BusinessType","County","Town","NoOfUsers","InstallationAmountPerUser","InstallationAmount",
--    "TransportFee","AccomodationFeePerNight","Total" (installation + transport + one night),
--    "HostingOptions":[{"HostingType","HostingPaymode","Amount"}]}   (amounts in KES)
DROP PROCEDURE IF EXISTS spCalculateLeadsQuote $$
CREATE PROCEDURE spCalculateLeadsQuote(IN CompanyType VARCHAR(50), IN Email VARCHAR(200), IN BusinessType VARCHAR(100),
  IN OtherBusinessType VARCHAR(100), IN County VARCHAR(50), IN OtherCounty VARCHAR(100), IN Town VARCHAR(100),
  IN NoOfUsers INT, IN HostingType VARCHAR(50), IN HostingPaymode VARCHAR(50), IN DateDone VARCHAR(30))
BEGIN
  DECLARE vPerUser, vTransport, vNight DECIMAL(18,2);
  DECLARE vHosting LONGTEXT;
  SET vPerUser = (SELECT t.InstallationAmountPerUser FROM LeadsCompanyTypes t WHERE t.CompanyType = CompanyType);
  SET vTransport = (SELECT c.TransportFee FROM LeadsCounties c WHERE c.County = County);
  SET vNight = (SELECT c.AccomodationFeePerNight FROM LeadsCounties c WHERE c.County = County);
  IF vPerUser IS NULL THEN
    SELECT '200' AS responseCode, 'Unknown company type' AS responseDesc;
  ELSEIF vTransport IS NULL THEN
    SELECT '200' AS responseCode, 'Unknown county' AS responseDesc;
  ELSEIF COALESCE(NoOfUsers, 0) < 1 THEN
    SELECT '200' AS responseCode, 'Number of users must be at least 1' AS responseDesc;
  ELSE
    SELECT JSON_ARRAYAGG(JSON_OBJECT('HostingType', h.HostingType, 'HostingPaymode', h.HostingPaymode, 'Amount', h.Amount)
                         ORDER BY h.HostingType, h.Amount)
      INTO vHosting FROM LeadsHostingPrices h;
    SELECT '1' AS responseCode,
           JSON_OBJECT('CompanyType', CompanyType, 'BusinessType', BusinessType, 'County', County, 'Town', Town,
                       'NoOfUsers', NoOfUsers + 0, 'InstallationAmountPerUser', vPerUser + 0,
                       'InstallationAmount', vPerUser * NoOfUsers, 'TransportFee', vTransport + 0,
                       'AccomodationFeePerNight', vNight + 0, 'Total', vPerUser * NoOfUsers + vTransport + vNight,
                       'HostingOptions', JSON_QUERY(COALESCE(vHosting, '[]'), '$')) AS responseDesc;
  END IF;
END $$

-- AddLeadsQuote (Service.Leads.cs): saves the lead's quotation (amounts as sent, hosting priced here)
DROP PROCEDURE IF EXISTS spSaveLeadsQuote $$
CREATE PROCEDURE spSaveLeadsQuote(IN CompanyType VARCHAR(50), IN Email VARCHAR(200), IN BusinessType VARCHAR(100),
  IN OtherBusinessType VARCHAR(100), IN County VARCHAR(50), IN OtherCounty VARCHAR(100), IN Town VARCHAR(100),
  IN NoOfBranches INT, IN NoOfUsers INT, IN InstallationAmountPerUser DECIMAL(18,2), IN TransportFee DECIMAL(18,2),
  IN AccomodationFeePerNight DECIMAL(18,2), IN HostingType VARCHAR(50), IN HostingPaymode VARCHAR(50),
  IN CurrencyRate INT, IN DateDone VARCHAR(30))
BEGIN
  DECLARE vLeadsID INT;
  DECLARE vHosting, vTotal DECIMAL(18,2);
  DECLARE vQuoteNo VARCHAR(20);
  SET vLeadsID = (SELECT l.LeadsID FROM Leads l WHERE l.Email = Email AND l.Status <> 'denied');
  SET vHosting = (SELECT h.Amount FROM LeadsHostingPrices h WHERE h.HostingType = HostingType AND h.HostingPaymode = HostingPaymode);
  IF vLeadsID IS NULL THEN
    SELECT '200' AS responseCode, 'Lead not found' AS responseDesc;
  ELSEIF NOT EXISTS (SELECT 1 FROM LeadsCompanyTypes t WHERE t.CompanyType = CompanyType) THEN
    SELECT '200' AS responseCode, 'Unknown company type' AS responseDesc;
  ELSEIF NOT EXISTS (SELECT 1 FROM LeadsCounties c WHERE c.County = County) THEN
    SELECT '200' AS responseCode, 'Unknown county' AS responseDesc;
  ELSEIF vHosting IS NULL THEN
    SELECT '200' AS responseCode, 'Unknown hosting type or pay mode' AS responseDesc;
  ELSEIF COALESCE(NoOfUsers, 0) < 1 THEN
    SELECT '200' AS responseCode, 'Number of users must be at least 1' AS responseDesc;
  ELSE
    SET vTotal = NoOfUsers * COALESCE(InstallationAmountPerUser, 0) + COALESCE(TransportFee, 0)
               + COALESCE(AccomodationFeePerNight, 0) * GREATEST(COALESCE(NoOfBranches, 1), 1) + vHosting;
    SELECT CONCAT('QT', LPAD(COALESCE(MAX(CAST(SUBSTRING(q.QuoteNo, 3) AS UNSIGNED)), 0) + 1, 6, '0')) INTO vQuoteNo
      FROM LeadsQuotes q;
    INSERT INTO LeadsQuotes (QuoteNo, LeadsID, Email, CompanyType, BusinessType, OtherBusinessType, County, OtherCounty, Town,
      NoOfBranches, NoOfUsers, InstallationAmountPerUser, TransportFee, AccomodationFeePerNight, HostingType, HostingPaymode,
      HostingAmount, TotalAmount, CurrencyRate, TotalAmountUSD, DateDone)
    VALUES (vQuoteNo, vLeadsID, Email, CompanyType, BusinessType, OtherBusinessType, County, OtherCounty, Town,
      NoOfBranches, NoOfUsers, InstallationAmountPerUser, TransportFee, AccomodationFeePerNight, HostingType, HostingPaymode,
      vHosting, vTotal, CurrencyRate, ROUND(vTotal / NULLIF(CurrencyRate, 0), 2), CAST(DateDone AS DATETIME));
    UPDATE Leads l SET l.CompanyType = CompanyType WHERE l.LeadsID = vLeadsID;
    SELECT '1' AS responseCode, CONCAT('Quotation ', vQuoteNo, ' saved: KES ', FORMAT(vTotal, 2)) AS responseDesc;
  END IF;
END $$

-- GetDropdownValuesLeadsQuotation (Service.LeadsLoginAndPayments.cs): companytypes = [{"CompanyType","BusinessTypes":[...]}],
-- counties = [{"County"}]
DROP PROCEDURE IF EXISTS spGetDropdownValuesLeadsQuotation $$
CREATE PROCEDURE spGetDropdownValuesLeadsQuotation()
BEGIN
  SELECT '1' AS ResponseCode, 'Success' AS ResponseDesc,
         (SELECT JSON_ARRAYAGG(JSON_OBJECT('CompanyType', t.CompanyType, 'BusinessTypes',
                   (SELECT JSON_ARRAYAGG(b.BusinessType ORDER BY b.BusinessType) FROM LeadsBusinessTypes b
                     WHERE b.CompanyType = t.CompanyType)) ORDER BY t.CompanyType)
            FROM LeadsCompanyTypes t) AS companytypes,
         (SELECT JSON_ARRAYAGG(JSON_OBJECT('County', c.County) ORDER BY c.County) FROM LeadsCounties c) AS counties;
END $$

DELIMITER ;
