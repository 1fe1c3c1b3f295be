/*
 * Builds the stock transfer note print, company contact and messaging settings, watermarked PDFs,
 * confirmation links, and decrypted payloads for the service, and writes audit entries for them.
 * Most public methods resolve the caller from the "Token" request header, do their work inside a
 * database context, and return a Response whose code is "1" with the result in ResponseDesc, or
 * "200" with the exception message. PrintStockTransferNote uses SMSEmailAndCompanyDetails as a
 * gate before it calls the shared API. PrintStockTransferNote and DecriptData always call
 * AddActivityLogByNameOnly last, whether or not they succeeded.
 */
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
        /// <summary>
        /// Returns the stock transfer note for the caller's company and branch as a Base64 string
        /// in ResponseDesc. The document number comes from the "ReferenceNo" key of the JSON in
        /// Paragm1.
        /// </summary>
        public Response PrintStockTransferNote(GeneralParameters body)
        {
            Response response = new Response();
            string username = "";

            try
            {

                // Malformed JSON throws here and is reported through the catch block as code
                // "200".
                JObject args = JObject.Parse(body.Paragm1);
                if (args == null)
                {
                    throw new ArgumentException("Empty parameters");
                }


                using (var db = new AppDbContext())
                {

                    // The caller is found through the token record, so username stays empty when
                    // the header is absent.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        // SingleOrDefault throws if more than one token row has the same text, and
                        // that error ends up in ResponseDesc.
                        var tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }

                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();

                    // Only the response code of the company details is checked, and none of its
                    // other fields are used here. A company without SMS or SMTP settings therefore
                    // stops the print with the lookup's error message.
                    SMSEmailAndCompanyDetailsResponse details = SMSEmailAndCompanyDetails(user.Company);
                    if (details.Response.ResponseCode != "1")
                    {
                        throw new ArgumentException(details.Response.ResponseDesc);
                    }

                    //pass company,branch, document no.
                    CompanyBranchDocNoParametersInSharedAPI documentParameters = new CompanyBranchDocNoParametersInSharedAPI
                    {
                        Company = user.Company,
                        Branch = user.Branch,
                        DocNo = args["ReferenceNo"].ToString()
                    };

                    sharedapi.Service sharedService = new sharedapi.Service();
                    // The shared API returns raw PDF bytes, and they are Base64-encoded so they
                    // can travel in the text field ResponseDesc.
                    ReportResponseInSharedAPI result = sharedService.PrintStockTransferNote(documentParameters);
                    if (result.ResponseCode == "1")
                    {
                        response.ResponseCode = "1";
                        response.ResponseDesc = Convert.ToBase64String(result.byteArray);
                    }
                    else
                    {
                        // The shared API's failure text is passed through, but the code is
                        // normalised to this service's failure code "200".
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


            // The activity is recorded after the try/catch, so failed prints are audited too.
            string activity = "Printing StockTransfer Note";
            AddActivityLogByNameOnly(activity);
            return response;
        }

        /// <summary>
        /// Collects the branding and messaging settings for a company: its name, email, mobile,
        /// logo, an identifying stamp string, and the SMS and SMTP settings. On any failure it
        /// returns code "200" with the exception message.
        /// </summary>
        public SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetails(string Company)
        {
            string logo = "";
            string stamp = "";
            // The local clock is converted to the zone in GlobalMethod.timezone, so the stamp time
            // does not depend on the server's zone.
            DateTime now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            SMSEmailAndCompanyDetailsResponse details = new SMSEmailAndCompanyDetailsResponse();
            try
            {
                using (var db = new AppDbContext())
                {
                    // The token lookup assigns the class-level username, and the user found from
                    // it decides whose logo folder and stamp are used. The Company argument
                    // decides which settings are used.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tk = db.Tokens.FirstOrDefault(u => u.Text == token);
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).FirstOrDefault();
                    // Company codes are compared case-insensitively against AdminCode.
                    var companyins = db.Company.Where(u => u.AdminCode.ToLower() == Company.ToLower()).FirstOrDefault();

                    // When the company has no SMS setting of its own, the settings of MainCompany
                    // are used instead.
                    SMSSetting smsSetting = db.SMSSetting.Where(u => u.Company.ToLower() == Company.ToLower()).FirstOrDefault();
                    if (smsSetting == null)
                    {
                        smsSetting = db.SMSSetting.Where(u => u.Company.ToLower() == MainCompany.ToLower()).FirstOrDefault();
                    }

                    // SMTP settings use the same fallback to MainCompany as the SMS settings.
                    SMTPServer smtpServers = db.SMTPServer.Where(u => u.Company.ToLower() == Company.ToLower()).FirstOrDefault();
                    if (smtpServers == null)
                    {
                        smtpServers = db.SMTPServer.Where(u => u.Company.ToLower() == MainCompany.ToLower()).FirstOrDefault();
                    }
                    SMSSettingsParameters smsParameters = new SMSSettingsParameters
                    {
                        SMSURL = smsSetting.SMSURL,
                        UserName = smsSetting.UserName,
                        APIKey = smsSetting.APIKey,
                        SenderID = smsSetting.SenderID
                    };

                    smtpServerParameters smtpParameters = new smtpServerParameters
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

                    // Plain concatenation is used, so documentsPath must already end with a path
                    // separator.
                    string dirpath = documentsPath + "Logos";

                    // Logos are named after the user's company code. For company "C1" the file is
                    // "C1#logo.tiff" inside the Logos folder.
                    string rfilename = Path.Combine(dirpath, user.Company + "#logo.tiff");
                    if (File.Exists(rfilename))
                    {
                        logo = rfilename;
                    }
                    else
                    {

                        // The fallback path is not checked here. If the MainCompany logo is also
                        // missing, the check below is skipped and logo still holds the path text.
                        logo = Path.Combine(dirpath, MainCompany + "#logo.tiff");
                    }
                    Response response = new Response()
                    {
                        ResponseCode = "1",
                        ResponseDesc = SuccessMessage
                    };

                    string fileName = logo;
                    if (File.Exists(fileName))
                    {
                        // The file bytes are embedded as Base64 so the client can use logourl
                        // directly as a data URI.
                        logo = Convert.ToBase64String(File.ReadAllBytes(fileName));
                    }



                    // The stamp has the form UserID:UserName:first name of the
                    // company:ddMMyyyyHHmmss. It ties a generated document to the user and company
                    // at a given moment.
                    stamp = user.UserID.ToString();
                    stamp = stamp + ":" + user.UserName + ":" + GlobalMethod.GetFirstName(companyins.AdminName.ToUpper());
                    stamp = stamp + ":" + now.ToString("ddMMyyyyHHmmss");

                    details = new SMSEmailAndCompanyDetailsResponse
                    {
                        Response = response,
                        url = systemurl,
                        logourl = "data:image/png;base64,"+logo,
                        CompanyEmail = companyins.Email,
                        CompanyMobileNo = companyins.Mobile,
                        companyname = companyins.AdminName.ToUpper(),
                        stamp = stamp,
                        SMSSettings = smsParameters,
                        smtpServer = smtpParameters
                    };

                }
            }
            catch (Exception ex)
            {
                // Details may still be the empty object created at the start, whose Response is
                // null, so one is created before the failure code is set.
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

        /// <summary>
        /// Returns a Base64 copy of the PDF with two additions on every page. The Partner text is
        /// printed large and diagonally across the centre of the page, and the encrypted stamp is
        /// printed in small text at the bottom edge.
        /// </summary>
        private string StampDocument(byte[] ByteArray, string stamp, string Partner)
        {
            // The stamp is encrypted with systemKey before printing, so the text shown on the page
            // is the cipher output and not the readable user and time details.
            stamp = Cipher.Encrypt(stamp, systemKey);
            PdfReader reader = new PdfReader(ByteArray);
            MemoryStream mem = new MemoryStream();
            PdfStamper stamper = new PdfStamper(reader, mem);

            // The loop index is zero-based, but iTextSharp page numbers start at 1, hence i + 1 in
            // each page call.
            for (int i = 0; i < stamper.Reader.NumberOfPages; i++)
            {
                Rectangle pageRect = stamper.Reader.GetPageSize(i + 1);
                // The page centre is worked out from the page's own rectangle, so pages of mixed
                // sizes each get a centred watermark.
                float x = (pageRect.Left + pageRect.Right) / 2;
                float y = (pageRect.Top + pageRect.Bottom) / 2;
                // Drawing on the under-content layer places both texts beneath the existing page
                // content, so they do not hide it.
                PdfContentByte under = stamper.GetUnderContent(i + 1);
                BaseFont bf = BaseFont.CreateFont(BaseFont.COURIER_BOLD, BaseFont.CP1252, true);
                under.BeginText();
                under.SetColorFill(BaseColor.LightGray);
                under.SetFontAndSize(bf, 35);
                // The text is centred on the page midpoint and rotated 45 degrees.
                under.ShowTextAligned(Element.ALIGN_CENTER, Partner, x, y, 45);
                under.EndText();


                bf = BaseFont.CreateFont(BaseFont.COURIER, BaseFont.CP1252, true);
                under.BeginText();
                under.SetColorFill(new BaseColor(0, 0, 0));
                under.SetFontAndSize(bf, 7);
                // The stamp position is fixed at x 300, y 2 in points, independent of the page
                // size computed above.
                under.ShowTextAligned(Element.ALIGN_CENTER, stamp, 300, 2, 0);
                under.EndText();


            }

            // The stamper must be closed first, because closing it writes the finished PDF into
            // mem. MemoryStream.ToArray still works after the stream is closed.
            stamper.Close();
            reader.Close();
            mem.Close();
            return Convert.ToBase64String(mem.ToArray());

        }

        /// <summary>
        /// Writes one audit row with the action text, the converted current time, and the calling
        /// user. The user is "system" when no token header is present.
        /// </summary>
        private void AddActivityLogByNameOnly(string ActivityLog)
        {
            try
            {
                DateTime now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

                string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];

                using (var db = new AppDbContext())
                {
                    string username;
                    // A token that matches no row makes tokenindb null and the lookup throws. The
                    // catch block only logs, so auditing never fails the calling operation.
                    if (token == null)
                    {
                        username = "system";
                    }
                    else
                    {
                        var tokenindb = db.Tokens.SingleOrDefault(u => u.Text == token);
                        username = db.User.SingleOrDefault(u => u.UserName == tokenindb.UserName).UserName;
                    }

                    AuditTrail auditEntry = new AuditTrail
                    {
                        UserID = username,
                        Action = ActivityLog,
                        Date = now,
                    };
                    db.AuditTrail.Add(auditEntry);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogError("AddActivityLogByNameOnly", ex.Message);
            }
        }

        /// <summary>
        /// Builds a two-step confirmation link and returns it in ResponseDesc. The second-step link
        /// is built first and embedded in the payload of the first link, so following the first
        /// step leads on to the final step.
        /// </summary>
        public Response ConfirmationURL(ConfirmationURLParameters body)
        {
            Response response = new Response();
            string url = "";
            try
            {
                string Transactionname = body.FirstStepTransactionName;
                // The final step's transaction name is derived by suffixing, for example "Leave"
                // becomes "Leave#FinalStep".
                string Finaltransaction = body.TransactionFirstName + "#FinalStep";
                string URLfinalStep = "";

                string encodedTransaction = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Transactionname));
                string encodedFinalTransaction = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Finaltransaction));

                // The final-step payload leaves out Name and UrlFinalStep, so it carries only the
                // reference, user and company contact fields.
                URLConfirmationIds finalStepInfo = new URLConfirmationIds
                {
                    ReferenceNo = body.ReferenceNo,
                    UserName = body.UserName,
                    CompanyEmail = body.CompanyEmail,
                    CompanyMobileNo = body.CompanyMobileNo,
                    CompanyName = body.CompanyName
                };
                string finalStepJson = JsonConvert.SerializeObject(finalStepInfo);
                string finalStepCode = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(finalStepJson));

                // Base64 can contain "+", "/" and "=", so both query values are escaped to survive
                // the URL intact.
                URLfinalStep = TransactionConfirmationLink + "?id=" + Uri.EscapeDataString(finalStepCode) + "&transaction=" + Uri.EscapeDataString(encodedFinalTransaction);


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

                // The outer link uses FirstStepTransactionName, not the derived final-step name.
                url = TransactionConfirmationLink + "?id=" + Uri.EscapeDataString(code) + "&transaction=" + Uri.EscapeDataString(encodedTransaction);

                response.ResponseCode = "1";
                response.ResponseDesc = url;
            }
            catch (Exception ex)
            {
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;

                LogError("ConfirmationURL", ex.Message);
            }
            return response;
        }


        /// <summary>
        /// Returns the decrypted text of the "Records" value, but only when the supplied "Key"
        /// equals systemKey. Otherwise the response has code "200" and the message "UnAuthorized".
        /// </summary>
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
                DataColumn keyColumn = new DataColumn("Key", typeof(System.String));
                dt1.Columns.Add(keyColumn);
                DataColumn recordsColumn = new DataColumn("Records", typeof(System.String));
                dt1.Columns.Add(recordsColumn);
                // A missing "Key" or "Records" property makes ToString throw on null, which is
                // reported as code "200".
                dt1.Rows.Add(args["Key"].ToString(), args["Records"].ToString());
                // The single-row table is stored in the class-level ds, replacing whatever that
                // member held before.
                ds = new DataSet("Data");
                ds.Tables.Add(dt1);

                if (ds.Tables["Data"].Rows[0]["Key"].ToString() != systemKey)
                {
                    throw new ArgumentException("UnAuthorized");
                }

                // The decrypted output is treated as Base64 and decoded as UTF-8 to give the final
                // text, so a result that is not valid Base64 fails with a format error.
                string decryptedBase64 = (MibeviaCryptoEngine.Decrypt(ds.Tables["Data"].Rows[0]["Records"].ToString(), true));
                string decr = Encoding.UTF8.GetString(Convert.FromBase64String(decryptedBase64));
                response.ResponseCode = "1";
                response.ResponseDesc = decr.ToString();

            }
            catch (Exception ex)
            {
                LogError("DecriptData", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            // Decryption attempts are audited whether they succeed or are refused.
            string activity = "Decript Data";
            AddActivityLogByNameOnly(activity);
            return response;
        }

    }
}
