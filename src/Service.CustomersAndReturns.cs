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
        public Response SendInvoiceCycleNotification(SalesReceiptParameters body)
        {
            Response response = new Response();
            byte[] byteArrayBytes = null;
            string username = "";

            try
            {
                DateTime timefiles = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

                using (var context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];


                    if (token != null)
                    {
                        var getUsernameByToken = context.Tokens.Where(u => u.Text == token).FirstOrDefault();
                        username = getUsernameByToken.UserName;
                    }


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



                    if (approverList == null || approverList.Count == 0)
                    {
                        throw new ArgumentException("Approver for the Process Invoice Reviewal is not set.");
                    }

                    var getinvioceDetails = context.Cycles.Where(u => u.DocNo == body.ReceiptNo && u.Company == userDetails.Company).FirstOrDefault();

                    if (getinvioceDetails == null)
                    {
                        throw new ArgumentException("Invoice records do not exist");
                    }


                    //Getting SMS,Email details
                    SMSEmailAndCompanyDetailsResponse parr = new SMSEmailAndCompanyDetailsResponse();
                    parr = SMSEmailAndCompanyDetails(userDetails.Company);

                    if (parr.Response.ResponseCode != "1")
                    {
                        throw new ArgumentException(parr.Response.ResponseDesc);
                    }
                    if (parr == null)
                    {
                        throw new ArgumentException("Empty SMS,Email and Company Details");
                    }
                    if (parr.smtpServer == null)
                    {
                        throw new ArgumentException("Empty SMTP Server");

                    }



                    foreach (var approver in approverList)
                    {
                        ConfirmationURLParameters urlPars = new ConfirmationURLParameters
                        {
                            ReferenceNo = getinvioceDetails.InvoiceNo,
                            UserName = approver.Approver,
                            FirstStepTransactionName = "ConfirmationOrReturn",
                            TransactionFirstName = "Invoice",
                            CompanyEmail = parr.CompanyEmail,
                            CompanyMobileNo = parr.CompanyMobileNo,
                            OtherNames = GlobalMethod.GetFirstName(approver.FullName),
                            CompanyName = parr.companyname
                        };

                        Response respURL = new Response();
                        respURL = ConfirmationURL(urlPars);

                        if (respURL.ResponseCode != "1")
                        {
                            throw new ArgumentException(respURL.ResponseDesc);
                        }

                        SendInvoiceCycleNotificationParameters args1 = new SendInvoiceCycleNotificationParameters
                        {
                            Email = approver.Email,
                            name = approver.FullName,
                            invoiceno = getinvioceDetails.InvoiceNo,
                            invoicedate = getinvioceDetails.TransDate.ToString("dd/MMM/yyyy"),
                            customername = getinvioceDetails.Customer,
                            idno = getinvioceDetails.CustomerID,
                            pinno = getinvioceDetails.PinNo,
                            SMSEmailAndCompanyDetails = parr,
                            transactionsConfirmationUrl = respURL.ResponseDesc
                        };


                        //NOTIFYING THROUGH EMAIL//
                        string textbody = GlobalMethod.ProcessInvoiceReviewNotification(args1, "invoiceReview.html");
                        if (textbody != "2")
                        {


                            EmailCredentialParameters emailCred = new EmailCredentialParameters();
                            emailCred.Sender = parr.smtpServer.Sender;
                            emailCred.ServerName = parr.smtpServer.ServerName;
                            emailCred.Port = parr.smtpServer.Port;
                            emailCred.Password = parr.smtpServer.Password;
                            emailCred.UserName = parr.smtpServer.UserName;
                            emailCred.CompanyName = parr.companyname;


                            string subject = "Invoice Review" + "_" + getinvioceDetails.InvoiceNo;



                            SalesReceiptParametersInSharedAPI sales = new SalesReceiptParametersInSharedAPI
                            {
                                Company = userDetails.Company,
                                Branch = body.Branch,
                                DocNo = body.ReceiptNo
                                

                            };

                            //GET THE PDF

                             sharedapi.Service sharedService = new sharedapi.Service();
                             ReportResponseInSharedAPI repreturns = new ReportResponseInSharedAPI();


                            repreturns = sharedService.PrintSalesInvoiceCycles(sales);


                            if (repreturns.ResponseCode == "1")
                            {
                                byteArrayBytes = Convert.FromBase64String(StampDocument(repreturns.byteArray, parr.stamp, parr.companyname));
                            }
                            else
                            {
                                byteArrayBytes = null;  //Send email notification even if it failed to generate the PDF
                            }

                            #region EMAIL NOTIFICATIONS  
                            GlobalMethod.SendEmail(emailCred, subject, textbody,

                            args1.Email, byteArrayBytes, "InvoiceNo_" + getinvioceDetails.InvoiceNo + ".pdf");


                            #endregion

                            #region SMS NOTIFICATIONS
                            if (parr.SMSSettings != null)
                            {

                                //BODY FOR SENDING THE NOTIFICATIONS IN SMS SHOULD BE CONFIGURED BELOW HERE.

                                smslist SMSSettings = new smslist();
                                SMSSettings.SMsAPIKey = parr.SMSSettings.APIKey;
                                SMSSettings.SMsSenderID = parr.SMSSettings.SenderID;
                                SMSSettings.SMsUserName = parr.SMSSettings.UserName;
                                SMSSettings.SMSText = "Invoice No "  + getinvioceDetails.InvoiceNo + " of motorcycle registration number " + getinvioceDetails.RegistrationNo + " is awating your approval. Please access email " + MaskEmail(args1.Email) + " to proceed.";
                                SMSSettings.SMSURL = parr.SMSSettings.SMSURL;
                                SMSSettings.MobileNo = GeneratePhoneNumber(approver.MobileNo);
                                SMSSettings.MemberName = "undefined";

                                SMSHandler sms = new SMSHandler();
                                sms.sendsms(SMSSettings);


                            }
                            #endregion
                        }
                    }


                    response.ResponseCode = "1";
                    response.ResponseDesc = SuccessMessage;


                }
            }
            catch (Exception ex)
            {
                GlobalMethod.LogError("SendOTP", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }


            return response;


        }
        #endregion

        #endregion

        #region 2.CUSTOMERS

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
                        var getid = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = getid.UserName;
                    }

                    var getUserDetailsByEmail = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spSaveCustomerClothing", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", getUserDetailsByEmail.Company);
                            myCommand.Parameters.AddWithValue("@CustomerName", body.CustomerName);
                            myCommand.Parameters.AddWithValue("@MobileNo", body.MobileNo);
                            myCommand.Parameters.AddWithValue("@Email", body.Email);
                            myCommand.Parameters.AddWithValue("@PinNo", body.PinNo);
                            myCommand.Parameters.AddWithValue("@IDNo", body.IDNo);
                            myCommand.Parameters.AddWithValue("@PhysicalAddress", body.PhysicalAddress);
                            myCommand.Parameters.AddWithValue("@County", body.County);



                            myCommand.Parameters.AddWithValue("@UserID", username);
                            myCommand.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            myCommand.Parameters.AddWithValue("@CustomerType", body.CustomerType);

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

                LogError("AddCustomer", ex.Message);
                resp.ResponseCode = "200";
                resp.ResponseDesc = ex.Message;
                return resp;
            }
            string theactivity;
            theactivity = "Adding Customer";
            AddActivityLogByNameOnly(theactivity);
            return resp;
        }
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
                        var getid = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = getid.UserName;
                    }

                    var getUserDetailsByEmail = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetCustomersClothing", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", getUserDetailsByEmail.Company);
                            myCommand.Parameters.AddWithValue("@IsOnline", true);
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

                LogError("GetCustomers", ex.Message);
                resp.ResponseCode = "200";
                resp.ResponseDesc = ex.Message;
            }
            return resp;
        }
        #endregion
        #region 9.Sales Returns
        public Response AddSaleReturns(GeneralParameters body)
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
                        var getid = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = getid.UserName;
                    }

                    var getUserDetailsByEmail = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spSaveSaleReturns", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", getUserDetailsByEmail.Company);
                            myCommand.Parameters.AddWithValue("@Branch", ((object)o["Branch"]).ToString());
                            myCommand.Parameters.AddWithValue("@RefNo", ((object)o["RefNo"]).ToString());
                            myCommand.Parameters.AddWithValue("@TransDate", Convert.ToDateTime(((object)o["TransDate"]).ToString()));
                            myCommand.Parameters.AddWithValue("@ItemCode", ((object)o["ItemCode"]).ToString());
                            myCommand.Parameters.AddWithValue("@Quantity", ((object)o["Quantity"]).ToString());
                            myCommand.Parameters.AddWithValue("@UOM", ((object)o["UOM"]).ToString());
                            myCommand.Parameters.AddWithValue("@UserID", username);
                            myCommand.Parameters.AddWithValue("@DateDone", Convert.ToDateTime(((object)o["DateDone"]).ToString()));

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


            string theactivity;
            theactivity = "Adding Sale Returns";
            AddActivityLogByNameOnly(theactivity);
            return resp;
        }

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
                        var getid = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = getid.UserName;
                    }

                    var getUserDetailsByEmail = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetSaleReceiptNos", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", getUserDetailsByEmail.Company);
                            myCommand.Parameters.AddWithValue("@CustomerNo", ((object)o["CustomerNo"]).ToString());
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
                        var getid = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = getid.UserName;
                    }

                    var getUserDetailsByEmail = context.User.Where(u => u.UserName == username).SingleOrDefault();


                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetReturnedSales", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", getUserDetailsByEmail.Company);
                            myCommand.Parameters.AddWithValue("@Branch", ((object)o["Branch"]).ToString());
                            myCommand.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(((object)o["DateFrom"]).ToString()));
                            myCommand.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(((object)o["DateTo"]).ToString()));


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
                        var getid = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = getid.UserName;
                    }

                    var getUserDetailsByEmail = context.User.Where(u => u.UserName == username).SingleOrDefault();



                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetSupplierDetailes", myConnection))
                        {
                           
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", getUserDetailsByEmail.Company);
                            myCommand.Parameters.AddWithValue("@Branch", body.Branch);
                            myCommand.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(body.FromDate));
                            myCommand.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(body.ToDate));
                            myCommand.CommandTimeout = 600000000;


                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }

                            SqlDataReader dr_ = null;

                            dr_ = myCommand.ExecuteReader();

                           
                            while (dr_.Read())
                            {

                                PurchasesList _p = new PurchasesList();
                                _p.Supplier = dr_["Supplier"].ToString();
                                _p.InvoiceNo = dr_["InvoiceNo"].ToString();
                                _p.ApprovalStatus = dr_["ApprovalStatus"].ToString();
                                _p.InvoiceDate = Convert.ToDateTime(dr_["InvoiceDate"].ToString()).ToString("dd-MMM-yyyy");
                                _p.PartNumber = dr_["PartNumber"].ToString();
                                _p.ItemCode = dr_["ItemCode"].ToString();
                                _p.ItemDescription = dr_["ItemDescription"].ToString();
                                _p.UOM = dr_["UOM"].ToString();
                                _p.Quantity = Convert.ToSingle(dr_["Quantity"]);
                                _p.UnitCost = Convert.ToDecimal(dr_["UnitCost"]);
                                _p.ExtendedCost = Convert.ToDecimal(dr_["ExtendedCost"]);
                                _p.SpotDiscount = Convert.ToDecimal(dr_["SpotDiscount"]);
                                _p.NetCost = Convert.ToDecimal(dr_["NetCost"]);
                                _p.Tax = Convert.ToDecimal(dr_["Tax"]);
                                _p.Discount = Convert.ToDecimal(dr_["Discount"]);
                                _p.LastInvoiceNo = dr_["LastInvoiceNo"].ToString();

                                list.Add(_p);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                LogError("LoadPurchasesList", ex.Message);


                return null;
            }



            return list;
        }
        #endregion






    }
}
