/*
 * Handles petty cash records and petty cash allocation requests for the web service, and reads or
 * writes them through SQL Server stored procedures. Every endpoint starts the same way: it reads
 * the "Token" request header, finds the matching row in the Tokens table, and loads that user to
 * learn their Company. The company, the user name and the server's machine name are then passed to
 * a stored procedure. The DataSet and adapter used for this are instance members (ds, SQAdapter)
 * that each call reassigns. Results come back in a Response where "1" means success and "200"
 * means failure, with the failure text in ResponseDesc. SendPettyCashAllocationNotification
 * follows the save step and emails and texts every company approver and the requester about one
 * allocation reference.
 */
using BradaBex.Models;
using BradaBex.sharedapi;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Web;
using System.Security.Cryptography;
using Jose;
using System.Data;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Configuration;
using System.Drawing.Imaging;
using iTextSharp.text.pdf;

namespace BradaBex
{
    public partial class Service : IService
    {
        #region PettyCash Headers

        /// <summary>
        /// Saves one petty cash entry through spSavePettyCashEntery. The first cell of the first
        /// result row decides the outcome: "1" maps to SuccessMessage, and any other value is
        /// returned as the error text. The activity log entry is written after the try/catch, so it
        /// is recorded whether the save succeeded or failed.
        /// </summary>
        public Response AddPettyCash(AddPettyCashParameters body)
        {
            Response Resp = new Response();
            string username = "";

            try
            {
                // The context is used only to resolve the caller from the Token header, and it
                // stays open around the SQL work that follows.
                using (AppDbContext generalAppDbContext = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        // SingleOrDefault throws if two token rows share the same text. If no row
                        // matches, validToken is null and reading UserName throws; the catch then
                        // turns either case into a "200" response.
                        var validToken = generalAppDbContext.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = validToken.UserName;
                    }
                    // When the header is absent, username stays "" and the lookup searches for a
                    // user with an empty name. If none exists, user is null and reading
                    // user.Company below throws into the catch.
                    var user = generalAppDbContext.User.Where(u => u.UserName == username).SingleOrDefault();

                    // A new connection is opened per call from the "conStr" connection string and
                    // disposed at the end of the using block.
                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spSavePettyCashEntery", con))
                        {
                            // ds is shared instance state, so it is replaced before each fill; the
                            // named table "Data" is what the row checks below read.
                            ds = new DataSet("Data");

                            cmd.CommandType = CommandType.StoredProcedure;
                            // A newly built command has no parameters yet, so Clear only
                            // guarantees the list holds exactly the values added below.
                            cmd.Parameters.Clear();
                            // The company always comes from the caller's user record and never
                            // from the request body, so an entry is always filed under the
                            // caller's own company.
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@Branch", body.Branch);
                            cmd.Parameters.AddWithValue("@TransDate", body.TransDate);
                            cmd.Parameters.AddWithValue("@Descriptions", body.Descriptions);
                            cmd.Parameters.AddWithValue("@UserID", username);
                            // Records the name of the machine running this service, not the
                            // client's machine.
                            cmd.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            // The state check lets the method open the connection itself. The
                            // adapter's Fill would otherwise open and close it on its own.
                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }

                            // SQAdapter is a shared instance adapter; pointing it at this command
                            // before Fill means the result set of the procedure lands in
                            // ds.Tables["Data"].
                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            // An empty result set is reported as the generic "Error" text, because
                            // no status cell exists to read.
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // The procedure's status is compared as a string, so a cell
                                // holding 1 as an int or as the text "1" both count as success.
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    Resp.ResponseCode = "1";
                                    Resp.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    // Any status other than "1" is passed through unchanged, so
                                    // the procedure's own message reaches the client.
                                    Resp.ResponseCode = "200";
                                    Resp.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                Resp.ResponseCode = "200";
                                Resp.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and returned; the stack trace is not kept.
                LogError("AddPettyCash", ex.Message);
                Resp.ResponseCode = "200";
                Resp.ResponseDesc = ex.Message;
            }

            // The log text is fixed and carries neither the entry details nor the outcome.
            string logDetails = "Adding Petty Cash";

            AddActivityLogByNameOnly(logDetails);

            return Resp;
        }

