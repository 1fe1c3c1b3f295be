/*
 * Service operations for invoice review notices, customers, sale returns and purchases. Every
 * operation first maps the request's Token header through Tokens to a user name and then to a User
 * row, whose Company scopes the query. Data work then goes through stored procedures on the conStr
 * connection, either filled into the ds data set with SQAdapter or read with a data reader.
 * Replies use Response with ResponseCode "1" for success and "200" for failure, the failure
 * carrying the error text. Exceptions are logged and turned into such a reply rather than thrown.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Web;
using System.Web.Util;
using System.Web.Caching;
using System.Web.Script.Serialization;
using Newtonsoft.Json;


using System.ServiceModel.Web;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Diagnostics;
using System.Web.UI.WebControls;


using BradaBex.Models;
using Newtonsoft.Json.Linq;
using BradaBex.sharedapi;
using BradaBex.Models.Sales;



using System.IdentityModel.Tokens.Jwt;


namespace BradaBex
{
    public partial class Service : IService
    {
        #region 1.VEHICLER RECORDS


        #region delivery notification methods.
        /// <summary>
        /// Notifies every other active "Invoice Reviewal" approver of the sender's company that
        /// invoice body.ReceiptNo awaits review. Each gets an email with the stamped invoice PDF
        /// and, when SMS is configured, a text. Setup failures, such as no approvers, no invoice or
        /// no SMTP details, throw before anyone is notified. A failed confirmation link throws
        /// mid-loop, so earlier approvers have already been notified. For example, with three
        /// approvers and a failing link for the second, the first is emailed, the third is not, and
        /// the reply is "200" with the link's error.
        /// </summary>
        public Response SendInvoiceCycleNotification(SalesReceiptParameters body)
        {
            Response response = new Response();
            // Declared outside the loop but set again for every approver in both branches, so one
            // approver's PDF never carries over to the next.
            byte[] byteArrayBytes = null;
            string username = "";

            try
            {
                DateTime timefiles = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

                using (var context = new AppDbContext())
                {
                    // The caller is the user who owns this token; every following lookup is scoped
                    // to that user's company.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];


                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).FirstOrDefault();
                        username = tok.UserName;
                    }


                    // This row's Company scopes the approvers, the invoice and the SMTP and SMS
                    // settings.
                    var userDetails = context.User.Where(u => u.UserName == username).FirstOrDefault();

                    //Search for the Default Approver in the Approver table who the same company and Process =   Invoice Reviewal [DELIVERY NOTE] and is still in the Company and he is active.

                    var approverList = context.Approvers.Join(context.User,
                         approvers => approvers.Approver,
                         users => users.UserName, (approvers, users) => new
                         {
                             Approver = approvers.Approver,
                             Email = users.Email,
                             Process = approvers.Process,
                             IsUserActive = users.IsActive,
                             FullName = users.Description,

                             Company = users.Company,
                             MobileNo = users.MobileNo,

                         }).Where(x => x.Company == userDetails.Company && x.Process ==  "Invoice Reviewal" && x.IsUserActive == true && x.Approver != username).ToList();



                    // The join pairs Approvers.Approver with User.UserName. IsActive must be
                    // exactly true, so null counts as inactive, and the sender is left out even if
                    // registered as an approver. No match at all stops the whole notification.
                    if (approverList == null || approverList.Count == 0)
                    {
                        throw new ArgumentException("Approver for the Process Invoice Reviewal is not set.");
                    }

                    // The receipt number in the body is matched to Cycles.DocNo within the
                    // sender's company; the notice itself then shows the row's InvoiceNo.
                    var invoiceDetails = context.Cycles.Where(u => u.DocNo == body.ReceiptNo && u.Company == userDetails.Company).FirstOrDefault();

                    if (invoiceDetails == null)
                    {
                        throw new ArgumentException("Invoice records do not exist");
                    }


                    //Getting SMS,Email details
                    SMSEmailAndCompanyDetailsResponse companyDetails = SMSEmailAndCompanyDetails(userDetails.Company);

                    // The details object gathers company name, email, mobile, stamp, SMTP server
                    // and SMS settings for reuse with every approver; a ResponseCode other than
                    // "1" aborts with its description.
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



                    // Each approver gets a personal confirmation link, email and optional text;
                    // nothing is rolled back if a later approver fails.
                    foreach (var approver in approverList)
                    {
                        // ReferenceNo is the invoice number, while the PDF below is printed by
                        // DocNo, so the link and the attachment name the same invoice through
                        // different keys.
                        ConfirmationURLParameters urlPars = new ConfirmationURLParameters
                        {
                            ReferenceNo = invoiceDetails.InvoiceNo,
                            UserName = approver.Approver,
                            FirstStepTransactionName = "ConfirmationOrReturn",
                            TransactionFirstName = "Invoice",
                            CompanyEmail = companyDetails.CompanyEmail,
                            CompanyMobileNo = companyDetails.CompanyMobileNo,
                            OtherNames = GlobalMethod.GetFirstName(approver.FullName),
                            CompanyName = companyDetails.companyname
                        };

                        // On success ResponseDesc carries the link itself, which is passed on as
                        // transactionsConfirmationUrl.
                        Response respURL = ConfirmationURL(urlPars);

                        if (respURL.ResponseCode != "1")
                        {
                            throw new ArgumentException(respURL.ResponseDesc);
                        }

                        // Everything the email template needs: the approver's address and name,
                        // invoice number, date formatted dd/MMM/yyyy, customer name, ID and PIN
                        // numbers, company details and the link.
                        SendInvoiceCycleNotificationParameters notificationParameters = new SendInvoiceCycleNotificationParameters
                        {
                            Email = approver.Email,
                            name = approver.FullName,
                            invoiceno = invoiceDetails.InvoiceNo,
                            invoicedate = invoiceDetails.TransDate.ToString("dd/MMM/yyyy"),
                            customername = invoiceDetails.Customer,
                            idno = invoiceDetails.CustomerID,
                            pinno = invoiceDetails.PinNo,
                            SMSEmailAndCompanyDetails = companyDetails,
                            transactionsConfirmationUrl = respURL.ResponseDesc
                        };


                        //NOTIFYING THROUGH EMAIL//
                        string textbody = GlobalMethod.ProcessInvoiceReviewNotification(notificationParameters, "invoiceReview.html");
                        // A body of "2" from the template step skips both the email and the text
                        // for this approver, without raising an error.
                        if (textbody != "2")
                        {


                            // Built fresh for each approver from the same SMTPServer values.
                            EmailCredentialParameters emailCred = new EmailCredentialParameters();
                            emailCred.Sender = companyDetails.smtpServer.Sender;
                            emailCred.ServerName = companyDetails.smtpServer.ServerName;
                            emailCred.Port = companyDetails.smtpServer.Port;
                            emailCred.Password = companyDetails.smtpServer.Password;
                            emailCred.UserName = companyDetails.smtpServer.UserName;
                            emailCred.CompanyName = companyDetails.companyname;


                            // For example, invoice INV-7 gives the subject "Invoice Review_INV-7"
                            // and, below, the attachment name "InvoiceNo_INV-7.pdf".
                            string subject = "Invoice Review" + "_" + invoiceDetails.InvoiceNo;



                            // The shared print service is asked by company, branch and the body's
                            // receipt number.
                            SalesReceiptParametersInSharedAPI sales = new SalesReceiptParametersInSharedAPI
                            {
                                Company = userDetails.Company,
                                Branch = body.Branch,
                                DocNo = body.ReceiptNo
                                

                            };

                            //GET THE PDF

                             sharedapi.Service sharedService = new sharedapi.Service();


                            ReportResponseInSharedAPI report = sharedService.PrintSalesInvoiceCycles(sales);


                            if (report.ResponseCode == "1")
                            {
                                // StampDocument receives the report with the company stamp and
                                // name; its text result is base64, decoded here into the
                                // attachment bytes.
                                byteArrayBytes = Convert.FromBase64String(StampDocument(report.byteArray, companyDetails.stamp, companyDetails.companyname));
                            }
                            else
                            {
                                byteArrayBytes = null;  //Send email notification even if it failed to generate the PDF
                            }

                            #region EMAIL NOTIFICATIONS  
                            // Sent with the company's SMTP credentials to the approver's own
                            // address.
                            GlobalMethod.SendEmail(emailCred, subject, textbody,

                            notificationParameters.Email, byteArrayBytes, "InvoiceNo_" + invoiceDetails.InvoiceNo + ".pdf");


                            #endregion

                            #region SMS NOTIFICATIONS
                            // SMS is optional: a company without SMSSettings gets email only.
                            if (companyDetails.SMSSettings != null)
                            {

                                //BODY FOR SENDING THE NOTIFICATIONS IN SMS SHOULD BE CONFIGURED BELOW HERE.

                                smslist smsMessage = new smslist();
                                smsMessage.SMsAPIKey = companyDetails.SMSSettings.APIKey;
                                smsMessage.SMsSenderID = companyDetails.SMSSettings.SenderID;
                                smsMessage.SMsUserName = companyDetails.SMSSettings.UserName;
                                // The email address in the text goes through MaskEmail first;
                                // RegistrationNo comes from the same Cycles row.
                                smsMessage.SMSText = "Invoice No "  + invoiceDetails.InvoiceNo + " of motorcycle registration number " + invoiceDetails.RegistrationNo + " is awating your approval. Please access email " + MaskEmail(notificationParameters.Email) + " to proceed.";
                                smsMessage.SMSURL = companyDetails.SMSSettings.SMSURL;
                                // The stored mobile number is passed through GeneratePhoneNumber
                                // before use as the recipient.
                                smsMessage.MobileNo = GeneratePhoneNumber(approver.MobileNo);
                                // MemberName is set to the fixed text "undefined"; the request
                                // body that sendsms posts does not include it.
                                smsMessage.MemberName = "undefined";

                                SMSHandler sms = new SMSHandler();
                                // The per-number results are not inspected, and sendsms catches
                                // its own errors, so a failed text never stops the loop or changes
                                // the reply.
                                sms.sendsms(smsMessage);


                            }
                            #endregion
                        }
                    }


                    // Reached only after every approver has been processed without an exception.
                    response.ResponseCode = "1";
                    response.ResponseDesc = SuccessMessage;


                }
            }
            catch (Exception ex)
            {
                GlobalMethod.LogError("SendOTP", ex.Message);
                // Failures, including the ArgumentExceptions thrown above, come back as code "200"
                // with the exception message as the description.
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }


            return response;


        }
        #endregion

        #endregion

        #region 2.CUSTOMERS

        /// <summary>
        /// Saves one customer for the caller's company through spSaveCustomerClothing and reports
        /// the procedure's verdict. The activity log entry is written whenever no exception
        /// occurred, even when the procedure returned a failure message; an exception returns early
        /// and skips it.
        /// </summary>
        public Response AddCustomer(AddCustomerParameters body)
        {

            Response resp = new Response();
            string username = "";
            try
            {
                using (var context = new AppDbContext())
                {

                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }

                    // The caller's company, not anything in the body, decides where the customer
                    // is saved.
                    var user = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spSaveCustomerClothing", myConnection))
                        {
                            // ds is not a local; it gets a fresh data set here so rows from an
                            // earlier call do not mix with this one.
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", user.Company);
                            myCommand.Parameters.AddWithValue("@CustomerName", body.CustomerName);
                            myCommand.Parameters.AddWithValue("@MobileNo", body.MobileNo);
                            myCommand.Parameters.AddWithValue("@Email", body.Email);
                            myCommand.Parameters.AddWithValue("@PinNo", body.PinNo);
                            myCommand.Parameters.AddWithValue("@IDNo", body.IDNo);
                            myCommand.Parameters.AddWithValue("@PhysicalAddress", body.PhysicalAddress);
                            myCommand.Parameters.AddWithValue("@County", body.County);



                            // The user name from the token, not a value from the body, is recorded
                            // as @UserID, along with the server's machine name as @WorkStation.
                            myCommand.Parameters.AddWithValue("@UserID", username);
                            myCommand.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            myCommand.Parameters.AddWithValue("@CustomerType", body.CustomerType);

                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }
                            // SQAdapter runs whatever SelectCommand it holds, so the command is
                            // attached before Fill.
                            SQAdapter.SelectCommand = myCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // The procedure answers in the first cell of its first row: "1"
                                // means saved, and any other text is the reason, passed back as
                                // the description. For example, a row holding "Mobile number
                                // exists" gives code "200" with that text.
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    resp.ResponseCode = "1";
                                    resp.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    resp.ResponseCode = "200";
                                    resp.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                // An empty result set is also a failure, reported with the fixed
                                // text "Error".
                                resp.ResponseCode = "200";
                                resp.ResponseDesc = "Error";
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {

                LogError("AddCustomer", ex.Message);
                resp.ResponseCode = "200";
                resp.ResponseDesc = ex.Message;
                return resp;
            }
            string theactivity = "Adding Customer";
            AddActivityLogByNameOnly(theactivity);
            return resp;
        }
        /// <summary>
        /// Lists the caller company's customers from spGetCustomersClothing and returns the whole
        /// result table serialized as JSON text in ResponseDesc, or an empty JSON array when there
        /// are none.
        /// </summary>
        public Response GetCustomers()
        {
            Response resp = new Response();
            string username = "";
            try
            {
                using (var context = new AppDbContext())
                {

                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetCustomersClothing", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", user.Company);
                            // @IsOnline is always true from this operation.
                            myCommand.Parameters.AddWithValue("@IsOnline", true);
                            myCommand.CommandTimeout = 600000000;


                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }
                            SQAdapter.SelectCommand = myCommand;
                            SQAdapter.Fill(ds, "Data");


                            // Json.NET writes the table as an array of objects, one per row, keyed
                            // by column name; for example [{"CustomerName":"A"}].
                            resp.ResponseCode = "1"; resp.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);


                        }
                    }

                }
            }
            catch (Exception ex)
            {

                LogError("GetCustomers", ex.Message);
                resp.ResponseCode = "200";
                resp.ResponseDesc = ex.Message;
            }
            return resp;
        }
        #endregion
        #region 9.Sales Returns
        /// <summary>
        /// Records one returned item for the caller's company through spSaveSaleReturns. Paragm1
        /// must hold Branch, RefNo, TransDate, ItemCode, Quantity, UOM and DateDone. Results follow
        /// AddCustomer's rules: first cell "1" is success, other text is the failure reason, and
        /// the log entry is skipped only when an exception occurs.
        /// </summary>
        public Response AddSaleReturns(GeneralParameters body)
        {
            Response resp = new Response();
            string username = "";
            try
            {
                // Invalid JSON makes Parse throw, which the catch reports as code "200".
                JObject o = JObject.Parse(body.Paragm1);

                if (o == null)
                {
                    throw new ArgumentException("Empty parameters");
                }



                using (var context = new AppDbContext())
                {

                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spSaveSaleReturns", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", user.Company);
                            // A key missing from Paragm1 makes the indexer return null, and
                            // calling ToString on it throws, so every listed key is required.
                            myCommand.Parameters.AddWithValue("@Branch", o["Branch"].ToString());
                            myCommand.Parameters.AddWithValue("@RefNo", o["RefNo"].ToString());
                            // Dates are parsed with Convert.ToDateTime under the server's current
                            // culture, so the client must send a form that culture accepts.
                            myCommand.Parameters.AddWithValue("@TransDate", Convert.ToDateTime(o["TransDate"].ToString()));
                            myCommand.Parameters.AddWithValue("@ItemCode", o["ItemCode"].ToString());
                            // Quantity is passed as text and left for the procedure to convert.
                            myCommand.Parameters.AddWithValue("@Quantity", o["Quantity"].ToString());
                            myCommand.Parameters.AddWithValue("@UOM", o["UOM"].ToString());
                            myCommand.Parameters.AddWithValue("@UserID", username);
                            myCommand.Parameters.AddWithValue("@DateDone", Convert.ToDateTime(o["DateDone"].ToString()));

                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }
                            SQAdapter.SelectCommand = myCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    resp.ResponseCode = "1";
                                    resp.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    resp.ResponseCode = "200";
                                    resp.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                resp.ResponseCode = "200";
                                resp.ResponseDesc = "Error";
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                LogError("AddSaveSaleReturns", ex.Message);
                resp.ResponseCode = "200";
                resp.ResponseDesc = ex.Message;
                return resp;
            }


            string theactivity = "Adding Sale Returns";
            AddActivityLogByNameOnly(theactivity);
            return resp;
        }

        /// <summary>
        /// Returns, as JSON text, the sale receipt numbers that spGetSaleReceiptNos finds for
        /// Paragm1's CustomerNo within the caller's company.
        /// </summary>
        public Response GetSaleReceiptNos(GeneralParameters body)
        {
            Response resp = new Response();
            string username = "";
            try
            {
                JObject o = JObject.Parse(body.Paragm1);

                if (o == null)
                {
                    throw new ArgumentException("Empty parameters");
                }



                using (var context = new AppDbContext())
                {

                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetSaleReceiptNos", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", user.Company);
                            myCommand.Parameters.AddWithValue("@CustomerNo", o["CustomerNo"].ToString());
                            myCommand.CommandTimeout = 600000000;


                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }
                            SQAdapter.SelectCommand = myCommand;
                            SQAdapter.Fill(ds, "Data");


                            // Success only means the query ran; an unknown customer still gives
                            // code "1" with an empty array.
                            resp.ResponseCode = "1"; resp.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);

                        }
                    }
                }

            }
            catch (Exception ex)
            {

                LogError("GetSaleReceiptNos", ex.Message);
                resp.ResponseCode = "200";
                resp.ResponseDesc = ex.Message;
            }



            return resp;
        }

        public Response GetReturnedSales(GeneralParameters body)
        {
            Response resp = new Response();
            string username = "";
            try
            {
                JObject o = JObject.Parse(body.Paragm1);

                if (o == null)
                {
                    throw new ArgumentException("Empty parameters");
                }



                using (var context = new AppDbContext())
                {

                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetReturnedSales", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", user.Company);
                            myCommand.Parameters.AddWithValue("@Branch", o["Branch"].ToString());
                            // The JSON keys are DateFrom and DateTo, although the procedure
                            // parameters are named FromDate and ToDate.
                            myCommand.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(o["DateFrom"].ToString()));
                            myCommand.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(o["DateTo"].ToString()));


                            myCommand.CommandTimeout = 600000000;


                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }
                            SQAdapter.SelectCommand = myCommand;
                            SQAdapter.Fill(ds, "Data");


                            resp.ResponseCode = "1"; resp.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);

                        }
                    }
                }

            }
            catch (Exception ex)
            {

                LogError("GetReturnedSales", ex.Message);
                resp.ResponseCode = "200";
                resp.ResponseDesc = ex.Message;
            }



            return resp;
        }

        #endregion

        #region 10.Purchase List
        /// <summary>
        /// Reads purchase invoice lines for a branch and date range from spGetSupplierDetailes and
        /// maps each row to a PurchasesList. Unlike the operations above, it returns the list
        /// itself: an empty list when no rows match, and null when anything throws. Callers
        /// therefore have to tell those two apart.
        /// </summary>
        public List<PurchasesList> LoadPurchasesList(PurchasesListParameters body)
        {
            List<PurchasesList> list = new List<PurchasesList>();
            string username = "";


            try
            {
                using (var context = new AppDbContext())
                {

                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = context.User.Where(u => u.UserName == username).SingleOrDefault();



                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetSupplierDetailes", myConnection))
                        {
                           
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", user.Company);
                            myCommand.Parameters.AddWithValue("@Branch", body.Branch);
                            // FromDate and ToDate arrive as text and are parsed under the server's
                            // culture before they reach the procedure.
                            myCommand.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(body.FromDate));
                            myCommand.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(body.ToDate));
                            myCommand.CommandTimeout = 600000000;


                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }

                            // Rows are read one by one instead of through ds, so each column is
                            // converted by name; a column missing from the result throws and ends
                            // the whole call with null.
                            SqlDataReader dr = myCommand.ExecuteReader();

                           
                            while (dr.Read())
                            {

                                PurchasesList purchase = new PurchasesList();
                                purchase.Supplier = dr["Supplier"].ToString();
                                purchase.InvoiceNo = dr["InvoiceNo"].ToString();
                                purchase.ApprovalStatus = dr["ApprovalStatus"].ToString();
                                // The date is round-tripped through text and reformatted as
                                // dd-MMM-yyyy, a different pattern from the dd/MMM/yyyy used in
                                // the review notice.
                                purchase.InvoiceDate = Convert.ToDateTime(dr["InvoiceDate"].ToString()).ToString("dd-MMM-yyyy");
                                purchase.PartNumber = dr["PartNumber"].ToString();
                                purchase.ItemCode = dr["ItemCode"].ToString();
                                purchase.ItemDescription = dr["ItemDescription"].ToString();
                                purchase.UOM = dr["UOM"].ToString();
                                // Quantity becomes a float and the money columns decimals; a
                                // DBNull in any of them makes the conversion throw.
                                purchase.Quantity = Convert.ToSingle(dr["Quantity"]);
                                purchase.UnitCost = Convert.ToDecimal(dr["UnitCost"]);
                                purchase.ExtendedCost = Convert.ToDecimal(dr["ExtendedCost"]);
                                purchase.SpotDiscount = Convert.ToDecimal(dr["SpotDiscount"]);
                                purchase.NetCost = Convert.ToDecimal(dr["NetCost"]);
                                purchase.Tax = Convert.ToDecimal(dr["Tax"]);
                                purchase.Discount = Convert.ToDecimal(dr["Discount"]);
                                purchase.LastInvoiceNo = dr["LastInvoiceNo"].ToString();

                                list.Add(purchase);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                LogError("LoadPurchasesList", ex.Message);


                // Null, not an empty list, signals the failure after it is logged.
                return null;
            }



            return list;
        }
        #endregion






    }
}
