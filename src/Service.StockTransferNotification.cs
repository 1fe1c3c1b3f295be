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
        public Response SendStocksTransferNotification(StockTransferNotificationParameters body)
        {
            Response Response = new Response();
            byte[] printedDoc = null;
            string stransfers = "";
            try
            {
                var easternTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

                using (AppDbContext dbContext = new AppDbContext())
                {
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var ProcessPerson = dbContext.Tokens.Where(u => u.Text == token).FirstOrDefault();
                        username = ProcessPerson.UserName;

                    }
                    var user = dbContext.User.Where(u => u.UserName == username).FirstOrDefault();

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


                    if (Approvers == null || Approvers.Count == 0)
                    {
                        throw new ArgumentException("Approver for the Process All Transactions is not set.");
                    }

                    var systemSettings = new SMSEmailAndCompanyDetailsResponse();

                    systemSettings = SMSEmailAndCompanyDetails(user.Company);
                    if (systemSettings.Response.ResponseCode != "1")
                    {

                        throw new ArgumentException(systemSettings.Response.ResponseDesc);
                    }
                    if (systemSettings == null)
                    {

                        throw new ArgumentException("Empty SMS,Email and Company Details");
                    }
                    if (systemSettings.smtpServer == null)
                    {

                        throw new ArgumentException("Empty SMTP Server");
                    }

                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetStockTransferDetailsByRefNo", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", user.Company);
                            myCommand.Parameters.AddWithValue("@ReferenceNo", body.ReferenceNo);
                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }
                            this.SQAdapter.SelectCommand = myCommand;
                            this.SQAdapter.Fill(ds, "Data");

                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                if (ds.Tables["Data"].Rows[0]["ShipToDetails"].ToString() != "200")
                                {
                                    //Receiving branch notification
                                    dynamic ShipToBranchDtls = JsonConvert.DeserializeObject(ds.Tables["Data"].Rows[0]["ShipToDetails"].ToString());

                                    var shipToBranch = ShipToBranchDtls["results"];

                                    foreach (var shipToBranches in shipToBranch)
                                    {
                                        string ShipToEmail = shipToBranches.Email; ;
                                        string userFullname = shipToBranches.FullName;
                                        string mobileNo = shipToBranches.MobileNo;
                                        string username = shipToBranches.UserName;




                                        ConfirmationURLParameters confirmationpara = new ConfirmationURLParameters();
                                        confirmationpara.ReferenceNo = body.ReferenceNo;
                                        confirmationpara.UserName = username;
                                        confirmationpara.FirstStepTransactionName = "ConfirmationorRejection";
                                        confirmationpara.TransactionFirstName = "StocksTransfer";
                                        confirmationpara.CompanyEmail = systemSettings.CompanyEmail;
                                        confirmationpara.CompanyMobileNo = systemSettings.CompanyMobileNo;
                                        confirmationpara.OtherNames = GlobalMethod.GetFirstName(userFullname);
                                        confirmationpara.CompanyName = systemSettings.companyname;

                                        stransfers = shipToBranches.BranchTo;

                                        SendStocksTransferNotificationParameters parth = new SendStocksTransferNotificationParameters();
                                        parth.Email = ShipToEmail;
                                        parth.name = GlobalMethod.GetFirstName(userFullname);
                                        parth.refno = body.ReferenceNo;
                                        parth.from = ds.Tables["Data"].Rows[0]["BranchFrom"].ToString();
                                        parth.to = shipToBranches.BranchTo;
                                        parth.date = ds.Tables["Data"].Rows[0]["TransDate"].ToString();
                                        parth.transferedby = ds.Tables["Data"].Rows[0]["TransferedBy"].ToString();
                                        parth.status = ds.Tables["Data"].Rows[0]["Status"].ToString();
                                        parth.doneby = ds.Tables["Data"].Rows[0]["DoneBy"].ToString();
                                        parth.SMSEmailAndCompanyDetails = systemSettings;
                                        parth.systemUrl = systemurl;

                                        var dat = parth;
                                        string content = GlobalMethod.ProcessStockTransferNotification(dat, "stocksTransferReview.html");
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

                                            sharedapi.CompanyBranchDocNoParametersInSharedAPI paratoprint = new sharedapi.CompanyBranchDocNoParametersInSharedAPI()
                                            {
                                                Company = user.Company,
                                                Branch = ds.Tables["Data"].Rows[0]["BranchFromCode"].ToString(),
                                                DocNo = body.ReferenceNo
                                            };


                                            sharedapi.Service s = new sharedapi.Service();
                                            sharedapi.ReportResponseInSharedAPI print = new sharedapi.ReportResponseInSharedAPI();

                                            print = s.PrintStockTransferNote(paratoprint);
                                            if (print.ResponseCode == "1")
                                            {
                                                printedDoc = Convert.FromBase64String(StampDocument(print.byteArray, systemSettings.stamp, systemSettings.companyname));
                                            }
                                            else
                                            {
                                                printedDoc = null;
                                            }
                                            GlobalMethod.SendEmail(emailpara, subject, content, parth.Email, printedDoc, "StocksTransferNoteNo_" + body.ReferenceNo + ".pdf");
                                            if (systemSettings.SMSSettings != null)
                                            {
                                                SMSEmailAndCompanyDetailsResponse smssettings = new SMSEmailAndCompanyDetailsResponse();
                                                smssettings = systemSettings;
                                                smslist smslist = new smslist();

                                                smslist.SMsAPIKey = smssettings.SMSSettings.APIKey;
                                                smslist.SMsSenderID = smssettings.SMSSettings.SenderID;
                                                smslist.SMsUserName = smssettings.SMSSettings.UserName;
                                                smslist.SMSText = "Stocks transfer of reference no. " + body.ReferenceNo + " from " + ds.Tables["Data"].Rows[0]["BranchFrom"].ToString() + " branch  is awating your confirmation. Please access email " + MaskEmail(parth.Email) + " to proceed.";
                                                smslist.SMSURL = smssettings.SMSSettings.SMSURL;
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

                                    SendStocksTransferNotificationParameters parth = new SendStocksTransferNotificationParameters();
                                    parth.Email = Approver.Email;
                                    parth.name = GlobalMethod.GetFirstName(Approver.FullName);
                                    parth.refno = body.ReferenceNo;
                                    parth.from = ds.Tables["Data"].Rows[0]["BranchFrom"].ToString();
                                    parth.to = stransfers;
                                    parth.date = ds.Tables["Data"].Rows[0]["TransDate"].ToString();
                                    parth.transferedby = ds.Tables["Data"].Rows[0]["TransferedBy"].ToString();
                                    parth.status = ds.Tables["Data"].Rows[0]["Status"].ToString();
                                    parth.doneby = ds.Tables["Data"].Rows[0]["DoneBy"].ToString();
                                    parth.SMSEmailAndCompanyDetails = systemSettings;
                                    parth.transactionsConfirmationUrl = "";

                                    var dat = parth;
                                    string content = GlobalMethod.ProcessStockTransferNotificationToManagement(dat, "stocksTransferReviewToManagement.html");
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
                                        GlobalMethod.SendEmail(emailpara, subject, content, parth.Email, printedDoc, "StocksTransferNoteNo_" + body.ReferenceNo + ".pdf");

                                        if (systemSettings.SMSSettings != null)
                                        {
                                            SMSEmailAndCompanyDetailsResponse smssettings = new SMSEmailAndCompanyDetailsResponse();
                                            smssettings = systemSettings;
                                            smslist smslist = new smslist();

                                            smslist.SMsAPIKey = smssettings.SMSSettings.APIKey;
                                            smslist.SMsSenderID = smssettings.SMSSettings.SenderID;
                                            smslist.SMsUserName = smssettings.SMSSettings.UserName;
                                            smslist.SMSText = "Stocks transfer of reference no. " + body.ReferenceNo + " from " + ds.Tables["Data"].Rows[0]["BranchFrom"].ToString() + " branch to " + stransfers + " branch  is awaiting a confirmation from the receiver. Please ensure the process is completed.";
                                            smslist.SMSURL = smssettings.SMSSettings.SMSURL;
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
                                throw new ArgumentException("No active users  in the transfer branch.");
                            }
                        }
                    }

                    Response.ResponseCode = "1";
                    Response.ResponseDesc = SuccessMessage;
                }
            }
            catch (Exception ex)
            {
                GlobalMethod.LogError("SendOTP", ex.Message);
                Response.ResponseCode = "200";
                Response.ResponseDesc = ex.Message;

            }

            return Response;
        }



        public Response GetStockTransfersPerItem(StockTransfersPerItemParameters body)
        {
            Response Response = new Response();
            string username = "";
            string desc;


            try
            {


                using (AppDbContext dbContext = new AppDbContext())
                {

                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token au = dbContext.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = au.UserName;
                    }

                    var prt = dbContext.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand myCommand = new SqlCommand("spGetStockTransfersPerItem", myConnection))
                        {
                            ds = new DataSet("Data");
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Clear();
                            myCommand.Parameters.AddWithValue("@Company", prt.Company);
                            myCommand.Parameters.AddWithValue("@Branch", body.Branch);
                            myCommand.Parameters.AddWithValue("@ItemCode", body.PartNumber);
                            myCommand.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(body.DateFrom));
                            myCommand.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(body.DateTo));
                            myCommand.CommandTimeout = 600000000;
                            if (myConnection.State == ConnectionState.Closed)
                            {
                                myConnection.Open();
                            }
                            this.SQAdapter.SelectCommand = myCommand;

                            this.SQAdapter.Fill(ds, "Data");
                            Response.ResponseCode = "1";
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
            desc = "Loading StockTransfers Per Item";
            AddActivityLogByNameOnly(desc);
            return Response;
        }


    }
}
