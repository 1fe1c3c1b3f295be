-- The tables that AppDbContext maps (src/Models/Entities.cs), each by its exact name.
-- Procedures of the later files read and write the same tables.

CREATE TABLE IF NOT EXISTS `User` (
  UserID INT AUTO_INCREMENT PRIMARY KEY,
  UserName VARCHAR(100) NOT NULL UNIQUE,
  Company VARCHAR(20),
  Branch VARCHAR(20),
  Description VARCHAR(200),
  Email VARCHAR(200),
  MobileNo VARCHAR(30),
  IDNo VARCHAR(30),
  UserGroup VARCHAR(50),
  Password VARCHAR(200) COLLATE utf8mb4_bin,
  IsActive TINYINT(1),
  ImmediateChange TINYINT(1),
  UpdatedDate DATETIME,
  LoginTrials INT,
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS Tokens (
  Text VARCHAR(2000) CHARACTER SET ascii NOT NULL PRIMARY KEY,
  UserName VARCHAR(100),
  CreatedDate DATETIME,
  LastTimeUsed DATETIME
);

CREATE TABLE IF NOT EXISTS Company (
  AdminCode VARCHAR(20) NOT NULL PRIMARY KEY,
  AdminName VARCHAR(200) NOT NULL,
  CompanyType VARCHAR(50),
  Email VARCHAR(200),
  Mobile VARCHAR(30)
);

CREATE TABLE IF NOT EXISTS SMSSetting (
  Company VARCHAR(20) NOT NULL PRIMARY KEY,
  Status VARCHAR(20),
  APIKey VARCHAR(200),
  SenderID VARCHAR(50),
  UserName VARCHAR(100),
  SMSURL VARCHAR(300)
);

CREATE TABLE IF NOT EXISTS SMTPServer (
  Company VARCHAR(20) NOT NULL PRIMARY KEY,
  Status VARCHAR(20),
  ServerName VARCHAR(200),
  Port VARCHAR(10),
  Sender VARCHAR(200),
  Password VARCHAR(200) COLLATE utf8mb4_bin,
  UserName VARCHAR(200),
  Url VARCHAR(300),
  SentEmails VARCHAR(200)
);

CREATE TABLE IF NOT EXISTS Leads (
  LeadsID INT AUTO_INCREMENT PRIMARY KEY,
  Email VARCHAR(200) NOT NULL UNIQUE,
  Password VARCHAR(200) COLLATE utf8mb4_bin,
  Status VARCHAR(20) NOT NULL DEFAULT 'Active',
  Username VARCHAR(200),
  CompanyName VARCHAR(200),
  CompanyType VARCHAR(50),
  MobileNo VARCHAR(30),
  IsActive TINYINT(1),
  ImmediateChange TINYINT(1),
  DateModified DATETIME,
  LoginTrials INT,
  CreatedDate DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS RandomNumbers (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Company VARCHAR(20),
  UserName VARCHAR(100),
  RandomNumber BIGINT NOT NULL,
  VStatus VARCHAR(20),
  CreatedDate DATETIME,
  UPDatedDate DATETIME
);

CREATE TABLE IF NOT EXISTS RandomNumbersLeads (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Email VARCHAR(200),
  RandomNumber BIGINT NOT NULL,
  VStatus VARCHAR(20),
  CreatedDate DATETIME,
  UPDatedDate DATETIME
);

CREATE TABLE IF NOT EXISTS RandomNumbersOnForgotPassword (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Company VARCHAR(20),
  UserName VARCHAR(100),
  RandomNumber BIGINT NOT NULL,
  VStatus VARCHAR(20),
  CreatedDate DATETIME,
  UPDatedDate DATETIME
);

CREATE TABLE IF NOT EXISTS TokenLeads (
  Text VARCHAR(2000) CHARACTER SET ascii NOT NULL PRIMARY KEY,
  Email VARCHAR(200),
  CreatedDate DATETIME,
  LastTimeUsed DATETIME
);

CREATE TABLE IF NOT EXISTS Approvers (
  Approver VARCHAR(100) NOT NULL,
  Process VARCHAR(100) NOT NULL,
  PRIMARY KEY (Approver, Process)
);

CREATE TABLE IF NOT EXISTS POSConfiguration (
  Company VARCHAR(20) NOT NULL PRIMARY KEY,
  POSType VARCHAR(50),
  InvoiceCondition1 VARCHAR(500),
  InvoiceCondition2 VARCHAR(500),
  InvoiceCondition3 VARCHAR(500),
  ReportsThemeColor VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS Cycles (
  DocNo VARCHAR(50) NOT NULL PRIMARY KEY,
  Company VARCHAR(20),
  InvoiceNo VARCHAR(50),
  TransDate DATETIME NOT NULL,
  Customer VARCHAR(200),
  CustomerID VARCHAR(50),
  PinNo VARCHAR(50),
  RegistrationNo VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS AuditTrail (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  UserID VARCHAR(100),
  Action VARCHAR(500),
  Date DATETIME
);
