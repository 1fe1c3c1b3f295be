-- What a first log-in needs: company 001 with its SMS and SMTP settings (the stand-ins on this machine),
-- its POS configuration and one administrator (password Admin@123, stored as MibeviaCryptoEngine.Encrypt(.., true)).

INSERT IGNORE INTO Company (AdminCode, AdminName, CompanyType, Email, Mobile)
VALUES ('001', 'Bradabex Demo Ltd', 'Retail', 'info@bradabex.test', '0700000001');

INSERT IGNORE INTO SMSSetting (Company, Status, APIKey, SenderID, UserName, SMSURL)
VALUES ('001', 'Active', 'local-api-key', 'BRADABEX', 'bradabex', 'http://127.0.0.1:8091/sms/send');

INSERT IGNORE INTO SMTPServer (Company, Status, ServerName, Port, Sender, Password, UserName, Url, SentEmails)
VALUES ('001', 'Active', '127.0.0.1', '2525', 'noreply@bradabex.test', '', '', 'http://127.0.0.1:8080/', 'sent@bradabex.test');

INSERT IGNORE INTO POSConfiguration (Company, POSType, InvoiceCondition1, InvoiceCondition2, InvoiceCondition3, ReportsThemeColor)
VALUES ('001', 'Retail', 'Goods once sold are not returnable', 'Payment is due within 30 days', 'Prices include VAT', '#1F4E79');

INSERT IGNORE INTO `User` (UserName, Company, Branch, Description, Email, MobileNo, IDNo, UserGroup, Password, IsActive, ImmediateChange, UpdatedDate, LoginTrials)
VALUES ('admin', '001', 'HQ', 'System Administrator', 'admin@bradabex.test', '0712345678', '10000001', 'ADMIN', 'iQpiXXbefV+KNQGjjPHYvQ==', 1, 0, NOW(), 0);

-- A second active user who approves, so that notifications sent by the administrator have someone to reach.
INSERT IGNORE INTO `User` (UserName, Company, Branch, Description, Email, MobileNo, IDNo, UserGroup, IsActive, ImmediateChange, LoginTrials)
VALUES ('manager', '001', 'HQ', 'Branch Manager', 'manager@bradabex.test', '0722000002', '10000003', 'ADMIN', 1, 0, 0);

INSERT IGNORE INTO Approvers (Approver, Process)
VALUES ('admin', 'All Transactions'), ('admin', 'Invoice Reviewal'), ('manager', 'All Transactions'), ('manager', 'Invoice Reviewal');

-- Company 003, with no POS configuration and no SMS or SMTP settings of its own (it uses company 001's):
-- 'other' works there, 'otherapprover' approves its invoices; both log in with the administrator's password.
INSERT IGNORE INTO Company (AdminCode, AdminName, CompanyType, Email, Mobile)
VALUES ('003', 'Second Demo Ltd', 'Retail', 'info@second.test', '0700000003');

INSERT IGNORE INTO `User` (UserName, Company, Branch, Description, Email, MobileNo, IDNo, UserGroup, Password, IsActive, ImmediateChange, UpdatedDate, LoginTrials)
VALUES ('other', '003', 'HQ', 'Other Clerk', 'other@second.test', '0733000003', '10000004', 'ADMIN', 'iQpiXXbefV+KNQGjjPHYvQ==', 1, 0, NOW(), 0),
       ('otherapprover', '003', 'HQ', 'Other Approver', 'otherapprover@second.test', '0733000004', '10000005', 'ADMIN', 'iQpiXXbefV+KNQGjjPHYvQ==', 1, 0, NOW(), 0);

INSERT IGNORE INTO Approvers (Approver, Process)
VALUES ('otherapprover', 'Invoice Reviewal');
