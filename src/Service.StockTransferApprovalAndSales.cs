/*
 * Serves stock and sales requests for the caller's company: an item's ledger across branches,
 * saving a received stock transfer, notifying people once a transfer is decided, listing sales
 * lines and fetching point-of-sale dropdown data. Each method first maps the request's "Token"
 * header to a row in Tokens, then to a User whose Company scopes every stored procedure it calls.
 * Results pass through the class-level DataSet ds and adapter SQAdapter, which every method here
 * except LoadSales reassigns, and two methods write the class-level username. Errors are caught,
 * logged and returned as code "200" with the message, while "1" marks success; LoadSales returns
 * null instead.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IdentityModel.Tokens;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Timers;
using System.Web;
using System.Web.Script.Serialization;
using iTextSharp.text;
using iTextSharp.text.exceptions;
using iTextSharp.text.pdf;
using BradaBex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BradaBex
{
    public partial class Service : IService
    {

        /// <summary>
        /// Returns the stock movement rows for one item over a date range as a JSON array string in
        /// ResponseDesc. Paragm1 must be a JSON object with ItemCode, DateFrom and DateTo; a
        /// missing key makes the indexer return null and the following ToString throws, which lands
        /// in the catch as code "200".
        /// </summary>
        public Response GetItemsLedgerPerItemAndAllBranches(GeneralParameters body)
        {
            Response res = new Response();
            string username = "";
            try
            {
                // JObject.Parse throws on text that is not a JSON object, so malformed input goes
                // straight to the catch.
                var jobDetails = JObject.Parse(body.Paragm1);
                if (jobDetails == null)
                {
                    throw new ArgumentException("Empty parameters");
                }


                using (var context = new AppDbContext())
                {
                    // Without a Token header username stays empty and the lookup below searches
                    // for a user named ""; if none exists user is null and reading user.Company
                    // throws, which the catch reports.
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        // SingleOrDefault throws if two token rows share the same text and yields
                        // null when none match; a null tok then fails on UserName and the request
                        // ends in the catch.
                        Token tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();



                    // This method reuses the class-level SQConnection and SQCommand rather than
                    // its own connection; the connection string from ConnHandler is only assigned
                    // while the connection is closed, since ADO.NET does not allow changing it on
                    // an open connection.
                    if (SQConnection.State == System.Data.ConnectionState.Closed)
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }

                    if (SQConnection.State == System.Data.ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }

                    ds = new DataSet("Data");
                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    SQCommand.CommandText = "spGetStockBalanceRetailPerItemAndAllBranches";
                    // Clearing is needed because SQCommand is shared and may still hold parameters
                    // from whichever call used it last.
                    SQCommand.Parameters.Clear();
                    SQCommand.Parameters.Add("@Company", System.Data.SqlDbType.NVarChar).Value = user.Company;
                    SQCommand.Parameters.Add("@ItemCode", System.Data.SqlDbType.NVarChar).Value = jobDetails["ItemCode"].ToString();
                    // Convert.ToDateTime parses with the current culture, so the date strings must
                    // be in a form the server culture reads; SqlDbType.Date keeps only the day
                    // part.
                    SQCommand.Parameters.Add("@FromDate", System.Data.SqlDbType.Date).Value = Convert.ToDateTime(jobDetails["DateFrom"].ToString());
                    SQCommand.Parameters.Add("@ToDate", System.Data.SqlDbType.Date).Value = Convert.ToDateTime(jobDetails["DateTo"].ToString());
                   

                    SQCommand.CommandTimeout = 600000000;
                    if (SQConnection.State == System.Data.ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }
                    SQAdapter.SelectCommand = SQCommand;
                    // Fill places the procedure's first result set in the "Data" table of the
                    // fresh DataSet; any further result sets would become extra tables that are
                    // not read here.
                    SQAdapter.Fill(ds, "Data");
                  

                    // Success is reported even when the table is empty, in which case the
                    // serialized text is an empty JSON array "[]".
                    res.ResponseCode = "1";
                    res.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);
                }
            }

            catch (Exception ex)
            {
                // The error is logged under the label ItemsLedger and the caller gets code "200"
                // with the exception message.
                LogError("ItemsLedger", ex.Message);
                res.ResponseCode = "200";
                res.ResponseDesc = ex.Message;
            }

            return res;
        }

        /// <summary>
        /// Saves a received stock transfer through spSaveStocksTransferReceivingJson and passes the
        /// procedure's own ResponseCode and ResponseDesc back to the caller. Paragm1 must hold
        /// ReferenceNo, Data, Comments, ApprovalStatus and DateDone; a missing key throws and is
        /// reported as code "200".
        /// </summary>
        public Response AddStocksTransferReceivingJson(GeneralParameters body)
        {
            Response res = new Response();
            string username = "";
            try
            {
                var jobDetails = JObject.Parse(body.Paragm1);
                if (jobDetails == null)
                {
                    throw new ArgumentException("Empty parameters");
                }


                using (var context = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();




                    // A dedicated connection from the conStr setting is opened and closed by the
                    // using blocks, while the class-level adapter is only borrowed to run the
                    // fill.
                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spSaveStocksTransferReceivingJson", con))
                        {
                            ds = new DataSet("Data");

                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@ReferenceNo", jobDetails["ReferenceNo"].ToString());
                            // ToString on a JToken that is an array or object yields its indented
                            // JSON text, which is what the procedure receives as @Data; a plain
                            // string value arrives without quotes.
                            cmd.Parameters.AddWithValue("@Data", jobDetails["Data"].ToString());
                            cmd.Parameters.AddWithValue("@DoneBy", username);
                            // The client's Comments field is stored as the correction description,
                            // and the resolved username is recorded as the person who did the
                            // receiving.
                            cmd.Parameters.AddWithValue("@CorrectionDescription", jobDetails["Comments"].ToString());
                            cmd.Parameters.AddWithValue("@ApprovalStatus", jobDetails["ApprovalStatus"].ToString());
                            cmd.Parameters.AddWithValue("@DateDone", Convert.ToDateTime(jobDetails["DateDone"].ToString()));
                            cmd.CommandTimeout = 600000000;
                            if (con.State == System.Data.ConnectionState.Closed)
                            {
                                con.Open();
                            }
                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");
                            // The procedure is expected to return one status row; only the first
                            // row's ResponseCode and ResponseDesc are read, and an empty result is
                            // reported as a generic "Error" with code "200".
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                res.ResponseCode = ds.Tables["Data"].Rows[0]["ResponseCode"].ToString();
                                res.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                            }
                            else
                            {
                                res.ResponseCode = "200";
                                res.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LogError("AddStocksTransferReceivingJson", ex.Message);
                res.ResponseCode = "200";
                res.ResponseDesc = ex.Message;

                // Returning here means the activity log below is written only when no exception
                // occurred, which includes the case where the procedure itself reported a failure
                // code.
                return res;
            }
            string activity = "Adding Stocks Transfer Receiving";
            AddActivityLogByNameOnly(activity);
            return res;
        }

        /// <summary>
        /// Tells the transfer's initiator and the company's other "All Transactions" approvers how
        /// a stock transfer was decided, by email with the stamped transfer note attached and by
        /// SMS when SMS settings exist. It reads the transfer through
        /// spGetStockTransferDetailsByRefNo and builds every message from the first returned row.
        /// </summary>
        public Response SendStocksTransferNotificationAfterApproval(BradaBex.Models.StockTransferNotificationParameters body)
        {
            Response response = new Response();
            Byte[] bytes = null;
            String approvalstatus = "";
            String message = "";

            try
            {
                TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);



                using (var context = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        // FirstOrDefault does not throw on duplicate token rows, unlike the
                        // SingleOrDefault lookups elsewhere in this class; a missing token still
                        // leaves tok null. The name is written to the class-level username, not a
                        // local.
                        Token tok = context.Tokens.Where(u => u.Text == token).FirstOrDefault();
                        username = tok.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).FirstOrDefault();
                    // The join pairs each Approvers row with the User whose UserName equals its
                    // Approver, carrying the contact details needed for email and SMS; it stays a
                    // query until filtered and listed below.
                    var approvers = context.Approvers
                              .Join(context.User,
                                    approvers => approvers.Approver,
                                    users => users.UserName,
                                    (approvers, users) => new
                                    {
                                        Approver = approvers.Approver,
                                        Email = users.Email,
                                        Process = approvers.Process,
                                        IsActive = users.IsActive,
                                        Description = users.Description,
                                        Company= users.Company,
                                        MobileNo= users.MobileNo
                                    });

                    // The caller is excluded from the recipients, so a company whose only active
                    // "All Transactions" approver is the caller fails with the "not set" message.
                    // Example: approvers A and B are active and the caller is A, so only B is
                    // notified.
                    var approvalmanagement = approvers.Where(x => x.Company == user.Company && x.Process == "All Transactions" && x.IsActive == true && x.Approver != username).ToList();

                    if (approvalmanagement == null || approvalmanagement.Count == 0)
                    {
                        throw new ArgumentException("Approver for the Process All Transactions is not set.");
                    }
                    // Sender credentials and the company name for every email come from this
                    // lookup; a response code other than "1" aborts with the lookup's own
                    // description.
                    BradaBex.Models.SMSEmailAndCompanyDetailsResponse smssettings = SMSEmailAndCompanyDetails(user.Company);

                    if (smssettings.Response.ResponseCode != "1")
                    {
                        throw new ArgumentException(smssettings.Response.ResponseDesc);
                    }
                    if (smssettings == null)
                    {
                        throw new ArgumentException("Empty SMS,Email and Company Details");
                    }
                    if (smssettings.smtpServer == null)
                    {
                        throw new ArgumentException("Empty SMTP Server");
                    }
                    // One credentials object is built here and reused for the initiator's email
                    // and every approver's email in this call.
                    BradaBex.Models.EmailCredentialParameters emailobj = new BradaBex.Models.EmailCredentialParameters();
                    emailobj.Sender = smssettings.smtpServer.Sender;
                    emailobj.ServerName = smssettings.smtpServer.ServerName;
                    emailobj.Port = smssettings.smtpServer.Port;
                    emailobj.Password = smssettings.smtpServer.Password;
                    emailobj.UserName = smssettings.smtpServer.UserName;
                    emailobj.CompanyName = smssettings.companyname;
                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spGetStockTransferDetailsByRefNo", con))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@ReferenceNo", body.ReferenceNo);

                            if (con.State == System.Data.ConnectionState.Closed)
                            {
                                con.Open();
                            }
                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // Only a Status of exactly "Active" counts as approved for the
                                // subject; any other value gives "Rejected". Example: BranchTo
                                // "Central", Status "Active" and reference "ST-7" give the subject
                                // "Central_StocksTransfer_Approved#ST-7".
                                if (ds.Tables["Data"].Rows[0]["Status"].ToString() == "Active")
                                {
                                    approvalstatus = "Approved";
                                }
                                else
                                {
                                    approvalstatus = "Rejected";
                                }
                                string subject = ds.Tables["Data"].Rows[0]["BranchTo"].ToString() + "_StocksTransfer_" + approvalstatus + "#" + body.ReferenceNo;
                                BradaBex.Models.SendStocksTransferNotificationParameters mailbody = new BradaBex.Models.SendStocksTransferNotificationParameters();
                                mailbody.Email = ds.Tables["Data"].Rows[0]["InitiatorEmail"].ToString();
                                mailbody.name = GlobalMethod.GetFirstName(ds.Tables["Data"].Rows[0]["InitiatorFullName"].ToString());
                                mailbody.refno = body.ReferenceNo;
                                mailbody.from = ds.Tables["Data"].Rows[0]["BranchFrom"].ToString();
                                mailbody.to = ds.Tables["Data"].Rows[0]["BranchTo"].ToString();
                                mailbody.date = ds.Tables["Data"].Rows[0]["TransDate"].ToString();
                                mailbody.transferedby = ds.Tables["Data"].Rows[0]["TransferedBy"].ToString();
                                mailbody.status = ds.Tables["Data"].Rows[0]["Status"].ToString();
                                mailbody.doneby = ds.Tables["Data"].Rows[0]["DoneBy"].ToString();
                                mailbody.SMSEmailAndCompanyDetails = smssettings;
                                mailbody.transactionsConfirmationUrl = systemurl;
                                mailbody.reason = ds.Tables["Data"].Rows[0]["Reason"].ToString();
                                string emailbodystring = "";
                                // The initiator's wording and template are picked from Reason
                                // rather than Status: an empty Reason yields the approval text and
                                // template, any non-empty Reason the rejection text with that
                                // reason quoted.
                                if (ds.Tables["Data"].Rows[0]["Reason"].ToString() == "")//approved
                                {
                                    // The SMS text shows the initiator's email only in the form
                                    // returned by MaskEmail.
                                    message = "Stocks transfer with reference number " + body.ReferenceNo + " from " + ds.Tables["Data"].Rows[0]["BranchFrom"].ToString() + " branch to " + ds.Tables["Data"].Rows[0]["BranchTo"].ToString() + " branch has been approved. Please access your email " + MaskEmail(ds.Tables["Data"].Rows[0]["InitiatorEmail"].ToString()) + " or System to view the statuses of the received items.";
                                    emailbodystring = GlobalMethod.ProcessStocksTransferNotificationToInitiatorOnApproval(mailbody, "StocksTransferToInitiatorOnApproval.html");
                                }
                                else//rejected
                                {
                                    message = "Stocks transfer with reference number " + body.ReferenceNo + " from " + ds.Tables["Data"].Rows[0]["BranchFrom"].ToString() + " branch to " + ds.Tables["Data"].Rows[0]["BranchTo"].ToString() + " branch has been rejected with comments that: " + ds.Tables["Data"].Rows[0]["Reason"].ToString() + ". Please access your email " + MaskEmail(ds.Tables["Data"].Rows[0]["InitiatorEmail"].ToString()) + " or System to view the statuses of the received items.";
                                    emailbodystring = GlobalMethod.ProcessStocksTransferNotificationToInitiatorOnApproval(mailbody, "StocksTransferToInitiatorOnRejection.html");
                                }

                                // The note is printed for the initiator's email and the approvers'.
                                // A template result of "2" is treated as no body. The initiator
                                // email is then skipped, but the initiator SMS below is still
                                // sent.
                                {
                                    // The note is printed for the branch the stock left,
                                    // identified by BranchFromCode, with the reference number as
                                    // the document number.
                                    BradaBex.sharedapi.CompanyBranchDocNoParametersInSharedAPI document = new BradaBex.sharedapi.CompanyBranchDocNoParametersInSharedAPI();
                                    document.Company = user.Company;
                                    document.Branch = ds.Tables["Data"].Rows[0]["BranchFromCode"].ToString();
                                    document.DocNo = body.ReferenceNo;
                                    BradaBex.sharedapi.Service sharedmethod = new BradaBex.sharedapi.Service();
                                    // StampDocument takes the returned byteArray with the company
                                    // stamp and name and yields base64 text, decoded here into the
                                    // PDF bytes; when printing fails bytes is null and the emails
                                    // are still sent with null passed as the attachment.
                                    BradaBex.sharedapi.ReportResponseInSharedAPI pdf = sharedmethod.PrintStockTransferNote(document);
                                    if (pdf.ResponseCode == "1")
                                    {
                                        bytes = Convert.FromBase64String(StampDocument(pdf.byteArray, smssettings.stamp,smssettings.companyname));
                                    }
                                    else
                                    {
                                        bytes = null;
                                    }
                                    if (emailbodystring != "2")
                                    {
                                        GlobalMethod.SendEmail(emailobj, subject, emailbodystring, mailbody.Email, bytes, "StocksTransferNoteNo_" + body.ReferenceNo + ".pdf");
                                    }
                                }

                                // The initiator SMS reuses the message chosen above and is sent
                                // only when the company has SMS settings; the mobile number first
                                // goes through GeneratePhoneNumber.
                                if (smssettings.SMSSettings != null)
                                {
                                    BradaBex.Models.smslist obj = new BradaBex.Models.smslist();
                                    obj.SMsAPIKey = smssettings.SMSSettings.APIKey;
                                    obj.SMsSenderID = smssettings.SMSSettings.SenderID;
                                    obj.SMsUserName = smssettings.SMSSettings.UserName;
                                    obj.SMSText = message;
                                    obj.SMSURL = smssettings.SMSSettings.SMSURL;
                                    obj.MobileNo = GeneratePhoneNumber(ds.Tables["Data"].Rows[0]["InitiatorMobileNo"].ToString());
                                    obj.MemberName = "undefined";
                                    SMSHandler sms = new SMSHandler();
                                    sms.sendsms(obj);
                                }
                                // Each approver gets an email built from the same transfer row but
                                // addressed by their own first name, with the same subject, SMS
                                // text and attachment as the initiator.
                                foreach (var approver in approvalmanagement)
                                {
                                    BradaBex.Models.SendStocksTransferNotificationParameters mailbodynew = new BradaBex.Models.SendStocksTransferNotificationParameters();
                                    mailbodynew.Email = approver.Email;
                                    mailbodynew.name = GlobalMethod.GetFirstName(approver.Description);
                                    mailbodynew.refno = body.ReferenceNo;
                                    mailbodynew.from = ds.Tables["Data"].Rows[0]["BranchFrom"].ToString();
                                    mailbodynew.to = ds.Tables["Data"].Rows[0]["BranchTo"].ToString();
                                    mailbodynew.date = ds.Tables["Data"].Rows[0]["TransDate"].ToString();
                                    mailbodynew.transferedby = ds.Tables["Data"].Rows[0]["TransferedBy"].ToString();
                                    mailbodynew.status = ds.Tables["Data"].Rows[0]["Status"].ToString();
                                    mailbodynew.doneby = ds.Tables["Data"].Rows[0]["DoneBy"].ToString();
                                    mailbodynew.SMSEmailAndCompanyDetails = smssettings;
                                    mailbodynew.transactionsConfirmationUrl = systemurl;
                                    mailbodynew.reason = ds.Tables["Data"].Rows[0]["Reason"].ToString();
                                    // Management's template depends on a Status of exactly
                                    // "returned", separate from the "Active" check for the subject
                                    // and the Reason check for the initiator. Example: Status
                                    // "Active", or any value other than "returned", picks the
                                    // approval template.
                                    if (ds.Tables["Data"].Rows[0]["Status"].ToString() == "returned")
                                    {
                                        emailbodystring = GlobalMethod.ProcessStocksTransferNotificationToManagementOnApproval(mailbodynew, "stocksTransferRejectionToManagement.html");
                                    }
                                    else
                                    {
                                        emailbodystring = GlobalMethod.ProcessStocksTransferNotificationToManagementOnApproval(mailbodynew, "stocksTransferApprovalToManagement.html");
                                    }

                                    // For an approver whose template yields "2", neither the email
                                    // nor the SMS is sent.
                                    if (emailbodystring != "2")
                                    {

                                        GlobalMethod.SendEmail(emailobj, subject, emailbodystring, mailbodynew.Email, bytes, "StocksTransferNoteNo_" + body.ReferenceNo + ".pdf");
                                        if (smssettings.SMSSettings != null)
                                        {
                                            BradaBex.Models.smslist obj = new BradaBex.Models.smslist();
                                            obj.SMsAPIKey = smssettings.SMSSettings.APIKey;
                                            obj.SMsSenderID = smssettings.SMSSettings.SenderID;
                                            obj.SMsUserName = smssettings.SMSSettings.UserName;
                                            obj.SMSText = message;
                                            obj.SMSURL = smssettings.SMSSettings.SMSURL;
                                            obj.MobileNo = GeneratePhoneNumber(approver.MobileNo);
                                            obj.MemberName = "undefined";
                                            SMSHandler sms = new SMSHandler();
                                            sms.sendsms(obj);
                                        }
                                    }

                                }

                            }
                            else
                            {
                                // Reached when the reference number returns no rows for the
                                // caller's company; nothing has been sent at that point.
                                throw new ArgumentException("No active users  in the transfer branch.");
                            }

                        }
                    }
                    // Success is returned once the loops finish; the return values of SendEmail
                    // and sendsms are not read, so only a thrown exception changes the outcome.
                    response.ResponseCode = "1";
                    response.ResponseDesc = this.SuccessMessage;

                }
            }

            catch (Exception ex)
            {
                // The error is logged through GlobalMethod under the label shown, and the message
                // reaches the caller as code "200".
                GlobalMethod.LogError("SendOTP", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;


            }

            return response;



        }

        public List<SalesList> LoadSales(GetSalesParameters body)
        {
            List<SalesList> items = new List<SalesList>();

            string username = "";
            try
            {
                using (var context = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();




                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spGetSalesDetailsRetail", con))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@Branch", body.Branch);
                            // FromDate and ToDate are parsed with the current culture; an
                            // unparsable or null value throws and the method returns null.
                            cmd.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(body.FromDate));
                            cmd.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(body.ToDate));
                            cmd.Parameters.AddWithValue("@UserID", username);

                            cmd.CommandTimeout = 600000000;
                            if (con.State == System.Data.ConnectionState.Closed)
                            {
                                con.Open();
                            }




                            // Rows are streamed with a data reader into SalesList objects one at a
                            // time until Read returns false.
                            SqlDataReader reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                BradaBex.Models.SalesList itemsdetails = new BradaBex.Models.SalesList();
                                itemsdetails.Customer = reader["Customer"].ToString();
                                itemsdetails.CustomerName = reader["CustomerName"].ToString();
                                itemsdetails.ReceiptNo = reader["ReceiptNo"].ToString();
                                itemsdetails.ItemCode = reader["ItemCode"].ToString();
                                itemsdetails.ItemDescription = reader["ItemDescription"].ToString();
                                // Numeric and flag columns go through Convert, so a DBNull in
                                // Quantity, the money columns or the View and Delete flags throws
                                // and the whole call returns null; text columns turn DBNull into
                                // empty strings instead.
                                itemsdetails.Quantity = Convert.ToSingle(reader["Quantity"]);
                                itemsdetails.SellingPrice = Convert.ToDecimal(reader["SellingPrice"]);
                                itemsdetails.TotalSale = Convert.ToDecimal(reader["TotalSale"]);
                                itemsdetails.ItemCategory = reader["ItemCategory"].ToString();
                                itemsdetails.PartNumber = reader["PartNumber"].ToString();
                                // TransDate is parsed from its string form and reformatted as day,
                                // abbreviated month name and four-digit year, both steps using the
                                // current culture.
                                itemsdetails.TransDate = Convert.ToDateTime(reader["TransDate"].ToString()).ToString("dd-MMM-yyyy");
                                itemsdetails.SaleType = reader["SaleType"].ToString();
                                itemsdetails.SpotDiscount = Convert.ToDecimal(reader["SpotDiscount"]);
                                itemsdetails.Staff = reader["Staff"].ToString();
                                itemsdetails.Tax = Convert.ToDecimal(reader["Tax"]);
                                itemsdetails.TotalLessTax = Convert.ToDecimal(reader["TotalLessTax"]);
                                itemsdetails.UOM = reader["UOM"].ToString();
                                itemsdetails.Company = reader["Company"].ToString();
                                itemsdetails.Category = reader["Category"].ToString();
                                itemsdetails.ViewCompany = Convert.ToBoolean(reader["ViewCompany"]);
                                itemsdetails.ViewPartNumber = Convert.ToBoolean(reader["ViewPartNumber"]);
                                itemsdetails.DeleteSales = Convert.ToBoolean(reader["DeleteSales"]);
                                items.Add(itemsdetails);

                            }



                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("GetSales", ex.Message);

                // A null result marks a failure, while an empty list means the query ran but
                // matched no rows.
                return null;
            }

            return items;
        }
        /// <summary>
        /// Fetches the caller's company data for point-of-sale dropdowns from
        /// spGetDropdownValuesPOS. It takes no body, so the caller comes only from the Token
        /// header, stored in the class-level username.
        /// </summary>
        public POSDropdownsResponse GetPOSDropdownValues()
        {
            POSDropdownsResponse res = new POSDropdownsResponse();
            try
            {
                using (var context = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();
                    
                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spGetDropdownValuesPOS", con))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.CommandTimeout = 600000000;
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            if (con.State == System.Data.ConnectionState.Closed)
                            {
                                con.Open();
                            }
                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");
                            
                            // The procedure reports its own outcome in the first row: "1" passes
                            // the bankaccounts column through unchanged as text, any other code
                            // returns its ResponseDesc, and no row at all gives a generic "Error".
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                if(ds.Tables["Data"].Rows[0]["ResponseCode"].ToString()=="1")
                                {
                                    res.ResponseCode = "1";
                                    res.ResponseDesc = this.SuccessMessage;
                                    res.bankaccounts = ds.Tables["Data"].Rows[0]["bankaccounts"].ToString();
                                }
                                else
                                {
                                    res.ResponseCode = "200";
                                    res.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                                }

                            }
                            else
                            {
                                res.ResponseCode = "200";
                                res.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               
                // Any failure, including a missing or unknown token, is returned as code "200"
                // with the exception text and also logged.
                res.ResponseCode = "200";
                res.ResponseDesc = ex.Message;
                LogError("GetPOSDropdownValues", ex.Message);
                
            }

            return res;

        }
    }






}
