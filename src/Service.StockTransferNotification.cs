/*
 * Sends stock-transfer notifications and returns per-item transfer history for the caller's
 * company. SendStocksTransferNotification finds the caller from the Token header and loads the
 * company approvers and the SMS, email and company settings. It then runs a stored procedure for
 * the transfer and notifies each receiving-branch user first and every approver second, by email
 * and, when configured, by SMS. The approver pass reuses the printedDoc and branchTo values left
 * by the receiving pass. GetStockTransfersPerItem runs a filtered stored procedure and returns the
 * rows as a JSON string. Both methods replace the class-level ds before filling it through the
 * shared SQAdapter, and both report "1" for success or "200" with the exception message for
 * failure.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Web.Script.Serialization;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using BradaBex.Models;
using System.Data.Entity;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing.Imaging;


namespace BradaBex
{
    public partial class Service : IService
    {
        /// <summary>
        /// Returns ResponseCode "1" with SuccessMessage once both notification passes finish. Any
        /// exception stops the run at that point and comes back as "200" with the exception text;
        /// this includes a missing approver, bad settings or an unknown transfer. Messages already
        /// sent before the failure stay sent.
        /// </summary>
        public Response SendStocksTransferNotification(StockTransferNotificationParameters body)
        {
            Response Response = new Response();
            // printedDoc and branchTo live outside the loops because the approver pass reads
            // whatever the last receiving-branch iteration left. With no receiving-branch users,
            // approvers get an empty "to" branch and no attachment.
            byte[] printedDoc = null;
            string branchTo = "";
            try
            {
                var easternTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

                using (AppDbContext dbContext = new AppDbContext())
                {
                    // The caller is known only through the Token header. The matched token's
                    // UserName is written to the class-level username field, which the user and
                    // approver queries below filter on.
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var callerToken = dbContext.Tokens.Where(u => u.Text == token).FirstOrDefault();
                        username = callerToken.UserName;

                    }
                    var user = dbContext.User.Where(u => u.UserName == username).FirstOrDefault();

                    // Joins approver rows to user rows on the user name so each approver carries
                    // email, full name, company and mobile number. The filter keeps active users
                    // of the caller's company who are assigned to "All Transactions". It drops the
                    // caller, so nobody is notified as approver of their own transfer.
                    var Approvers = dbContext.Approvers.Join(dbContext.User, approvers => approvers.Approver, users => users.UserName, (approvers, users) => new
                    {
                        Approver = approvers.Approver,
                        Email = users.Email,
                        Process = approvers.Process,
                        IsUserActive = users.IsActive,
                        FullName = users.Description,
                        Company = users.Company,
                        MobileNo = users.MobileNo

                    }).Where(x => x.Company == user.Company && x.Process == "All Transactions" && x.IsUserActive == true && x.Approver != username).ToList();


                    // Having no approver is treated as a setup error and aborts before the
                    // transfer is read or any message is sent.
                    if (Approvers == null || Approvers.Count == 0)
                    {
                        throw new ArgumentException("Approver for the Process All Transactions is not set.");
                    }

                    // This one settings object supplies the SMTP credentials, optional SMS
                    // settings, company name, contact details and stamp used for every message
                    // below.
                    var systemSettings = SMSEmailAndCompanyDetails(user.Company);
                    // A ResponseCode other than "1" from the settings lookup aborts with that
                    // lookup's own description as the error text.
                    if (systemSettings.Response.ResponseCode != "1")
                    {

                        throw new ArgumentException(systemSettings.Response.ResponseDesc);
                    }
                    if (systemSettings == null)
                    {

                        throw new ArgumentException("Empty SMS,Email and Company Details");
                    }
                    // SMTP details are required because every recipient gets an email. SMS
                    // settings, by contrast, are optional and checked separately before each text.
                    if (systemSettings.smtpServer == null)
                    {

                        throw new ArgumentException("Empty SMTP Server");
                    }

                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetStockTransferDetailsByRefNo", myConnection))
                        {
                            // ds is a class field, so a fresh DataSet is assigned before the fill
                            // so that rows from an earlier call are not mixed in.
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", user.Company);
                            myCommand.Parameters.AddWithValue("@ReferenceNo", body.ReferenceNo);
                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }
                            // SQAdapter is shared instance state. Pointing its SelectCommand at
                            // this command makes Fill run the stored procedure with the company
                            // and reference number just added.
                            this.SQAdapter.SelectCommand = myCommand;
                            this.SQAdapter.Fill(ds, "Data");

                            // Only row 0 is read. It carries the transfer header fields
                            // (BranchFrom, BranchFromCode, TransDate, TransferedBy, Status,
                            // DoneBy) and the ShipToDetails column. An empty result ends in the
                            // "No active users" exception, and then nobody, approvers included, is
                            // notified.
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // ShipToDetails holds either the literal "200" or a JSON document.
                                // "200" skips the receiving-branch pass but still notifies
                                // approvers; otherwise the JSON's "results" array lists the
                                // receiving users.
                                if (ds.Tables["Data"].Rows[0]["ShipToDetails"].ToString() != "200")
                                {
                                    //Receiving branch notification
                                    dynamic ShipToBranchDtls = JsonConvert.DeserializeObject(ds.Tables["Data"].Rows[0]["ShipToDetails"].ToString());

                                    // Each element is read dynamically by property name, so the
                                    // JSON must use the names Email, FullName, MobileNo, UserName
                                    // and BranchTo. An element shaped like {"FullName":"Jane
                                    // Doe","UserName":"jdoe","BranchTo":"East",...} fills one
                                    // notification.
                                    var shipToBranches = ShipToBranchDtls["results"];

                                    foreach (var shipToBranch in shipToBranches)
                                    {
                                        string ShipToEmail = shipToBranch.Email;
                                        string userFullname = shipToBranch.FullName;
                                        string mobileNo = shipToBranch.MobileNo;
                                        string shipToUserName = shipToBranch.UserName;




                                        ConfirmationURLParameters confirmationpara = new ConfirmationURLParameters();
                                        confirmationpara.ReferenceNo = body.ReferenceNo;
                                        confirmationpara.UserName = shipToUserName;
                                        confirmationpara.FirstStepTransactionName = "ConfirmationorRejection";
                                        confirmationpara.TransactionFirstName = "StocksTransfer";
                                        confirmationpara.CompanyEmail = systemSettings.CompanyEmail;
                                        confirmationpara.CompanyMobileNo = systemSettings.CompanyMobileNo;
                                        confirmationpara.OtherNames = GlobalMethod.GetFirstName(userFullname);
                                        confirmationpara.CompanyName = systemSettings.companyname;

                                        // Overwritten on every element, so after the loop branchTo
                                        // holds the last receiving user's branch, which the
                                        // approver messages then show.
                                        branchTo = shipToBranch.BranchTo;

                                        SendStocksTransferNotificationParameters notificationParameters = new SendStocksTransferNotificationParameters();
                                        notificationParameters.Email = ShipToEmail;
                                        notificationParameters.name = GlobalMethod.GetFirstName(userFullname);
                                        notificationParameters.refno = body.ReferenceNo;
                                        // The header values come from row 0 for every recipient,
                                        // so all receiving users see the same from-branch, date,
                                        // status and names.
                                        notificationParameters.from = ds.Tables["Data"].Rows[0]["BranchFrom"].ToString();
                                        notificationParameters.to = shipToBranch.BranchTo;
                                        notificationParameters.date = ds.Tables["Data"].Rows[0]["TransDate"].ToString();
                                        notificationParameters.transferedby = ds.Tables["Data"].Rows[0]["TransferedBy"].ToString();
                                        notificationParameters.status = ds.Tables["Data"].Rows[0]["Status"].ToString();
                                        notificationParameters.doneby = ds.Tables["Data"].Rows[0]["DoneBy"].ToString();
                                        notificationParameters.SMSEmailAndCompanyDetails = systemSettings;
                                        notificationParameters.systemUrl = systemurl;

                                        // The template is filled per recipient. A result of "2" is
                                        // treated as failure: email and SMS are skipped for that
                                        // user only, and the loop continues with the next one.
                                        string content = GlobalMethod.ProcessStockTransferNotification(notificationParameters, "stocksTransferReview.html");
                                        if (content != "2")
                                        {
                                            EmailCredentialParameters emailpara = new EmailCredentialParameters();
                                            emailpara.Sender = systemSettings.smtpServer.Sender;
                                            emailpara.ServerName = systemSettings.smtpServer.ServerName;
                                            emailpara.Port = systemSettings.smtpServer.Port;
                                            emailpara.Password = systemSettings.smtpServer.Password;
                                            emailpara.UserName = systemSettings.smtpServer.UserName;
                                            emailpara.CompanyName = systemSettings.companyname;



                                            // Example: BranchFrom "Central" with ReferenceNo
                                            // "ST100" gives the subject
                                            // "Central_Stocks_Transfer_ST100" and the attachment
                                            // name "StocksTransferNoteNo_ST100.pdf".
                                            var subject = ds.Tables["Data"].Rows[0]["BranchFrom"].ToString() + "_Stocks_Transfer_" + body.ReferenceNo;

                                            // The note is printed for the sending branch's code,
                                            // not the receiving one, so every recipient is sent
                                            // the same document.
                                            sharedapi.CompanyBranchDocNoParametersInSharedAPI paratoprint = new sharedapi.CompanyBranchDocNoParametersInSharedAPI()
                                            {
                                                Company = user.Company,
                                                Branch = ds.Tables["Data"].Rows[0]["BranchFromCode"].ToString(),
                                                DocNo = body.ReferenceNo
                                            };


                                            sharedapi.Service s = new sharedapi.Service();
                                            // The note is requested again for each receiving user.
                                            // Only a ResponseCode of "1" produces an attachment.
                                            sharedapi.ReportResponseInSharedAPI print = s.PrintStockTransferNote(paratoprint);
                                            if (print.ResponseCode == "1")
                                            {
                                                // The stamped result goes through
                                                // Convert.FromBase64String, so StampDocument must
                                                // return Base64 text. A FormatException here ends
                                                // the whole method in the catch.
                                                printedDoc = Convert.FromBase64String(StampDocument(print.byteArray, systemSettings.stamp, systemSettings.companyname));
                                            }
                                            else
                                            {
                                                // Resetting to null sends this email without an
                                                // attachment. It also leaves approvers without one
                                                // when this was the last receiving user.
                                                printedDoc = null;
                                            }
                                            // The email goes out before the SMS. An exception from
                                            // SendEmail therefore skips this user's SMS, every
                                            // later recipient and the whole approver pass.
                                            GlobalMethod.SendEmail(emailpara, subject, content, notificationParameters.Email, printedDoc, "StocksTransferNoteNo_" + body.ReferenceNo + ".pdf");
                                            // SMS is optional: with no SMS settings only the email
                                            // is sent, and no error is raised.
                                            if (systemSettings.SMSSettings != null)
                                            {
                                                smslist smslist = new smslist();

                                                smslist.SMsAPIKey = systemSettings.SMSSettings.APIKey;
                                                smslist.SMsSenderID = systemSettings.SMSSettings.SenderID;
                                                smslist.SMsUserName = systemSettings.SMSSettings.UserName;
                                                smslist.SMSText = "Stocks transfer of reference no. " + body.ReferenceNo + " from " + ds.Tables["Data"].Rows[0]["BranchFrom"].ToString() + " branch  is awating your confirmation. Please access email " + MaskEmail(notificationParameters.Email) + " to proceed.";
                                                smslist.SMSURL = systemSettings.SMSSettings.SMSURL;
                                                smslist.MobileNo = GeneratePhoneNumber(mobileNo);
                                                smslist.MemberName = "undefined";

                                                SMSHandler sms = new SMSHandler();
                                                sms.sendsms(smslist);


                                            }

                                        }

                                    }
                                }



                                //Management

                                foreach (var Approver in Approvers)
                                {

                                    // Approvers get the management template with the same header
                                    // values and the branchTo left by the receiving pass.
                                    // transactionsConfirmationUrl is set empty, and unlike the
                                    // receiving pass, systemUrl is not filled in.
                                    SendStocksTransferNotificationParameters notificationParameters = new SendStocksTransferNotificationParameters();
                                    notificationParameters.Email = Approver.Email;
                                    notificationParameters.name = GlobalMethod.GetFirstName(Approver.FullName);
                                    notificationParameters.refno = body.ReferenceNo;
                                    notificationParameters.from = ds.Tables["Data"].Rows[0]["BranchFrom"].ToString();
                                    notificationParameters.to = branchTo;
                                    notificationParameters.date = ds.Tables["Data"].Rows[0]["TransDate"].ToString();
                                    notificationParameters.transferedby = ds.Tables["Data"].Rows[0]["TransferedBy"].ToString();
                                    notificationParameters.status = ds.Tables["Data"].Rows[0]["Status"].ToString();
                                    notificationParameters.doneby = ds.Tables["Data"].Rows[0]["DoneBy"].ToString();
                                    notificationParameters.SMSEmailAndCompanyDetails = systemSettings;
                                    notificationParameters.transactionsConfirmationUrl = "";

                                    // The same "2" rule applies: a template failure skips that
                                    // approver's email and SMS and moves on to the next approver.
                                    string content = GlobalMethod.ProcessStockTransferNotificationToManagement(notificationParameters, "stocksTransferReviewToManagement.html");
                                    if (content != "2")
                                    {
                                        EmailCredentialParameters emailpara = new EmailCredentialParameters();
                                        emailpara.Sender = systemSettings.smtpServer.Sender;
                                        emailpara.ServerName = systemSettings.smtpServer.ServerName;
                                        emailpara.Port = systemSettings.smtpServer.Port;
                                        emailpara.Password = systemSettings.smtpServer.Password;
                                        emailpara.UserName = systemSettings.smtpServer.UserName;
                                        emailpara.CompanyName = systemSettings.companyname;



                                        var subject = ds.Tables["Data"].Rows[0]["BranchFrom"].ToString() + "_Stocks_Transfer_" + body.ReferenceNo;
                                        // The attachment is whatever printedDoc the receiving pass
                                        // left, printed once per receiving user. It is null when
                                        // ShipToDetails was "200", the results were empty or the
                                        // last print failed.
                                        GlobalMethod.SendEmail(emailpara, subject, content, notificationParameters.Email, printedDoc, "StocksTransferNoteNo_" + body.ReferenceNo + ".pdf");

                                        if (systemSettings.SMSSettings != null)
                                        {
                                            smslist smslist = new smslist();

                                            smslist.SMsAPIKey = systemSettings.SMSSettings.APIKey;
                                            smslist.SMsSenderID = systemSettings.SMSSettings.SenderID;
                                            smslist.SMsUserName = systemSettings.SMSSettings.UserName;
                                            // Example: reference "ST100" from "Central" to "East"
                                            // yields "Stocks transfer of reference no. ST100 from
                                            // Central branch to East branch  is awaiting a
                                            // confirmation from the receiver...".
                                            smslist.SMSText = "Stocks transfer of reference no. " + body.ReferenceNo + " from " + ds.Tables["Data"].Rows[0]["BranchFrom"].ToString() + " branch to " + branchTo + " branch  is awaiting a confirmation from the receiver. Please ensure the process is completed.";
                                            smslist.SMSURL = systemSettings.SMSSettings.SMSURL;
                                            smslist.MobileNo = GeneratePhoneNumber(Approver.MobileNo);
                                            smslist.MemberName = "undefined";

                                            SMSHandler sms = new SMSHandler();
                                            sms.sendsms(smslist);


                                        }


                                    }

                                }


                            }
                            else
                            {
                                // Raised when the procedure returns no rows for this company and
                                // reference number.
                                throw new ArgumentException("No active users  in the transfer branch.");
                            }
                        }
                    }

                    // Reached only after both passes. Skipped recipients (template result "2") do
                    // not change this result, so "1" does not mean every message was sent.
                    Response.ResponseCode = "1";
                    Response.ResponseDesc = SuccessMessage;
                }
            }
            catch (Exception ex)
            {
                GlobalMethod.LogError("SendOTP", ex.Message);
                // Every exception is mapped to "200" with its message, so callers must check
                // ResponseCode; nothing is rethrown.
                Response.ResponseCode = "200";
                Response.ResponseDesc = ex.Message;

            }

            return Response;
        }



        public Response GetStockTransfersPerItem(StockTransfersPerItemParameters body)
        {
            Response Response = new Response();
            // This local username shadows the class-level field, so the lookup here depends only
            // on this request's Token header.
            string username = "";
            string desc;


            try
            {


                using (AppDbContext dbContext = new AppDbContext())
                {

                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        // SingleOrDefault throws if more than one token row matches the header.
                        // The catch then reports that as "200".
                        Token callerToken = dbContext.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = callerToken.UserName;
                    }

                    var user = dbContext.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetStockTransfersPerItem", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", user.Company);
                            myCommand.Parameters.AddWithValue("@Branch", body.Branch);
                            myCommand.Parameters.AddWithValue("@ItemCode", body.PartNumber);
                            // Convert.ToDateTime parses with the server's current culture, so
                            // day/month order follows that culture. An unparseable value throws
                            // before the query runs.
                            myCommand.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(body.DateFrom));
                            myCommand.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(body.DateTo));
                            // CommandTimeout is measured in seconds, so this lets the procedure
                            // run far past the 30-second default before the command is cancelled.
                            myCommand.CommandTimeout = 600000000;
                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }
                            this.SQAdapter.SelectCommand = myCommand;

                            this.SQAdapter.Fill(ds, "Data");
                            Response.ResponseCode = "1";
                            // Serializing a DataTable produces an array with one object per row,
                            // keyed by column name. No matching rows gives "[]" with code "1".
                            Response.ResponseDesc = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables["Data"]);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                LogError("GetStockTransfersPerItem", ex.Message);
                Response.ResponseCode = "200";
                Response.ResponseDesc = ex.Message;
            }
            // The activity entry is written after the try/catch, so it is recorded for successful
            // and failed loads alike.
            desc = "Loading StockTransfers Per Item";
            AddActivityLogByNameOnly(desc);
            return Response;
        }


    }
}
