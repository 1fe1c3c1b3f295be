using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Web;
using System.Runtime.Serialization.Json;
using BradaBex.conventions;
using BradaBex.sharedapi;
using BradaBex.deliveriesapi;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Security.Claims;
using System.Xml.Serialization;
using System.Text;
using System.ServiceModel.Activation;
using System.ServiceModel;
using System.ServiceModel.Web;
using BradaBex.Models;
using System.Net.Mail;



namespace BradaBex
{ 
    public partial class Service : IService
    {
        public Response PrintStockTransferNote(GeneralParameters body)
        {
            Response response = new Response();
            string username = "";

            try
            {

                JObject args = JObject.Parse(body.Paragm1);
                if (args == null)
                {
                    throw new ArgumentException("Empty parameters");
                }


                using (var db = new AppDbContext())
                {

                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }

                    User to = db.User.Where(u => u.UserName == username).SingleOrDefault();

                    SMSEmailAndCompanyDetailsResponse details = new SMSEmailAndCompanyDetailsResponse();
                    details = SMSEmailAndCompanyDetails(to.Company);
                    if (details.Response.ResponseCode != "1")
                    {
                        throw new ArgumentException(details.Response.ResponseDesc);
                    }

                    //pass company,branch, document no.
                    CompanyBranchDocNoParametersInSharedAPI server = new CompanyBranchDocNoParametersInSharedAPI
                    {
                        Company = to.Company,
                        Branch = to.Branch,
                        DocNo = args["ReferenceNo"].ToString()
                    };

                    sharedapi.Service sd = new sharedapi.Service();
                    ReportResponseInSharedAPI result = new ReportResponseInSharedAPI();

                    result = sd.PrintStockTransferNote(server);
                    if (result.ResponseCode == "1")
                    {
                        response.ResponseCode = "1";
                        byte[] ReportByte = result.byteArray;
                        response.ResponseDesc = Convert.ToBase64String(ReportByte);
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = result.ResponseDesc;
                    }
                }

            }
            catch (Exception e)
            {
                LogError("PrintStockTransferNote", e.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = e.Message;
            }


            string activity = "Printing StockTransfer Note";
            AddActivityLogByNameOnly(activity);
            return response;
        }

        public SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetails(string Company)
        {
            string logo2 = "";
            string stampe2 = "";
            DateTime now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            SMSEmailAndCompanyDetailsResponse details = new SMSEmailAndCompanyDetailsResponse();
            try
            {
                using (var db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var to = db.Tokens.FirstOrDefault(u => u.Text == token);
                        username = to.UserName;
                    }
                    User x = db.User.Where(u => u.UserName == username).FirstOrDefault();
                    var companyins = db.Company.Where(u => u.AdminCode.ToLower() == Company.ToLower()).FirstOrDefault();

                    SMSSetting smsSetting = db.SMSSetting.Where(u => u.Company.ToLower() == Company.ToLower()).FirstOrDefault();
                    if (smsSetting == null)
                    {
                        smsSetting = db.SMSSetting.Where(u => u.Company.ToLower() == MainCompany.ToLower()).FirstOrDefault();
                    }

                    SMTPServer smtpServers = db.SMTPServer.Where(u => u.Company.ToLower() == Company.ToLower()).FirstOrDefault();
                    if (smtpServers == null)
                    {
                        smtpServers = db.SMTPServer.Where(u => u.Company.ToLower() == MainCompany.ToLower()).FirstOrDefault();
                    }
                    SMSSettingsParameters smspase = new SMSSettingsParameters
                    {
                        SMSURL = smsSetting.SMSURL,
                        UserName = smsSetting.UserName,
                        APIKey = smsSetting.APIKey,
                        SenderID = smsSetting.SenderID
                    };

                    smtpServerParameters tmtpp = new smtpServerParameters
                    {
                        ServerName = smtpServers.ServerName,
                        Sender = smtpServers.Sender,
                        Port = smtpServers.Port,
                        UserName = smtpServers.UserName,
                        Password = smtpServers.Password,
                        Url = smtpServers.Url,
                        SentEmails = smtpServers.SentEmails,
                        CompanyName = companyins.AdminName.ToUpper(),
                    };

                    string dirpath = documentsPath + "Logos";

                    string rfilename = Path.Combine(dirpath, x.Company + "#logo.tiff");
                    if (File.Exists(rfilename))
                    {
                        logo2 = rfilename;
                    }
                    else
                    {

                        logo2 = Path.Combine(dirpath, MainCompany + "#logo.tiff");
                    }
                    Response response2 = new Response()
                    {
                        ResponseCode = "1",
                        ResponseDesc = SuccessMessage
                    };

                    string fileName = logo2;
                    if (File.Exists(fileName))
                    {
                        logo2 = Convert.ToBase64String(File.ReadAllBytes(fileName));
                    }



                    stampe2 = x.UserID.ToString();
                    stampe2 = stampe2 + ":" + x.UserName + ":" + GlobalMethod.GetFirstName(companyins.AdminName.ToUpper());
                    stampe2 = stampe2 + ":" + now.ToString("ddMMyyyyHHmmss");

                    details = new SMSEmailAndCompanyDetailsResponse
                    {
                        Response = response2,
                        url = systemurl,
                        logourl = "data:image/png;base64,"+logo2,
                        CompanyEmail = companyins.Email,
                        CompanyMobileNo = companyins.Mobile,
                        companyname = companyins.AdminName.ToUpper(),
                        stamp = stampe2,
                        SMSSettings = smspase,
                        smtpServer = tmtpp
                    };

                }
            }
            catch (Exception ex)
            {
                if (details.Response == null)
                {
                    details.Response = new Response();
                }
                details.Response.ResponseCode = "200";
                details.Response.ResponseDesc = ex.Message;

                LogError("SMSEmailAndCompanyDetails", ex.Message);
            }
            return details;
        }