        /// <summary>
        /// Reverses a petty cash entry by reference number through spDeletePettyCash, with the same
        /// token lookup, status-cell check and response codes as AddPettyCash. It logs the activity
        /// as "Reverse Petty Cash", and does so even when the call fails.
        /// </summary>
        public Response DeletePettyCash(string RefNo)
        {
            Response Resp = new Response();
            string username = "";

            try
            {
                using (AppDbContext generalAppDbContext = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var validToken = generalAppDbContext.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = validToken.UserName;
                    }
                    var user = generalAppDbContext.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spDeletePettyCash", con))
                        {
                            ds = new DataSet("Data");

                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            // RefNo is passed through exactly as received. An empty or unknown
                            // reference is left for the procedure to reject through its status
                            // cell.
                            cmd.Parameters.AddWithValue("@RefNo", RefNo);
                            cmd.Parameters.AddWithValue("@UserID", username);
                            cmd.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    Resp.ResponseCode = "1";
                                    Resp.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    Resp.ResponseCode = "200";
                                    Resp.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                Resp.ResponseCode = "200";
                                Resp.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("DeletePettyCash", ex.Message);
                Resp.ResponseCode = "200";
                Resp.ResponseDesc = ex.Message;
            }

            string logDetails = "Reverse Petty Cash";

            AddActivityLogByNameOnly(logDetails);

            return Resp;
        }

        /// <summary>
        /// Lists petty cash entries between two dates for the caller's company by running
        /// spGetPettyCash. The whole result table is returned as a JSON string in ResponseDesc.
        /// </summary>
        public Response GetPettyCash(PettyCashListParameters body)
        {
            Response Resp = new Response();
            string username = "";

            try
            {
                using (AppDbContext generalAppDbContext = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var validToken = generalAppDbContext.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = validToken.UserName;
                    }
                    var user = generalAppDbContext.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spGetPettyCash", con))
                        {
                            ds = new DataSet("Data");

                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            // Convert.ToDateTime parses the body strings using the server's
                            // current culture. A null string gives DateTime.MinValue, and an
                            // unparseable one throws a FormatException that the catch reports.
                            cmd.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(body.DateFrom));
                            cmd.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(body.DateTo));
                            cmd.Parameters.AddWithValue("@UserID", username);
                            // CommandTimeout is in seconds, and this value is far above the
                            // 30-second default, so long queries are not cut off by the client.
                            cmd.CommandTimeout = 600000000;

                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            // Success does not depend on the row count; an empty period returns
                            // "1" with a JSON array that has no rows.
                            Resp.ResponseCode = "1";
                            // Json.NET writes a DataTable as an array of row objects keyed by
                            // column name. For example, a row with RefNo and Amount columns
                            // becomes [{"RefNo":"…","Amount":…}].
                            Resp.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("GetPettyCash", ex.Message);
                Resp.ResponseCode = "200";
                Resp.ResponseDesc = ex.Message;
            }

            string logDetails = "Loading PettyCash";

            AddActivityLogByNameOnly(logDetails);

            return Resp;
        }

        #endregion

        #region PettyCash Allocation

