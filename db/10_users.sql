-- Infrastructure, errors, security groups and menus; log-in, users, OTP and the SMS outbox
-- (db-contract.md Part 1 §1.1 and §1.2). The `User`, RandomNumbers, RandomNumbersOnForgotPassword, Company,
-- SMSSetting and SMTPServer tables are in 00_tables.sql.

-- One settings row, read by ConnectionHandler.GetCommSettings (`select top 1 * from CommSettings`).
CREATE TABLE IF NOT EXISTS CommSettings (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  SMSURL VARCHAR(300),
  SMSSenderID VARCHAR(50),
  SMSUserName VARCHAR(100),
  SMSAPIKey VARCHAR(200),
  SMTPServer VARCHAR(200),
  SMTPPort VARCHAR(10),
  SMTPSender VARCHAR(200)
);

-- Every error of the service (sp_SaveErrorOnline); text columns so that nothing it is given is refused.
CREATE TABLE IF NOT EXISTS ErrorLog (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Company LONGTEXT,
  Branch LONGTEXT,
  ErrorDescription LONGTEXT,
  ErrorModule LONGTEXT,
  ErrorServer LONGTEXT,
  UserName LONGTEXT,
  ErrorDate DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- Security groups (User.UserGroup = GroupCode).
CREATE TABLE IF NOT EXISTS SecurityGroups (
  GroupCode VARCHAR(50) NOT NULL PRIMARY KEY,
  GroupName VARCHAR(100) NOT NULL,
  Description VARCHAR(200),
  CreatedBy VARCHAR(100),
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- Menus: top menus (path, title, type, icontype, collapse) and their sub-menus (path, title, ab).
-- A sub-menu is a role; a group sees the sub-menus granted to it (GroupRoles) under their top menus.
CREATE TABLE IF NOT EXISTS SystemModules (
  ModuleCode VARCHAR(20) NOT NULL PRIMARY KEY,
  path VARCHAR(100) NOT NULL,
  title VARCHAR(100) NOT NULL UNIQUE,
  type VARCHAR(20) NOT NULL,
  icontype VARCHAR(50) NOT NULL,
  collapse VARCHAR(50) NOT NULL,
  SortOrder INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SystemSubModules (
  SubModuleCode VARCHAR(20) NOT NULL PRIMARY KEY,
  ModuleCode VARCHAR(20) NOT NULL,
  path VARCHAR(100) NOT NULL,
  title VARCHAR(100) NOT NULL UNIQUE,
  ab VARCHAR(10) NOT NULL,
  SortOrder INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS GroupRoles (
  GroupCode VARCHAR(50) NOT NULL,
  SubModuleCode VARCHAR(20) NOT NULL,
  GrantedBy VARCHAR(100),
  GrantedDate DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (GroupCode, SubModuleCode)
);

-- SMS outbox: messages queued by the procedures (Status 'Queued'), sent by SentSMS,
-- the gateway's replies stored by spSaveSMSResponse (Status 'Sent' or 'Failed', as the reply says).
CREATE TABLE IF NOT EXISTS SMSOutbox (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Company VARCHAR(20) NOT NULL,
  DocNo VARCHAR(50) NOT NULL,
  PhoneNo VARCHAR(30) NOT NULL,
  SMSText VARCHAR(1000) NOT NULL,
  TransactionType VARCHAR(50),
  TransDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  Status VARCHAR(20) NOT NULL DEFAULT 'Queued',
  responsecode VARCHAR(50),
  responsedescription VARCHAR(500),
  responsemobile VARCHAR(30),
  responsestatus VARCHAR(50),
  responsemessageid VARCHAR(100),
  responsenetworkid VARCHAR(50),
  ResponseDate DATETIME,
  KEY (Company, DocNo, PhoneNo)
);

-- Seed ------------------------------------------------------------------------------------------------

INSERT IGNORE INTO CommSettings (ID, SMSURL, SMSSenderID, SMSUserName, SMSAPIKey, SMTPServer, SMTPPort, SMTPSender)
VALUES (1, 'http://127.0.0.1:8091/sms/send', 'BRADABEX', 'bradabex', 'local-api-key', '127.0.0.1', '2525', 'noreply@bradabex.test');

INSERT IGNORE INTO SecurityGroups (GroupCode, GroupName, Description, CreatedBy) VALUES
('ADMIN', 'Administrators', 'Full access', 'admin'),
('CASHIER', 'Cashiers', 'Point of sale and customers', 'admin'),
('LEADS', 'Prospective customers', 'Quotations (leads log-in)', 'admin');

INSERT IGNORE INTO SystemModules (ModuleCode, path, title, type, icontype, collapse, SortOrder) VALUES
('DASH', '/dashboard', 'Dashboard', 'link', 'dashboard', 'dashboard', 1),
('USERS', '/users', 'Users', 'sub', 'people', 'users', 2),
('ITEMS', '/items', 'Items', 'sub', 'inventory', 'items', 3),
('TRANSFERS', '/transfers', 'Stock Transfers', 'sub', 'local_shipping', 'transfers', 4),
('SALES', '/pos', 'Sales', 'sub', 'point_of_sale', 'pos', 5),
('PURCHASES', '/purchases', 'Purchases', 'sub', 'shopping_cart', 'purchases', 6),
('PETTYCASH', '/pettycash', 'Petty Cash', 'sub', 'payments', 'pettycash', 7),
('LEADS', '/leads', 'Quotations', 'sub', 'request_quote', 'leads', 8);

INSERT IGNORE INTO SystemSubModules (SubModuleCode, ModuleCode, path, title, ab, SortOrder) VALUES
('DASH01', 'DASH', '/dashboard', 'Dashboard Overview', 'DO', 1),
('USR01', 'USERS', 'list', 'Users List', 'UL', 1),
('USR02', 'USERS', 'add', 'Add User', 'AU', 2),
('USR03', 'USERS', 'resetpassword', 'Change Password', 'CP', 3),
('ITM01', 'ITEMS', 'list', 'Item Master', 'IM', 1),
('ITM02', 'ITEMS', 'categories', 'Item Categories', 'IC', 2),
('ITM03', 'ITEMS', 'subcategories', 'Item Sub Categories', 'IS', 3),
('ITM04', 'ITEMS', 'import', 'Import Items', 'II', 4),
('ITM05', 'ITEMS', 'prices', 'Price Adjustments', 'PA', 5),
('ITM06', 'ITEMS', 'adjustments', 'Stock Adjustments', 'SA', 6),
('ITM07', 'ITEMS', 'ledger', 'Items Ledger', 'IL', 7),
('TRF01', 'TRANSFERS', 'new', 'New Transfer', 'NT', 1),
('TRF02', 'TRANSFERS', 'list', 'Transfers List', 'TL', 2),
('TRF03', 'TRANSFERS', 'receive', 'Receive Transfer', 'RT', 3),
('SAL01', 'SALES', 'pos', 'Point of Sale', 'PS', 1),
('SAL02', 'SALES', 'list', 'Sales List', 'SL', 2),
('SAL03', 'SALES', 'returns', 'Sale Returns', 'SR', 3),
('SAL04', 'SALES', 'customers', 'Customers', 'CU', 4),
('SAL05', 'SALES', 'bankaccounts', 'Bank Accounts', 'BA', 5),
('SAL06', 'SALES', 'settings', 'POS Settings', 'PC', 6),
('PUR01', 'PURCHASES', 'receipt', 'Purchase Receipt', 'PR', 1),
('PUR02', 'PURCHASES', 'list', 'Purchases List', 'PL', 2),
('PET01', 'PETTYCASH', 'expenses', 'Petty Cash Expenses', 'PE', 1),
('PET02', 'PETTYCASH', 'allocations', 'Petty Cash Allocations', 'AL', 2),
('PET03', 'PETTYCASH', 'consolidations', 'Petty Cash Consolidations', 'CO', 3),
('LDS01', 'LEADS', 'quote', 'Get a Quote', 'GQ', 1);

-- ADMIN: every sub-menu except the leads' own; CASHIER: dashboard and sales; LEADS: quotations.
INSERT IGNORE INTO GroupRoles (GroupCode, SubModuleCode, GrantedBy)
SELECT 'ADMIN', SubModuleCode, 'admin' FROM SystemSubModules WHERE ModuleCode <> 'LEADS';
INSERT IGNORE INTO GroupRoles (GroupCode, SubModuleCode, GrantedBy) VALUES
('CASHIER', 'DASH01', 'admin'), ('CASHIER', 'SAL01', 'admin'), ('CASHIER', 'SAL02', 'admin'),
('CASHIER', 'SAL03', 'admin'), ('CASHIER', 'SAL04', 'admin'),
('LEADS', 'LDS01', 'admin');

-- One queued message, so that SentSMS has something to send.
INSERT INTO SMSOutbox (Company, DocNo, PhoneNo, SMSText, TransactionType, TransDate)
SELECT '001', 'WELCOME', '254712345678', 'Welcome to Bradabex Demo Ltd.', 'Notification', NOW()
FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM SMSOutbox WHERE Company = '001' AND DocNo = 'WELCOME');

DELIMITER $$

-- §1.1 ------------------------------------------------------------------------------------------------

-- Security.SaveError (Security.cs), called by every LogError: must never fail, whatever it is given.
DROP PROCEDURE IF EXISTS sp_SaveErrorOnline $$
CREATE PROCEDURE sp_SaveErrorOnline(
  Company LONGTEXT, Branch LONGTEXT, Errordescription LONGTEXT, ErrorModule LONGTEXT,
  ErrorServer LONGTEXT, UserName LONGTEXT)
BEGIN
  DECLARE CONTINUE HANDLER FOR SQLEXCEPTION BEGIN END;
  INSERT INTO ErrorLog (Company, Branch, ErrorDescription, ErrorModule, ErrorServer, UserName, ErrorDate)
  VALUES (Company, Branch, Errordescription, ErrorModule, ErrorServer, UserName, NOW());
  SELECT '1' AS Result;
END $$

-- Security.SaveSecurityGroup (Security.cs)
DROP PROCEDURE IF EXISTS sp_SaveSecurityGroup $$
CREATE PROCEDURE sp_SaveSecurityGroup(GroupName VARCHAR(50), Description VARCHAR(200), UseID VARCHAR(100))
BEGIN
  IF COALESCE(TRIM(GroupName), '') = '' THEN
    SELECT 'Group name is required' AS Result;
  ELSEIF EXISTS (SELECT 1 FROM SecurityGroups g WHERE g.GroupCode = TRIM(GroupName)) THEN
    SELECT 'Security group already exists' AS Result;
  ELSE
    INSERT INTO SecurityGroups (GroupCode, GroupName, Description, CreatedBy, CreatedDate)
    VALUES (TRIM(GroupName), COALESCE(NULLIF(TRIM(Description), ''), TRIM(GroupName)), Description, UseID, NOW());
    SELECT '1' AS Result;
  END IF;
END $$

-- Security.SaveUserGroup (Security.cs): puts user @UserID into group @GroupName.
DROP PROCEDURE IF EXISTS sp_SaveUserGroup $$
CREATE PROCEDURE sp_SaveUserGroup(UserID VARCHAR(100), GroupName VARCHAR(50), Creator VARCHAR(100))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM `User` u WHERE u.UserName = UserID) THEN
    SELECT 'Unknown user' AS Result;
  ELSEIF NOT EXISTS (SELECT 1 FROM SecurityGroups g WHERE g.GroupCode = GroupName) THEN
    SELECT 'Unknown security group' AS Result;
  ELSE
    UPDATE `User` u SET u.UserGroup = GroupName WHERE u.UserName = UserID;
    SELECT '1' AS Result;
  END IF;
END $$

-- Security.GrantRole (Security.cs): @RoleDescription = a sub-menu title (or code), @GroupID = group code.
DROP PROCEDURE IF EXISTS sp_GrantRole $$
CREATE PROCEDURE sp_GrantRole(RoleDescription VARCHAR(100), GroupID VARCHAR(50), UserID VARCHAR(100))
BEGIN
  DECLARE v_code VARCHAR(20);
  SET v_code = (SELECT s.SubModuleCode FROM SystemSubModules s
                WHERE s.title = RoleDescription OR s.SubModuleCode = RoleDescription LIMIT 1);
  IF v_code IS NULL THEN
    SELECT 'Unknown role' AS Result;
  ELSEIF NOT EXISTS (SELECT 1 FROM SecurityGroups g WHERE g.GroupCode = GroupID) THEN
    SELECT 'Unknown security group' AS Result;
  ELSE
    INSERT IGNORE INTO GroupRoles (GroupCode, SubModuleCode, GrantedBy, GrantedDate)
    VALUES (GroupID, v_code, UserID, NOW());
    SELECT '1' AS Result;
  END IF;
END $$

-- Security.RevokeRole (Security.cs)
DROP PROCEDURE IF EXISTS sp_RevokeRole $$
CREATE PROCEDURE sp_RevokeRole(RoleDescription VARCHAR(100), GroupID VARCHAR(50), UserID VARCHAR(100))
BEGIN
  DELETE r FROM GroupRoles r JOIN SystemSubModules s ON s.SubModuleCode = r.SubModuleCode
  WHERE r.GroupCode = GroupID AND (s.title = RoleDescription OR s.SubModuleCode = RoleDescription);
  IF ROW_COUNT() > 0 THEN SELECT '1' AS Result; ELSE SELECT 'Role not granted to this group' AS Result; END IF;
END $$

-- Security.IsSecuredUser (Security.cs): @UserName carries the user id (or name); a row when the user is active.
DROP PROCEDURE IF EXISTS sp_SelectSecuredUser $$
CREATE PROCEDURE sp_SelectSecuredUser(UserName VARCHAR(100))
BEGIN
  SELECT u.UserID, u.UserName, u.Company, u.Branch, u.UserGroup
  FROM `User` u
  WHERE (CAST(u.UserID AS CHAR) = UserName OR u.UserName = UserName) AND u.IsActive = 1;
END $$

-- Security.SearchSubscriber (Security.cs): users with that mobile number.
DROP PROCEDURE IF EXISTS sp_SearchSubscriber $$
CREATE PROCEDURE sp_SearchSubscriber(MobileNo VARCHAR(30))
BEGIN
  SELECT u.UserName, u.Description AS FullName, u.MobileNo, u.Email, u.Company, u.Branch
  FROM `User` u WHERE u.MobileNo = MobileNo;
END $$

-- Security.GetSecurityGroups (Security.cs)
DROP PROCEDURE IF EXISTS sp_SelectUserGroups $$
CREATE PROCEDURE sp_SelectUserGroups()
BEGIN
  SELECT g.GroupCode, g.GroupName, g.Description FROM SecurityGroups g ORDER BY g.GroupCode;
END $$

-- Security.GetSystemRoles (Security.cs): every role (sub-menu) with its menu.
DROP PROCEDURE IF EXISTS sp_SelectRoles $$
CREATE PROCEDURE sp_SelectRoles()
BEGIN
  SELECT s.SubModuleCode AS RoleCode, s.title AS RoleDescription, m.title AS Module
  FROM SystemSubModules s JOIN SystemModules m ON m.ModuleCode = s.ModuleCode
  ORDER BY m.SortOrder, s.SortOrder;
END $$

-- Security.GetGroupUsers (Security.cs)
DROP PROCEDURE IF EXISTS sp_SelectGroupUsers $$
CREATE PROCEDURE sp_SelectGroupUsers()
BEGIN
  SELECT g.GroupCode, g.GroupName, u.UserName, u.Description AS FullName, u.Company
  FROM SecurityGroups g JOIN `User` u ON u.UserGroup = g.GroupCode
  ORDER BY g.GroupCode, u.UserName;
END $$

-- Security.GetUserRoles (Security.cs): @SelectionParam 1 = roles granted to the group, otherwise those not granted.
DROP PROCEDURE IF EXISTS sp_SelectUserRoles $$
CREATE PROCEDURE sp_SelectUserRoles(SelectionParam INT, GroupID VARCHAR(50))
BEGIN
  SELECT s.SubModuleCode AS RoleCode, s.title AS RoleDescription, m.title AS Module
  FROM SystemSubModules s JOIN SystemModules m ON m.ModuleCode = s.ModuleCode
  WHERE (COALESCE(SelectionParam, 1) = 1) =
        EXISTS (SELECT 1 FROM GroupRoles r WHERE r.GroupCode = GroupID AND r.SubModuleCode = s.SubModuleCode)
  ORDER BY m.SortOrder, s.SortOrder;
END $$

-- Security.GetGroupPermissions (Security.cs): the roles of the user's group.
DROP PROCEDURE IF EXISTS sp_GroupPermissions $$
CREATE PROCEDURE sp_GroupPermissions(UserName VARCHAR(100))
BEGIN
  SELECT u.UserGroup AS GroupCode, s.SubModuleCode AS RoleCode, s.title AS RoleDescription, m.title AS Module
  FROM `User` u
  JOIN GroupRoles r ON r.GroupCode = u.UserGroup
  JOIN SystemSubModules s ON s.SubModuleCode = r.SubModuleCode
  JOIN SystemModules m ON m.ModuleCode = s.ModuleCode
  WHERE u.UserName = UserName
  ORDER BY m.SortOrder, s.SortOrder;
END $$

-- Security.GetRegistrationDetails (Security.cs): the registered companies.
DROP PROCEDURE IF EXISTS sp_SelectRegistration $$
CREATE PROCEDURE sp_SelectRegistration()
BEGIN
  SELECT c.AdminCode, c.AdminName, c.CompanyType, c.Email, c.Mobile FROM Company c ORDER BY c.AdminCode;
END $$

-- §1.2 ------------------------------------------------------------------------------------------------

-- AuthentificationVersion1 (Service.cs): @Password is already encrypted by the C#. On success a new OTP
-- (RandomNumbers, 'UnVerified') and the row of named columns the C# reads; otherwise only Result (a message).
DROP PROCEDURE IF EXISTS sp_SuperUserLoginWeb $$
CREATE PROCEDURE sp_SuperUserLoginWeb(UserName VARCHAR(100), Password VARCHAR(200), CurrentTime DATETIME)
BEGIN
  DECLARE v_id INT;
  DECLARE v_pwd VARCHAR(200);
  DECLARE v_active TINYINT;
  DECLARE v_change TINYINT;
  DECLARE v_updated DATETIME;
  DECLARE v_trials INT;
  DECLARE v_now DATETIME DEFAULT NOW();  -- @CurrentTime is the host's clock, not the service's zone: unused
  DECLARE v_rno BIGINT;

  SET v_id = (SELECT u.UserID FROM `User` u WHERE u.UserName = UserName LIMIT 1);
  IF v_id IS NOT NULL THEN
    SELECT u.Password, u.IsActive, u.ImmediateChange, u.UpdatedDate, COALESCE(u.LoginTrials, 0)
      INTO v_pwd, v_active, v_change, v_updated, v_trials
    FROM `User` u WHERE u.UserID = v_id;
  END IF;

  IF v_id IS NULL THEN
    SELECT 'Invalid Credentials' AS Result;
  ELSEIF v_active = 0 THEN
    SELECT 'Your account is locked, please use forgot password url below to reset your password.' AS Result;
  ELSEIF v_pwd IS NULL OR BINARY v_pwd <> BINARY Password THEN
    -- four wrong passwords in a row lock the account (as Authentification does)
    UPDATE `User` u SET u.LoginTrials = v_trials + 1, u.UpdatedDate = v_now,
                        u.IsActive = IF(v_trials + 1 >= 4, 0, u.IsActive)
    WHERE u.UserID = v_id;
    SELECT CASE WHEN 3 - v_trials > 1 THEN CONCAT(3 - v_trials, ' attempts remaining')
                WHEN 3 - v_trials = 1 THEN '1 attempt remaining!!!'
                ELSE 'Sorry, your account has been locked' END AS Result;
  ELSEIF v_change = 1 AND v_updated < v_now - INTERVAL 24 HOUR THEN
    SELECT 'Your password has expired, kindly use forgot password link to reset your password' AS Result;
  ELSE
    REPEAT
      SET v_rno = 100000 + FLOOR(RAND() * 900000);
    UNTIL NOT EXISTS (SELECT 1 FROM RandomNumbers r WHERE r.RandomNumber = v_rno) END REPEAT;
    INSERT INTO RandomNumbers (Company, UserName, RandomNumber, VStatus, CreatedDate)
    SELECT u.Company, u.UserName, v_rno, 'UnVerified', v_now FROM `User` u WHERE u.UserID = v_id;
    UPDATE `User` u SET u.LoginTrials = 0 WHERE u.UserID = v_id;

    SELECT '1' AS Result, 0 AS LTL, 'No' AS IsGeneralMemberUser, 'No' AS ViewMemberRegistration,
           u.Company, COALESCE(c.AdminName, '') AS CompanyName, COALESCE(u.Description, '') AS UserNameDesc,
           COALESCE(c.CompanyType, '') AS CompanyType, COALESCE(u.Branch, '') AS Branch,
           'Active' AS AccountStatus, 'None' AS Invoice,
           COALESCE(NULLIF(s.APIKey, ''), 'undefined') AS SMsAPIKey,
           COALESCE(NULLIF(s.SenderID, ''), 'undefined') AS SMsSenderID,
           COALESCE(NULLIF(s.UserName, ''), 'undefined') AS SMsUserName,
           COALESCE(NULLIF(s.SMSURL, ''), 'undefined') AS SMsURL,
           COALESCE(u.MobileNo, '') AS MobileNo, CONCAT('Verification Code: ', v_rno) AS SMSText,
           COALESCE(u.Email, '') AS UEml,
           COALESCE(NULLIF(m.ServerName, ''), 'undefined') AS Snme,
           COALESCE(NULLIF(m.Port, ''), 'undefined') AS Pt,
           COALESCE(NULLIF(m.Sender, ''), 'undefined') AS Snd,
           COALESCE(NULLIF(m.Password, ''), 'undefined') AS Empd,
           CAST(v_rno AS CHAR) AS RNo, '' AS UserType, '' AS MemberNo, 0 AS AutomateInterest
    FROM `User` u
    LEFT JOIN Company c ON c.AdminCode = u.Company
    LEFT JOIN SMSSetting s ON s.Company = IF(EXISTS (SELECT 1 FROM SMSSetting x WHERE x.Company = u.Company), u.Company, '001')
    LEFT JOIN SMTPServer m ON m.Company = IF(EXISTS (SELECT 1 FROM SMTPServer y WHERE y.Company = u.Company), u.Company, '001')
    WHERE u.UserID = v_id;
  END IF;
END $$

-- SaveUserDetails (Service.cs): self-registration; @Password/@ConfirmPassword arrive encrypted by the C#.
-- First cell: '1' or a message (handed to the client as ResponseDesc).
DROP PROCEDURE IF EXISTS spSaveUsersOnlineReg $$
CREATE PROCEDURE spSaveUsersOnlineReg(
  Company VARCHAR(20), IDNo VARCHAR(30), MobileNo VARCHAR(30), Email VARCHAR(200), UserName VARCHAR(100),
  Password VARCHAR(200), ConfirmPassword VARCHAR(200), WorkStation VARCHAR(100))
BEGIN
  IF COALESCE(TRIM(UserName), '') = '' OR COALESCE(Password, '') = '' THEN
    SELECT 'User name and password are required' AS Result;
  ELSEIF BINARY Password <> BINARY COALESCE(ConfirmPassword, '') THEN
    SELECT 'Password and confirm password do not match' AS Result;
  ELSEIF NOT EXISTS (SELECT 1 FROM Company c WHERE c.AdminCode = Company) THEN
    SELECT 'Unknown company' AS Result;
  ELSEIF EXISTS (SELECT 1 FROM `User` u WHERE u.UserName = TRIM(UserName)) THEN
    SELECT 'User name already exists' AS Result;
  ELSEIF COALESCE(Email, '') <> '' AND EXISTS (SELECT 1 FROM `User` u WHERE u.Email = Email AND u.IsActive = 1) THEN
    SELECT 'Email already registered' AS Result;
  ELSE
    INSERT INTO `User` (UserName, Company, Description, Email, MobileNo, IDNo, Password, IsActive,
                        ImmediateChange, UpdatedDate, LoginTrials, CreatedDate)
    VALUES (TRIM(UserName), Company, TRIM(UserName), Email, MobileNo, IDNo, Password, 1, 0, NOW(), 0, NOW());
    SELECT '1' AS Result;
  END IF;
END $$

-- ResetPassword (Service.cs): all three passwords arrive encrypted by the C#.
DROP PROCEDURE IF EXISTS spValidateResetPassword $$
CREATE PROCEDURE spValidateResetPassword(
  UserName VARCHAR(100), OldPassword VARCHAR(200), ConfirmPassword VARCHAR(200), NewPassword VARCHAR(200),
  TransDate DATETIME)
BEGIN
  DECLARE v_id INT;
  DECLARE v_pwd VARCHAR(200);
  SET v_id = (SELECT u.UserID FROM `User` u WHERE u.UserName = UserName LIMIT 1);
  SET v_pwd = (SELECT u.Password FROM `User` u WHERE u.UserID = v_id);
  IF v_id IS NULL THEN
    SELECT '200' AS ResponseCode, 'Invalid user' AS ResponseDesc;
  ELSEIF v_pwd IS NULL OR BINARY v_pwd <> BINARY OldPassword THEN
    SELECT '200' AS ResponseCode, 'The old password is incorrect' AS ResponseDesc;
  ELSEIF COALESCE(NewPassword, '') = '' OR BINARY NewPassword <> BINARY COALESCE(ConfirmPassword, '') THEN
    SELECT '200' AS ResponseCode, 'New password and confirm password do not match' AS ResponseDesc;
  ELSE
    UPDATE `User` u SET u.Password = NewPassword, u.ImmediateChange = 0, u.LoginTrials = 0,
                        u.UpdatedDate = COALESCE(TransDate, NOW())
    WHERE u.UserID = v_id;
    SELECT '1' AS ResponseCode, 'Password changed successfully' AS ResponseDesc;
  END IF;
END $$

-- MenuList (Service.cs), run at every log-in: one row per (menu, sub-menu) granted to the user's group
-- (a lead, whose @UserName is his e-mail, gets group LEADS). @Company ('-') is not used.
DROP PROCEDURE IF EXISTS spGetSystemModules $$
CREATE PROCEDURE spGetSystemModules(Company VARCHAR(50), UserName VARCHAR(200))
BEGIN
  DECLARE v_group VARCHAR(50);
  SET v_group = (SELECT u.UserGroup FROM `User` u WHERE u.UserName = UserName LIMIT 1);
  IF v_group IS NULL AND EXISTS (SELECT 1 FROM Leads l WHERE l.Email = UserName) THEN
    SET v_group = 'LEADS';
  END IF;
  SELECT m.path, m.title, m.type, m.icontype, m.collapse, s.path AS path2, s.title AS title2, s.ab
  FROM GroupRoles r
  JOIN SystemSubModules s ON s.SubModuleCode = r.SubModuleCode
  JOIN SystemModules m ON m.ModuleCode = s.ModuleCode
  WHERE r.GroupCode = v_group
  ORDER BY m.SortOrder, s.SortOrder;
END $$

-- SentSMS (Service.cs): the queued messages of one company (the company of the oldest queued message), with
-- the SMS settings of that company (or of company 001); each row carries its own Company and DocNo, the C# takes
-- the settings from the first row.
DROP PROCEDURE IF EXISTS spGetSMSPhoneNumbers $$
CREATE PROCEDURE spGetSMSPhoneNumbers(TransDate DATETIME)
BEGIN
  DECLARE v_company VARCHAR(20);
  DECLARE v_setting VARCHAR(20);
  SET v_company = (SELECT o.Company FROM SMSOutbox o WHERE o.Status = 'Queued' AND o.TransDate <= COALESCE(TransDate, NOW())
                   ORDER BY o.ID LIMIT 1);
  SET v_setting = IF(EXISTS (SELECT 1 FROM SMSSetting s WHERE s.Company = v_company AND s.Status = 'Active'),
                     v_company, '001');
  SELECT o.Company, o.DocNo, o.PhoneNo, o.SMSText, COALESCE(o.TransactionType, '') AS TransactionType, o.TransDate,
         o.responsecode, o.responsedescription, o.responsemobile, o.responsestatus, o.responsemessageid,
         o.responsenetworkid,
         COALESCE(NULLIF(s.SenderID, ''), 'undefined') AS SMsSenderID,
         COALESCE(s.UserName, '') AS SMsUserName, COALESCE(s.APIKey, '') AS SMsAPIKey, COALESCE(s.SMSURL, '') AS SMSURL
  FROM SMSOutbox o
  LEFT JOIN SMSSetting s ON s.Company = v_setting AND s.Status = 'Active'
  WHERE o.Company = v_company AND o.Status = 'Queued' AND o.TransDate <= COALESCE(TransDate, NOW())
  ORDER BY o.ID;
END $$

-- SaveSMSResponse (Service.cs), once per message: stores the gateway's reply on the message, which takes the
-- reply's status ('Sent' or 'Failed'); a message without a reply (the gateway was not called) stays 'Queued'.
DROP PROCEDURE IF EXISTS spSaveSMSResponse $$
CREATE PROCEDURE spSaveSMSResponse(
  Company VARCHAR(20), DocNo VARCHAR(50), PhoneNo VARCHAR(30), responsecode VARCHAR(50),
  responsedescription VARCHAR(500), responsemobile VARCHAR(30), responsestatus VARCHAR(50),
  responsemessageid VARCHAR(100), responsenetworkid VARCHAR(50), TransactionType VARCHAR(50),
  TransactionDate DATETIME)
BEGIN
  DECLARE v_status VARCHAR(20) DEFAULT COALESCE(NULLIF(TRIM(responsestatus), ''), 'Queued');
  IF NOT EXISTS (SELECT 1 FROM SMSOutbox o WHERE o.Company = Company AND o.DocNo = DocNo AND o.PhoneNo = PhoneNo) THEN
    SELECT 'Message not found' AS Result;
  ELSE
    UPDATE SMSOutbox o
    SET o.responsecode = NULLIF(responsecode, ''), o.responsedescription = NULLIF(responsedescription, ''),
        o.responsemobile = NULLIF(responsemobile, ''), o.responsestatus = NULLIF(responsestatus, ''),
        o.responsemessageid = NULLIF(responsemessageid, ''), o.responsenetworkid = NULLIF(responsenetworkid, ''),
        o.ResponseDate = IF(v_status = 'Queued', NULL, COALESCE(TransactionDate, NOW())), o.Status = v_status
    WHERE o.Company = Company AND o.DocNo = DocNo AND o.PhoneNo = PhoneNo;
    SELECT '1' AS Result;
  END IF;
END $$

-- ValidateOTP (Service.OTPAndUsers.cs): the user's 'UnVerified' RandomNumbers row with that OTP, at most 2 minutes old
-- (or 2 minutes from the payment of its item), becomes 'Verified'. Not payable by default: only when an
-- unpaid RandomNumberItems row (70_leads.sql) is tied to the OTP, the answer is IsPayable 1 with that item
-- (its ID, paybill, account and the amount still due) and the OTP stays 'UnVerified' until it is paid.
DROP PROCEDURE IF EXISTS spValidateOTP $$
CREATE PROCEDURE spValidateOTP(UserName VARCHAR(100), RandomNumber VARCHAR(100), TransDate DATETIME)
BEGIN
  DECLARE v_id INT;
  DECLARE v_rno BIGINT;
  DECLARE v_created DATETIME;
  DECLARE v_item INT;
  DECLARE v_now DATETIME DEFAULT COALESCE(TransDate, NOW());
  SET v_id = (SELECT r.ID FROM RandomNumbers r
              WHERE r.UserName = UserName AND CAST(r.RandomNumber AS CHAR) = TRIM(RandomNumber)
                AND r.VStatus = 'UnVerified'
              ORDER BY r.ID DESC LIMIT 1);
  IF v_id IS NULL THEN
    SELECT '200' AS ResponseCode, 'Invalid OTP' AS ResponseDesc;
  ELSE
    SET v_rno = (SELECT r.RandomNumber FROM RandomNumbers r WHERE r.ID = v_id);
    SET v_created = GREATEST(COALESCE((SELECT r.CreatedDate FROM RandomNumbers r WHERE r.ID = v_id), '1900-01-01'),
                             COALESCE((SELECT MAX(i.PaidDate) FROM RandomNumberItems i
                                       WHERE i.RandomNumber = v_rno AND i.Status = 'Paid'), '1900-01-01'));
    SET v_item = (SELECT i.ID FROM RandomNumberItems i WHERE i.RandomNumber = v_rno AND i.Status <> 'Paid'
                  ORDER BY i.ID LIMIT 1);
    IF v_created < v_now - INTERVAL 2 MINUTE THEN
      SELECT '200' AS ResponseCode, 'The OTP has expired, kindly request a new one' AS ResponseDesc;
    ELSEIF v_item IS NOT NULL THEN
      SELECT '1' AS ResponseCode, 'Kindly pay to complete the log-in' AS ResponseDesc, 1 AS IsPayable,
             CAST(i.ID AS CHAR) AS RandomNumberItems, COALESCE(i.PaybillNo, '') AS PaybillNo,
             COALESCE(i.AccountNo, '') AS AccountNo,
             CAST(i.Amount - COALESCE((SELECT SUM(p.TransactionAmount) FROM MpesaC2BPayments p
                                       WHERE p.RandomNumberItemId = i.ID), 0) AS DECIMAL(18,2)) AS AmountToPay
      FROM RandomNumberItems i WHERE i.ID = v_item;
    ELSE
      UPDATE RandomNumbers r SET r.VStatus = 'Verified', r.UPDatedDate = v_now WHERE r.ID = v_id;
      SELECT '1' AS ResponseCode, 'OTP verified successfully' AS ResponseDesc, 0 AS IsPayable,
             '0' AS RandomNumberItems, '' AS PaybillNo, '' AS AccountNo, CAST(0 AS DECIMAL(18,2)) AS AmountToPay;
    END IF;
  END IF;
END $$

-- UsersList (Service.OTPAndUsers.cs): the users of the caller's company.
DROP PROCEDURE IF EXISTS spGetUsers $$
CREATE PROCEDURE spGetUsers(Company VARCHAR(20))
BEGIN
  SELECT u.UserName, COALESCE(u.Description, '') AS FullName, COALESCE(u.MobileNo, '') AS MobileNo,
         COALESCE(u.Email, '') AS Email, COALESCE(u.IDNo, '') AS IDNo, COALESCE(u.UserGroup, '') AS UserGroup,
         IF(u.IsActive = 1, 'Active', 'Inactive') AS Status
  FROM `User` u WHERE u.Company = Company ORDER BY u.UserName;
END $$

-- SaveUser (Service.OTPAndUsers.cs): a new user of the caller's company (the C# then mails him a new password through
-- EF in SendNotificationToUserOnRegistration). @UserGroup is a GroupCode of sp_GetSecurityGroups, @Branch a branch of
-- the company.
DROP PROCEDURE IF EXISTS sp_SaveUsers $$
CREATE PROCEDURE sp_SaveUsers(
  Company VARCHAR(20), Branch VARCHAR(20), MobileNo VARCHAR(30), Email VARCHAR(200), UserName VARCHAR(100),
  Description VARCHAR(200), Password VARCHAR(200), IDNo VARCHAR(30), UserGroup VARCHAR(50), UserID VARCHAR(100),
  WorkStation VARCHAR(100), Source VARCHAR(20))
BEGIN
  IF COALESCE(TRIM(UserName), '') = '' THEN
    SELECT 'User name is required' AS Result;
  ELSEIF EXISTS (SELECT 1 FROM `User` u WHERE u.UserName = TRIM(UserName)) THEN
    SELECT 'User name already exists' AS Result;
  ELSEIF COALESCE(Email, '') <> '' AND EXISTS (SELECT 1 FROM `User` u WHERE u.Email = Email AND u.IsActive = 1) THEN
    SELECT 'Email already registered to another user' AS Result;
  ELSEIF NOT EXISTS (SELECT 1 FROM SecurityGroups g WHERE g.GroupCode = UserGroup) THEN
    SELECT 'Unknown security group' AS Result;
  ELSEIF NOT EXISTS (SELECT 1 FROM Branches b WHERE b.Company = Company AND b.BranchCode = Branch) THEN
    SELECT 'Unknown branch' AS Result;
  ELSE
    INSERT INTO `User` (UserName, Company, Branch, Description, Email, MobileNo, IDNo, UserGroup, Password,
                        IsActive, ImmediateChange, UpdatedDate, LoginTrials, CreatedDate)
    VALUES (TRIM(UserName), Company, Branch, Description, Email, MobileNo, IDNo, UserGroup, Password,
            1, 1, NOW(), 0, NOW());
    SELECT '1' AS Result;
  END IF;
END $$

-- ValidateOTPOnForgotPassword (Service.UserAccountsAndLookups.cs): the RandomNumbersOnForgotPassword row, at most 5 minutes old.
DROP PROCEDURE IF EXISTS spValidateOTPOnForgotPassword $$
CREATE PROCEDURE spValidateOTPOnForgotPassword(UserName VARCHAR(100), RandomNumber VARCHAR(100), TransDate DATETIME)
BEGIN
  DECLARE v_id INT;
  DECLARE v_created DATETIME;
  DECLARE v_now DATETIME DEFAULT COALESCE(TransDate, NOW());
  SET v_id = (SELECT r.ID FROM RandomNumbersOnForgotPassword r
              WHERE r.UserName = UserName AND CAST(r.RandomNumber AS CHAR) = TRIM(RandomNumber)
                AND r.VStatus = 'UnVerified'
              ORDER BY r.ID DESC LIMIT 1);
  SET v_created = (SELECT r.CreatedDate FROM RandomNumbersOnForgotPassword r WHERE r.ID = v_id);
  IF v_id IS NULL THEN
    SELECT '200' AS ResponseCode, 'Invalid OTP' AS ResponseDesc;
  ELSEIF v_created IS NULL OR v_created < v_now - INTERVAL 5 MINUTE THEN
    SELECT '200' AS ResponseCode, 'The OTP has expired, kindly request a new one' AS ResponseDesc;
  ELSE
    UPDATE RandomNumbersOnForgotPassword r SET r.VStatus = 'Verified', r.UPDatedDate = v_now WHERE r.ID = v_id;
    UPDATE `User` u SET u.LoginTrials = 0 WHERE u.UserName = UserName;
    SELECT '1' AS ResponseCode, 'OTP verified successfully' AS ResponseDesc;
  END IF;
END $$

-- ActivateUserAccount (Service.UserAccountsAndLookups.cs): a user of the caller's (@DoneBy) company.
DROP PROCEDURE IF EXISTS spActivateUserAccount $$
CREATE PROCEDURE spActivateUserAccount(UserName VARCHAR(100), DoneBy VARCHAR(100), DateDone DATETIME)
BEGIN
  DECLARE v_id INT;
  SET v_id = (SELECT u.UserID FROM `User` u JOIN `User` d ON d.UserName = DoneBy AND d.Company = u.Company
              WHERE u.UserName = UserName LIMIT 1);
  IF v_id IS NULL THEN
    SELECT 'User not found' AS Result;
  ELSE
    UPDATE `User` u SET u.IsActive = 1, u.LoginTrials = 0, u.UpdatedDate = COALESCE(DateDone, NOW()) WHERE u.UserID = v_id;
    SELECT '1' AS Result;
  END IF;
END $$

-- InActivateUserAccount (Service.UserAccountsAndLookups.cs)
DROP PROCEDURE IF EXISTS spInActivateUserAccount $$
CREATE PROCEDURE spInActivateUserAccount(UserName VARCHAR(100), DoneBy VARCHAR(100), DateDone DATETIME)
BEGIN
  DECLARE v_id INT;
  SET v_id = (SELECT u.UserID FROM `User` u JOIN `User` d ON d.UserName = DoneBy AND d.Company = u.Company
              WHERE u.UserName = UserName LIMIT 1);
  IF v_id IS NULL THEN
    SELECT 'User not found' AS Result;
  ELSE
    UPDATE `User` u SET u.IsActive = 0, u.UpdatedDate = COALESCE(DateDone, NOW()) WHERE u.UserID = v_id;
    SELECT '1' AS Result;
  END IF;
END $$

-- GetUserDetails (Service.UserAccountsAndLookups.cs), part of the log-in token: the user's profile (JSON-serialised by the C#).
DROP PROCEDURE IF EXISTS spGetUserDetails $$
CREATE PROCEDURE spGetUserDetails(UserName VARCHAR(100))
BEGIN
  SELECT u.UserID, u.UserName, COALESCE(u.Description, '') AS FullName, u.Company,
         COALESCE(c.AdminName, '') AS CompanyName, COALESCE(u.Branch, '') AS Branch,
         COALESCE(u.Email, '') AS Email, COALESCE(u.MobileNo, '') AS MobileNo, COALESCE(u.IDNo, '') AS IDNo,
         COALESCE(u.UserGroup, '') AS UserGroup, COALESCE(g.GroupName, '') AS GroupName,
         IF(u.IsActive = 1, 'Active', 'Inactive') AS Status
  FROM `User` u
  LEFT JOIN Company c ON c.AdminCode = u.Company
  LEFT JOIN SecurityGroups g ON g.GroupCode = u.UserGroup
  WHERE u.UserName = UserName;
END $$

-- LoadSecurityGroupsbyCode (Service.UserAccountsAndLookups.cs): the groups a user can be given (the leads' own group left out).
DROP PROCEDURE IF EXISTS sp_GetSecurityGroups $$
CREATE PROCEDURE sp_GetSecurityGroups(UserID VARCHAR(100), WorkStation VARCHAR(100))
BEGIN
  SELECT g.GroupCode, g.GroupName FROM SecurityGroups g WHERE g.GroupCode <> 'LEADS' ORDER BY g.GroupName;
END $$

DELIMITER ;