        private string StampDocument(byte[] ByteArray, string stamp, string Partner)
        {
            stamp = Cipher.Encrypt(stamp, systemKey);
            PdfReader reader = new PdfReader(ByteArray);
            MemoryStream mem = new MemoryStream();
            PdfStamper stamper = new PdfStamper(reader, mem);

            for (int i = 0; i < stamper.Reader.NumberOfPages; i++)
            {
                Rectangle pageRect = stamper.Reader.GetPageSize(i + 1);
                float x = (pageRect.Left + pageRect.Right) / 2;
                float y = (pageRect.Top + pageRect.Bottom) / 2;
                PdfContentByte under = stamper.GetUnderContent(i + 1);
                BaseFont bf = BaseFont.CreateFont(BaseFont.COURIER_BOLD, BaseFont.CP1252, true);
                under.BeginText();
                under.SetColorFill(BaseColor.LightGray);
                under.SetFontAndSize(bf, 35);
                under.ShowTextAligned(Element.ALIGN_CENTER, Partner, x, y, 45);
                under.EndText();


                bf = BaseFont.CreateFont(BaseFont.COURIER, BaseFont.CP1252, true);
                under.BeginText();
                under.SetColorFill(new BaseColor(0, 0, 0));
                under.SetFontAndSize(bf, 7);
                under.ShowTextAligned(Element.ALIGN_CENTER, stamp, 300, 2, 0);
                under.EndText();


            }

            stamper.Close();
            reader.Close();
            mem.Close();
            return Convert.ToBase64String(mem.ToArray());

        }

        private void AddActivityLogByNameOnly(string ActivityLog)
        {
            try
            {
                DateTime now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

                string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];

                using (var db = new AppDbContext())
                {
                    string username;
                    if (token == null)
                    {
                        username = "system";
                    }
                    else
                    {
                        var tokenindb = db.Tokens.SingleOrDefault(u => u.Text == token);
                        username = db.User.SingleOrDefault(u => u.UserName == tokenindb.UserName).UserName;
                    }

                    AuditTrail app = new AuditTrail
                    {
                        UserID = username,
                        Action = ActivityLog,
                        Date = now,
                    };
                    db.AuditTrail.Add(app);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogError("AddActivityLogByNameOnly", ex.Message);
            }
        }

        public Response ConfirmationURL(ConfirmationURLParameters body)
        {
            Response response = new Response();
            string url = "";
            try
            {
                string Transactionname = body.FirstStepTransactionName;
                string Finaltransaction = body.TransactionFirstName + "#FinalStep";
                string URLfinalStep = "";

                string f = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Transactionname));
                string g = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Finaltransaction));

                URLConfirmationIds info1 = new URLConfirmationIds
                {
                    ReferenceNo = body.ReferenceNo,
                    UserName = body.UserName,
                    CompanyEmail = body.CompanyEmail,
                    CompanyMobileNo = body.CompanyMobileNo,
                    CompanyName = body.CompanyName
                };
                string jinfo1 = JsonConvert.SerializeObject(info1);
                string fcode = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jinfo1));

                URLfinalStep = TransactionConfirmationLink + "?id=" + Uri.EscapeDataString(fcode) + "&transaction=" + Uri.EscapeDataString(g);


                URLConfirmationIds info = new URLConfirmationIds
                {
                    ReferenceNo = body.ReferenceNo,
                    UserName = body.UserName,
                    Name = body.OtherNames,
                    CompanyEmail = body.CompanyEmail,
                    CompanyMobileNo = body.CompanyMobileNo,
                    CompanyName = body.CompanyName,
                    UrlFinalStep = URLfinalStep
                };
                string jinfo = JsonConvert.SerializeObject(info);
                string code = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jinfo));

                url = TransactionConfirmationLink + "?id=" + Uri.EscapeDataString(code) + "&transaction=" + Uri.EscapeDataString(f);

                response.ResponseCode = "1";
                response.ResponseDesc = url;
            }
            catch (Exception ss)
            {
                response.ResponseCode = "200";
                response.ResponseDesc = ss.Message;

                LogError("ConfirmationURL", ss.Message);
            }
            return response;
        }


        public Response DecriptData(GeneralParameters body)
        {
            Response response = new Response();
            try
            {
                JObject args = JObject.Parse(body.Paragm1);
                if (args == null)
                {
                    throw new ArgumentException("No records");
                }

                DataTable dt1 = new DataTable("Data");
                DataColumn param1 = new DataColumn("Key", typeof(System.String));
                dt1.Columns.Add(param1);
                DataColumn param2 = new DataColumn("Records", typeof(System.String));
                dt1.Columns.Add(param2);
                dt1.Rows.Add(args["Key"].ToString(), args["Records"].ToString());
                ds = new DataSet("Data");
                ds.Tables.Add(dt1);

                if (ds.Tables["Data"].Rows[0]["Key"].ToString() != systemKey)
                {
                    throw new ArgumentException("UnAuthorized");
                }

                string a1 = (MibeviaCryptoEngine.Decrypt(ds.Tables["Data"].Rows[0]["Records"].ToString(), true));
                string decr = Encoding.UTF8.GetString(Convert.FromBase64String(a1));
                response.ResponseCode = "1";
                response.ResponseDesc = decr.ToString();

            }
            catch (Exception ex)
            {
                LogError("DecriptData", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            string activity = "Decript Data";
            AddActivityLogByNameOnly(activity);
            return response;
        }

    }
}