        /// <summary>
        /// Saves a petty cash allocation request through spSavePettyCashAllocation. Unlike the
        /// header procedures, this one returns named Result and RefNo columns. On success the new
        /// reference number is returned in ResponseDesc, so the caller can pass it to
        /// SendPettyCashAllocationNotification.
        /// </summary>
        public Response AddPettyCashAllocation(AddPettyCashAllocationParameters body)
        {
            Response Resp = new Response();
            string username = "";

            try
            {
                using (AppDbContext generalAppDbContext = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var validToken = generalAppDbContext.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = validToken.UserName;
                    }
                    var user = generalAppDbContext.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spSavePettyCashAllocation", con))
                        {
                            ds = new DataSet("Data");

                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@Branch", body.Branch);
                            cmd.Parameters.AddWithValue("@TransDate", body.TransDate);
                            cmd.Parameters.AddWithValue("@Amount", body.Amount);
                            cmd.Parameters.AddWithValue("@UserID", username);
                            cmd.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // The procedure's status is read by the column name "Result", so
                                // the result set must have a column with that exact name. If the
                                // column is missing, the lookup throws an ArgumentException that
                                // the catch reports.
                                if (ds.Tables["Data"].Rows[0]["Result"].ToString() == "1")
                                {
                                    Resp.ResponseCode = "1";
                                    // On success ResponseDesc holds the generated reference rather
                                    // than a message. Clients must treat it as data.
                                    Resp.ResponseDesc = ds.Tables["Data"].Rows[0]["RefNo"].ToString();
                                }
                                else
                                {
                                    Resp.ResponseCode = "200";
                                    // Any status other than "1" is returned as the error text, the
                                    // same way as in AddPettyCash.
                                    Resp.ResponseDesc = ds.Tables["Data"].Rows[0]["Result"].ToString();
                                }
                            }
                            else
                            {
                                Resp.ResponseCode = "200";
                                Resp.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("AddPettyCashAllocation", ex.Message);
                Resp.ResponseCode = "200";
                Resp.ResponseDesc = ex.Message;
            }

            // The activity text is the same as AddPettyCash's, so the log does not tell entries
            // and allocations apart.
            string logDetails = "Adding Petty Cash";

            AddActivityLogByNameOnly(logDetails);

            return Resp;
        }

        /// <summary>
        /// Notifies every active approver of the caller's company and then the requester about one
        /// allocation reference. For each approver it builds a confirmation link, emails a filled
        /// HTML template with a stamped petty cash PDF attached, and sends an SMS when SMS settings
        /// exist. It returns "1" only if every step completes. Any exception, including one thrown
        /// partway through the approver loop, stops processing and returns "200" with the message.
        /// Approvers notified before the failure keep the messages they were sent.
        /// </summary>
        public Response SendPettyCashAllocationNotification(PettyCashAllocationNotificationParameters body)
        {
            Response response = new Response();
            // The attachment is rebuilt for each approver. It stays null whenever the report call
            // does not return "1", and the email is then sent without a PDF.
            byte[] file = null;

            try
            {
                DateTime currentDateTime = DateTime.Now;
                string mailBody = "";
                var estTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(currentDateTime, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

                using (AppDbContext generalAppDbContext = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        // username here is not a local variable but the class-level member of that
                        // name. FirstOrDefault, unlike SingleOrDefault in the other methods,
                        // tolerates duplicate token rows.
                        var validToken = generalAppDbContext.Tokens.Where(u => u.Text == token).FirstOrDefault();
                        username = validToken.UserName;
                    }
                    var user = generalAppDbContext.User.Where(u => u.UserName == username).FirstOrDefault();

                    // Joins Approvers to User on the approver's user name to get contact details.
                    // It then keeps only active users of the caller's company who are assigned to
                    // the "All Transactions" process, and drops the caller so a requester never
                    // gets their own approval request.
                    var allapprovers = generalAppDbContext.Approvers.Join(
                    generalAppDbContext.User,
                    approvers => approvers.Approver,
                    users => users.UserName,
                    (approvers, users) => new
                    {
                        Approver = approvers.Approver,
                        Email = users.Email,
                        Process = approvers.Process,
                        IsUserActive = users.IsActive,
                        FullName = users.Description,
                        Company = users.Company,
                        MobileNo = users.MobileNo
                    })
                    .Where(x => x.Company == user.Company && x.Process == "All Transactions" && x.IsUserActive == true && x.Approver != username)
                    .ToList();

                    // ToList never returns null, so in practice only the empty-list case triggers
                    // this error, and nothing is sent.
                    if (allapprovers == null || allapprovers.Count == 0)
                    {
                        throw new ArgumentException("Approver for the Process All Transactions is not set.");
                    }

                    // Company details supply the SMTP settings, the SMS settings, the stamp and
                    // the company name used in every message below. A non-"1" response aborts with
                    // that response's text.
                    SMSEmailAndCompanyDetailsResponse companyDetails = SMSEmailAndCompanyDetails(user.Company);
                    if (companyDetails.Response.ResponseCode != "1")
                    {
                        throw new ArgumentException(companyDetails.Response.ResponseDesc);
                    }
                    if (companyDetails == null)
                    {
                        throw new ArgumentException("Empty SMS,Email and Company Details");
                    }
                    if (companyDetails.smtpServer == null)
                    {
                        throw new ArgumentException("Empty SMTP Server");
                    }

                    // The notification data comes from spGetPettyCashAllocationDetailsByRefNo.
                    // Only the first returned row is read. It must supply the Branch, Currency,
                    // Amount, TransDate, DoneBy, Email, MobileNo, FromDate and ToDate columns.
                    using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand com = new SqlCommand("spGetPettyCashAllocationDetailsByRefNo", conn))
                        {
                            ds = new DataSet("Data");

                            com.CommandType = CommandType.StoredProcedure;
                            com.Parameters.Clear();
                            com.Parameters.AddWithValue("@Company", user.Company);
                            // The parameter is named @ReferenceNo here, unlike @RefNo in
                            // DeletePettyCash.
                            com.Parameters.AddWithValue("@ReferenceNo", body.ReferenceNo);

                            if (conn.State == ConnectionState.Closed)
                            {
                                conn.Open();
                            }

                            SQAdapter.SelectCommand = com;
                            SQAdapter.Fill(ds, "Data");

                            // When the reference returns no rows, nothing is sent and the method
                            // fails with the fixed message in the else branch below.
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // Each approver gets their own confirmation link, email and SMS.
                                // The loop runs in list order, with no deduplication, so an
                                // approver joined twice is notified twice.
                                foreach (var approver in allapprovers)
                                {
                                    // The link parameters tie the reference to this approver's
                                    // user name, so each generated URL is specific to one
                                    // approver.
                                    var confirmurl = new ConfirmationURLParameters
                                    {
                                        ReferenceNo = body.ReferenceNo,
                                        UserName = approver.Approver,
                                        FirstStepTransactionName = "ConfirmationorRejection",
                                        TransactionFirstName = "PettyCashAllocation",
                                        CompanyEmail = companyDetails.CompanyEmail,
                                        CompanyMobileNo = companyDetails.CompanyMobileNo,
                                        OtherNames = GlobalMethod.GetFirstName(approver.FullName),
                                        CompanyName = companyDetails.companyname
                                    };

                                    // ConfirmationURL returns the link in ResponseDesc when its
                                    // code is "1". Any other code aborts the whole notification
                                    // run.
                                    var transactionsConfirmationUrl = ConfirmationURL(confirmurl);
                                    if (transactionsConfirmationUrl.ResponseCode != "1")
                                    {
                                        throw new ArgumentException(transactionsConfirmationUrl.ResponseDesc);
                                    }

                                    // The amount string is Currency + "." + the amount formatted
                                    // with "N". For example, currency "XYZ" and amount 1500 give
                                    // "XYZ.1,500.00" under a culture that groups with commas and
                                    // shows two decimals.
                                    var approverNotification = new SendPettyCashAllocationNotificationParameters
                                    {
                                        Email = approver.Email,
                                        branch = ds.Tables["Data"].Rows[0]["Branch"].ToString(),
                                        name = GlobalMethod.GetFirstName(approver.FullName),
                                        refno = body.ReferenceNo,
                                        amount = ds.Tables["Data"].Rows[0]["Currency"].ToString() + "." + Convert.ToDecimal(ds.Tables["Data"].Rows[0]["Amount"].ToString()).ToString("N"),
                                        date = ds.Tables["Data"].Rows[0]["TransDate"].ToString(),
                                        doneby = GlobalMethod.GetFirstName(ds.Tables["Data"].Rows[0]["DoneBy"].ToString()),
                                        SMSEmailAndCompanyDetails = companyDetails,
                                        transactionsConfirmationUrl = transactionsConfirmationUrl.ResponseDesc
                                    };

                                    // The template helper returns the filled HTML body. A return
                                    // value of exactly "2" skips the email for this approver, but
                                    // the SMS below is still sent.
                                    mailBody = GlobalMethod.ProcessPettyCashAllocationToManagementNotification(approverNotification, "PettyCashAllocationToManagement.html");

                                    if (mailBody != "2")
                                    {
                                        EmailCredentialParameters emailCredentials = new EmailCredentialParameters();
                                        emailCredentials.Sender = companyDetails.smtpServer.Sender;
                                        emailCredentials.ServerName = companyDetails.smtpServer.ServerName;
                                        emailCredentials.Port = companyDetails.smtpServer.Port;
                                        emailCredentials.Password = companyDetails.smtpServer.Password;
                                        emailCredentials.UserName = companyDetails.smtpServer.UserName;
                                        emailCredentials.CompanyName = companyDetails.companyname;
                                        // The name combines branch and reference, for example
                                        // "Main_Pettycash_request_R1" for branch "Main" and
                                        // reference "R1". It is passed to SendEmail together with
                                        // the body.
                                        string TransName = ds.Tables["Data"].Rows[0]["Branch"].ToString() + "_Pettycash_request_" + body.ReferenceNo;

                                        // The PDF report covers the branch and the FromDate to
                                        // ToDate span taken from the allocation row, not just the
                                        // single allocation.
                                        var reportParameters = new BranchFromDateAndToDateParametersInSharedAPI
                                        {
                                            Company = user.Company,
                                            Branch = ds.Tables["Data"].Rows[0]["Branch"].ToString(),
                                            FromDate = ds.Tables["Data"].Rows[0]["FromDate"].ToString(),
                                            ToDate = ds.Tables["Data"].Rows[0]["ToDate"].ToString()
                                        };
                                        sharedapi.Service service = new sharedapi.Service();
                                        // A new sharedapi.Service client is created and the report
                                        // is requested again for each approver, so the same PDF is
                                        // fetched once per recipient.
                                        var pdfmessage = service.PrintPettyCash(reportParameters);

                                        if (pdfmessage.ResponseCode == "1")
                                        {
                                            // StampDocument returns a base64 string, which is
                                            // decoded back to bytes for the attachment. A string
                                            // that is not valid base64 throws and aborts the run.
                                            file = Convert.FromBase64String(StampDocument(pdfmessage.byteArray, companyDetails.stamp, companyDetails.companyname));
                                        }
                                        else
                                        {
                                            file = null;
                                        }
                                        // The attachment is named after the reference, for example
                                        // "PettyCashRequest#R1.pdf". When file is null, the same
                                        // call is made without a PDF.
                                        GlobalMethod.SendEmail(emailCredentials, TransName, mailBody, approverNotification.Email, file, "PettyCashRequest#" + body.ReferenceNo + ".pdf");

                                    }

                                    // SMS goes out only when the company has SMS settings; the
                                    // email path does not depend on them.
                                    if (companyDetails.SMSSettings != null)
                                    {
                                        smslist sms = new smslist();
                                        sms.SMsAPIKey = companyDetails.SMSSettings.APIKey;
                                        sms.SMsSenderID = companyDetails.SMSSettings.SenderID;
                                        sms.SMsUserName = companyDetails.SMSSettings.UserName;
                                        // The text names the reference and the branch and points
                                        // the approver to their email address as returned by
                                        // MaskEmail.
                                        sms.SMSText = "Petty cash request of reference no. " + body.ReferenceNo + " of " + ds.Tables["Data"].Rows[0]["Branch"].ToString() + " branch  is awating your confirmation. Please access email " + MaskEmail(approverNotification.Email) + " to proceed.";
                                        sms.SMSURL = companyDetails.SMSSettings.SMSURL;
                                        // The approver's stored mobile number goes through
                                        // GeneratePhoneNumber before it is used as the
                                        // destination.
                                        sms.MobileNo = GeneratePhoneNumber(approver.MobileNo);
                                        sms.MemberName = "undefined";
                                        SMSHandler smsHandler = new SMSHandler();
                                        smsHandler.sendsms(sms);
                                    }

                                }

                                // The requester's details come from the allocation row rather than
                                // the caller's user record. The requester mail has no confirmation
                                // link, and doneby keeps the full name.
                                var requesterNotification = new SendPettyCashAllocationNotificationParameters
                                {
                                    Email = ds.Tables["Data"].Rows[0]["Email"].ToString(),
                                    name = GlobalMethod.GetFirstName(ds.Tables["Data"].Rows[0]["DoneBy"].ToString()),
                                    refno = body.ReferenceNo,
                                    branch = ds.Tables["Data"].Rows[0]["Branch"].ToString(),
                                    amount = ds.Tables["Data"].Rows[0]["Currency"].ToString() + "." + Convert.ToDecimal(ds.Tables["Data"].Rows[0]["Amount"].ToString()).ToString("N"),
                                    date = ds.Tables["Data"].Rows[0]["TransDate"].ToString(),
                                    doneby = ds.Tables["Data"].Rows[0]["DoneBy"].ToString(),
                                    SMSEmailAndCompanyDetails = companyDetails,
                                    transactionsConfirmationUrl = ""
                                };

                                // The same "2" result from the template step skips the requester
                                // email, while the SMS below still runs.
                                mailBody = GlobalMethod.ProcessPettyCashAllocationToRequesterNotification(requesterNotification, "PettyCashAllocationToRequester.html");

                                if (mailBody != "2")
                                {
                                    EmailCredentialParameters emailCredentials = new EmailCredentialParameters();
                                    emailCredentials.Sender = companyDetails.smtpServer.Sender;
                                    emailCredentials.ServerName = companyDetails.smtpServer.ServerName;
                                    emailCredentials.Port = companyDetails.smtpServer.Port;
                                    emailCredentials.Password = companyDetails.smtpServer.Password;
                                    emailCredentials.UserName = companyDetails.smtpServer.UserName;
                                    emailCredentials.CompanyName = companyDetails.companyname;
                                    string TransName = "Pettycash_request_" + body.ReferenceNo;
                                    // The requester email is sent with a null attachment and an
                                    // empty file name, so no PDF goes to the requester.
                                    GlobalMethod.SendEmail(emailCredentials, TransName, mailBody, requesterNotification.Email, null,"");

                                }
                                // The requester SMS is sent only after every approver has been
                                // processed, so the requester is never told of a notification that
                                // failed partway.
                                if (companyDetails.SMSSettings != null)
                                {
                                    smslist sms = new smslist();
                                    sms.SMsAPIKey = companyDetails.SMSSettings.APIKey;
                                    sms.SMsSenderID = companyDetails.SMSSettings.SenderID;
                                    sms.SMsUserName = companyDetails.SMSSettings.UserName;
                                    sms.SMSText = "Dear " + GlobalMethod.GetFirstName(ds.Tables["Data"].Rows[0]["DoneBy"].ToString()) + ", your petty cash request of reference no. " + body.ReferenceNo + " has been notified to the approvers.";
                                    sms.SMSURL = companyDetails.SMSSettings.SMSURL;
                                    sms.MobileNo = GeneratePhoneNumber(ds.Tables["Data"].Rows[0]["MobileNo"].ToString());
                                    sms.MemberName = "undefined";
                                    SMSHandler smsHandler = new SMSHandler();
                                    smsHandler.sendsms(sms);
                                }
                            }
                            else
                            {
                                // This branch is reached only when the reference lookup returned
                                // no rows.
                                throw new ArgumentException("No active users  in the transfer branch.");
                            }
                        }
                    }

                    // Success is set only after every approver and the requester have been
                    // processed without an exception.
                    response.ResponseCode = "1";
                    response.ResponseDesc = SuccessMessage;
                }
            }
            catch (Exception ex)
            {
                // This method logs through GlobalMethod.LogError, while the other methods call
                // LogError directly.
                GlobalMethod.LogError("SendPettyCashAllocationNotification", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message; 
            }
            return response;
        }

        /// <summary>
        /// Lists all petty cash allocations visible to the caller through
        /// spSelectAllPettyCashAllocation, filtered by company and user ID. The result table is
        /// returned as a JSON string.
        /// </summary>
        public Response GetPettyCashAllocation()
        {
            Response Resp = new Response();
            string username = "";

            try
            {
                using (AppDbContext generalAppDbContext = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var validToken = generalAppDbContext.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = validToken.UserName;
                    }
                    var user = generalAppDbContext.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spSelectAllPettyCashAllocation", con))
                        {
                            ds = new DataSet("Data");

                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@UserID", username);
                            // The timeout is set in seconds, far above the 30-second default, as
                            // in GetPettyCash.
                            cmd.CommandTimeout = 600000000;

                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            Resp.ResponseCode = "1";
                            // Returns "1" even for an empty table, in which case the JSON is an
                            // empty array.
                            Resp.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("GetPettyCashAllocation", ex.Message);
                Resp.ResponseCode = "200";
                Resp.ResponseDesc = ex.Message;
            }

            // This listing writes no activity log entry, unlike GetPettyCash.
            return Resp;
        }
        #endregion
    }
}
