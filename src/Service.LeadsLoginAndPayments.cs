/*
 * Handles lead login with one-time verification codes, the quotation dropdown lookup and two
 * payment callbacks, and declares the fields shared by every part of Service.
 * AuthentificationLeads checks the credentials. On success it stores a new code in
 * RandomNumbersLeads and a session token in TokenLeads, returns an HS256-signed JWT and sends the
 * code through SendOTPLeads. On failure it counts LoginTrials and locks the lead on the fourth
 * miss. ResendOTPLeads retires outstanding codes and issues a new one, and ValidateOTPLeads
 * accepts an UnVerified code no more than 120 seconds after it was created.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Web.Script.Serialization;
using System.IO;
using RestSharp;
using System.Configuration;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using iTextSharp.text.pdf;
using System.ComponentModel.DataAnnotations;
using BradaBex.Models;
using BradaBex.Interfaces;
using BradaBex.DraranixBusiness;
using BradaBex.DraranixBusiness.Models;

namespace BradaBex
{
    public partial class Service : IService
    {
        /// <summary>
        /// These ADO.NET objects are instance fields; ds and SQAdapter are reassigned or reused by
        /// methods in both files, so calls on one Service instance share them.
        /// </summary>
        SqlConnection SQConnection = new SqlConnection();
        ConnectionHandler ConnHandler = new ConnectionHandler();
        SqlCommand SQCommand = new SqlCommand();
        SqlDataAdapter SQAdapter = new SqlDataAdapter();
        DataSet ds = new DataSet();
        DataTable dt = new DataTable();
        /// <summary>
        /// The appSettings values are read once, when the Service instance is created.
        /// </summary>
        string systemKey = System.Configuration.ConfigurationManager.AppSettings["SecurityKey"];
        string systemurl = System.Configuration.ConfigurationManager.AppSettings["systemurl"];
        string companyname = System.Configuration.ConfigurationManager.AppSettings["companyname"];
        string documentsPath = System.Configuration.ConfigurationManager.AppSettings["DocumentsPath"];
        string TransactionConfirmationLink = ConfigurationManager.AppSettings["TransactionConfirmationLink"];
        /// <summary>
        /// Returned as ResponseDesc by the methods that succeed with code "1".
        /// </summary>
        string SuccessMessage = "Transaction Completed Successfully";
        string username = "";
        /// <summary>
        /// Selects the Company, SMSSetting and SMTPServer rows; the database values are lower-cased
        /// before being compared with it.
        /// </summary>
        string MainCompany = "001";
        /// <summary>
        /// AuthentificationLeads Base64Url-decodes this value to get the HS256 signing key for
        /// every JWT it returns.
        /// </summary>
        string keyEncoded = "YOUR_JWT_SIGNING_KEY";
        string systemsupportcenter = "system support center";

        /// <summary>
        /// Every outcome except an exception is returned as a signed JWT in ResponseDesc, with
        /// ResponseCode left unset. The client reads the real ResponseCode from the token payload.
        /// An exception returns its plain message with "200".
        /// </summary>
        public Response AuthentificationLeads(AuthentificationParameters body)
        {
            Response response = new Response();

            byte[] keyByte = Base64UrlDecode(keyEncoded);
            // DateDone is the current time converted to GlobalMethod.timezone. Every timestamp
            // this method writes uses that zone, and ValidateOTPLeads measures code age in the
            // same zone.
            var DateDone = System.TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            try
            {
                // The verification email template is checked before any credential work, so a
                // missing template fails every login.
                string pathEmailtemplate = Path.Combine(GlobalMethod.pathToEmailTemplates, "verificationcode.html");
                if (!File.Exists(pathEmailtemplate))
                    throw new ArgumentException("Email template not found");

                using (var entity = new AppDbContext())
                {
                    BradaBex.Models.Credentials credentials = new BradaBex.Models.Credentials 
                    { 
                        Username = body.UserName, 
                        Password = body.Password 
                    };
                    ICredentialsValidator credentialsValidator = new DraranixCredentialsValidator();
                    // The validator alone decides success; the Leads row is looked up only
                    // afterwards, in each branch.
                    if (credentialsValidator.IsValid(credentials))
                    {
                        // If the validator accepts a username that has no Leads row, lead is null
                        // and reading it throws, which ends as "200".
                        var lead = entity.Leads.Where(u => u.Email.ToLower() == credentials.Username.ToLower()).SingleOrDefault();
                        // With ImmediateChange set, the password must be used within 24 hours of
                        // DateModified. For example, a DateModified 30 hours old returns the
                        // expiry message. A null DateModified throws.
                        if (lead.ImmediateChange == true)
                        {
                            if ((DateDone - lead.DateModified.Value).TotalHours > 24)
                            {
                                string expiredToken = Jose.JWT.Encode(new TokenList { ResponseCode = "200", ResponseDesc = "Your password has expired, kindly use forgot password link to reset your password" }, keyByte, Jose.JwsAlgorithm.HS256);
                                response.ResponseDesc = expiredToken;
                                return response;
                            }
                        }

                        var company = entity.Company.Where(u => u.AdminCode.ToLower() == MainCompany).SingleOrDefault();
                        // The SMS and SMTP rows are read below without null checks, so a missing
                        // row throws while the payload is built.
                        var sms = entity.SMSSetting.Where(u => u.Company.ToLower() == MainCompany).SingleOrDefault();
                        var smtpserver = entity.SMTPServer.Where(u => u.Company.ToLower() == MainCompany).SingleOrDefault();

                        long RandomNo = GlobalMethod.RandomNumberOnLogin();
                        // A new code is stored only when no existing row already holds the same
                        // number.
                        var verifyrandomno = entity.RandomNumbersLeads.Where(u => u.RandomNumber == RandomNo).SingleOrDefault();
                        if (verifyrandomno == null)
                        {
                            RandomNumbersLeads saverandomnumber = new RandomNumbersLeads
                            {
                                Email = credentials.Username,
                                RandomNumber = RandomNo,
                                VStatus = "UnVerified",
                                CreatedDate = DateDone,
                            };
                            entity.RandomNumbersLeads.Add(saverandomnumber);
                            entity.SaveChanges();
                        }
                        // The same token is embedded in the JWT and stored in TokenLeads, so later
                        // calls that send it in the Token header can be mapped back to the lead's
                        // email.
                        string Token = usertoken(body.UserName, body.Password);

                        // The quotation dropdown values are included in the login payload, so the
                        // client receives them without a separate call.
                        LeadsQuotationDropdownValuesResponse dropdownValues = GetDropdownValuesLeadsQuotation();
                        TokenList payload = new TokenList
                        {
                            ResponseCode = "1",
                            ResponseDesc = "Login Successful",
                            Result = "1",
                            LoginTrials = 0,
                            IsGeneralMemberUser = "No",
                            ViewMemberRegistration = "No",
                            Company = null,
                            CompanyName = lead.CompanyName,
                            UserName = lead.Email,
                            UserNameDesc = lead.Username,
                            CompanyType = lead.CompanyType,
                            Branch = "001",
                            AccountStatus = "Active",
                            Invoice = "None",
                            SMsSenderID = string.IsNullOrEmpty(sms.SenderID) ? "undefined" : sms.SenderID,
                            SMsUserName = string.IsNullOrEmpty(sms.UserName) ? "undefined" : sms.UserName,
                            SMsURL = string.IsNullOrEmpty(sms.SMSURL) ? "undefined" : sms.SMSURL,
                            MobileNo = lead.MobileNo,
                            Email = lead.Email,
                            ServerName = string.IsNullOrEmpty(smtpserver.ServerName) ? "undefined" : smtpserver.ServerName,
                            Port = string.IsNullOrEmpty(smtpserver.Port) ? "undefined" : smtpserver.Port,
                            Sender = string.IsNullOrEmpty(smtpserver.Sender) ? "undefined" : smtpserver.Sender,

                            UserType = "",
                            MemberNo = "",
                            AutomateInterest = false,
                            Menu = MenuList(body.UserName),
                            Token = Token,
                            leadsQuotationDropdownsResponse = dropdownValues
                        };

                        // An identical token already in TokenLeads is reused rather than stored
                        // twice.
                        var verifytoken = entity.TokenLeads.Where(u => u.Text == Token).SingleOrDefault();
                        if (verifytoken == null)
                        {
                            TokenLeads savenewtoken = new TokenLeads
                            {
                                Email = credentials.Username,
                                Text = Token,
                                CreatedDate = DateDone,
                                LastTimeUsed = DateDone
                            };
                            entity.TokenLeads.Add(savenewtoken);
                            entity.SaveChanges();
                        }

                        string newToken = Jose.JWT.Encode(payload, keyByte, Jose.JwsAlgorithm.HS256);
                        response.ResponseDesc = newToken;
                        // A successful login resets LoginTrials to 0, which ValidateOTPLeads also
                        // counts, and refreshes DateModified, restarting the 24-hour
                        // ImmediateChange window.
                        lead.DateModified = DateDone;
                        lead.LoginTrials = 0;
                        entity.SaveChanges();
                        SendOTPPParameters request = new SendOTPPParameters
                        {
                            Otp = RandomNo,
                            Email = lead.Email,
                            MobileNo = GeneratePhoneNumber(lead.MobileNo),
                            UserName = lead.Username,
                        };
                        // The code is sent after the JWT is built, and the send result is ignored.
                        // With no Token header, SendOTPLeads falls back to request.UserName.
                        SendOTPLeads(request);
                    }
                    else
                    {
                        // Failed validation: an unknown email gets a plain rejection, a locked
                        // lead gets the lock message, and any other lead has its trial counter
                        // raised.
                        var lead = entity.Leads.Where(u => u.Email.ToLower() == credentials.Username.ToLower()).SingleOrDefault();
                        if (lead == null)
                        {

                            // No lead matches this email, so no counter is changed.
                            string invalidCredentials = Jose.JWT.Encode(new TokenList { ResponseCode = "200", ResponseDesc = "Invalid Credentials" }, keyByte, Jose.JwsAlgorithm.HS256);
                            response.ResponseDesc = invalidCredentials;
                            return response;
                        }

                        // A lead that is already locked gets the lock message without its counter
                        // changing.
                        if (lead.IsActive == false)
                        {
                            string lockedToken = Jose.JWT.Encode(new TokenList { ResponseCode = "200", ResponseDesc = "Your account is locked, please use forgot password url below to reset your password." }, keyByte, Jose.JwsAlgorithm.HS256);
                            response.ResponseDesc = lockedToken;
                            return response;

                        }
                        int tries = 0;
                        if (lead.LoginTrials == null)
                        {
                            tries = 0;
                        }
                        else
                        {
                            tries = Convert.ToInt32(lead.LoginTrials);
                        }
                        // tries is the number of attempts left after this failure. LoginTrials 0
                        // gives 3, 2 gives 1, and 3 gives 0, which locks the account. Higher
                        // counts go negative and are clamped to 0.
                        tries = (4 - (tries + 1));
                        if (tries < 0)
                        {
                            tries = 0;
                        }
                        var attempts = "";
                        if (tries == 3)
                        {
                            attempts = tries.ToString() + " attempts remaining";
                        }
                        else if (tries == 2)
                        {
                            attempts = tries.ToString() + " attempts remaining";
                        }
                        else if (tries == 1)
                        {
                            attempts = tries.ToString() + " attempt remaining!!!";
                        }
                        else
                        {
                            attempts = "Sorry, your account has been locked";
                        }
                        // The failure JWT carries the remaining attempts in LoginTrials next to
                        // the message.
                        string failedLogin = Jose.JWT.Encode(new TokenList { ResponseCode = "200", LoginTrials = tries, ResponseDesc = attempts }, keyByte, Jose.JwsAlgorithm.HS256);
                        response.ResponseDesc = failedLogin;
                        if (lead != null)
                        {
                            // When no attempts remain, IsActive is set to false, so later logins
                            // take the locked branch above.
                            if (tries <= 0)
                            {
                                lead.IsActive = false;
                                lead.LoginTrials = lead.LoginTrials + 1;
                                lead.DateModified = DateDone;
                                entity.SaveChanges();
                            }
                            else
                            {
                                lead.LoginTrials = lead.LoginTrials + 1;
                                lead.DateModified = DateDone;
                                entity.SaveChanges();
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogError("authentificating Leads", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Issues a new verification code for the lead identified by the Token header. A missing or
        /// unknown token returns a new Response with no codes set.
        /// </summary>
        public Response ResendOTPLeads()
        {
            Response response = new Response();
            try
            {
                var DateDone = System.TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);
                var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                using (var entity = new AppDbContext())
                {
                    var gettoken = entity.TokenLeads.Where(u => u.Text == token).FirstOrDefault();
                    if (gettoken != null)
                    {
                        string username = gettoken.Email;
                        // Every UnVerified code for this email is marked Resend. Because
                        // ValidateOTPLeads only accepts UnVerified codes, only the new code will
                        // validate.
                        var randomnos = entity.RandomNumbersLeads.Where(u => u.Email == username && u.VStatus == "UnVerified").ToList();
                        foreach (var row in randomnos)
                        {
                            row.VStatus = "Resend";
                            row.UPDatedDate = DateDone;
                            entity.SaveChanges();
                        }
                        long RandomNo = GlobalMethod.RandomNumberOnLogin();
                        // Same rule as at login: a number already present in the table is not
                        // stored again.
                        var verifyrandomno = entity.RandomNumbersLeads.Where(u => u.RandomNumber == RandomNo).SingleOrDefault();
                        var lead = entity.Leads.Where(u => u.Email == username).SingleOrDefault();
                        if (verifyrandomno == null)
                        {
                            RandomNumbersLeads saverandomnumber = new RandomNumbersLeads
                            {
                                Email = username,
                                RandomNumber = RandomNo,
                                VStatus = "UnVerified",
                                CreatedDate = DateDone,
                            };
                            entity.RandomNumbersLeads.Add(saverandomnumber);
                            entity.SaveChanges();
                        }
                        SendOTPPParameters request = new SendOTPPParameters
                        {
                            Otp = RandomNo,
                            Email = username,
                            MobileNo = GeneratePhoneNumber(lead.MobileNo)
                        };
                        // The send result is ignored; this method reports success regardless.
                        SendOTPLeads(request);
                        response.ResponseCode = "1";
                        response.ResponseDesc = SuccessMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ResendOTP", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Sends the code by SMS when the SMS setting has a SenderID, and by email when the SMTP
        /// setting has a Sender. Either channel may be skipped, and "1" is returned unless an
        /// exception occurs.
        /// </summary>
        public Response SendOTPLeads(SendOTPPParameters body)
        {
            Response response = new Response();
            string username = "";

            try
            {

                using (var entity = new AppDbContext())
                {
                    // A Token header takes priority over body.UserName; an unknown token makes
                    // gettoken null and the method returns "200".
                    var token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var gettoken = entity.TokenLeads.Where(u => u.Text == token).SingleOrDefault();
                        username = gettoken.Email;
                    }
                    else
                    {
                        username = body.UserName;
                    }
                    var lead = entity.Leads.Where(u => u.Email == username).SingleOrDefault();
                    var company = entity.Company.Where(u => u.AdminCode.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                    // A missing SMS or SMTP row for MainCompany throws when its fields are read
                    // below.
                    var sms = entity.SMSSetting.Where(u => u.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                    var smtpserver = entity.SMTPServer.Where(u => u.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                    if (sms.SenderID != null)
                    {
                        smslist smslist = new smslist
                        {
                            SMsAPIKey = sms.APIKey,
                            SMsSenderID = sms.SenderID,
                            SMsUserName = sms.UserName,
                            SMSText = "Verification Code: " + body.Otp.ToString(),
                            SMSURL = sms.SMSURL,
                            MobileNo = GeneratePhoneNumber(body.MobileNo),
                            MemberName = "undefined"
                        };
                        SMSHandler smsHandler = new SMSHandler();
                        smsHandler.sendsms(smslist);
                    }
                    if (smtpserver.Sender != null)
                    {
                        // The subject also carries the code, for example "Verification
                        // Code_482913".
                        string Subject = "Verification Code_" + body.Otp.ToString();
                        EmailCredentialParameters emailCredentialParameters = new EmailCredentialParameters
                        {
                            Sender = smtpserver.Sender,
                            ServerName = smtpserver.ServerName,
                            Port = smtpserver.Port,
                            Password = smtpserver.Password,
                            CompanyName = company.AdminName.ToUpper()
                        };
                        VerificationCodeParameters verificationCodeParameters = new VerificationCodeParameters
                        {
                            name = body.UserName,
                            code = body.Otp,
                            companyname = companyname
                        };
                        string message = GlobalMethod.ProcessVerificationCode(verificationCodeParameters, "verificationcode.html");
                        // A result of "2" from template processing skips the email without failing
                        // the call.
                        if (message != "2")
                        {
                            GlobalMethod.SendEmail(emailCredentialParameters, Subject, message, body.Email, null, "");
                        }
                    }
                    response.ResponseCode = "1";
                    response.ResponseDesc = SuccessMessage;
                }
            }
            catch (Exception ex)
            {
                LogError("SendOTP", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Checks a submitted code against the lead's stored UnVerified codes. A correct code
        /// inside the time limit is marked Verified; a wrong code counts toward locking the
        /// account.
        /// </summary>
        public Response ValidateOTPLeads(ValidateOTPParameters request)
        {
            Response response = new Response();
            try
            {
                using (var entity = new AppDbContext())
                {
                    // The lead is matched by email ignoring case; no match returns "Invalid OTP"
                    // without any counter change.
                    var lead = entity.Leads.Where(u => u.Email.ToLower() == request.Username.ToLower()).SingleOrDefault();
                    if (lead != null)
                    {
                        // A locked lead is refused before the code is checked.
                        if (lead.IsActive == false)
                        {
                            response.ResponseCode = "200";
                            response.ResponseDesc = "Your account is locked, kindly use forgot password link to reset your password.";
                            return response;
                        }
                        // The stored number is compared as text with the submitted OTP. Codes
                        // marked Resend or Verified never match, and SingleOrDefault throws if two
                        // UnVerified rows match.
                        RandomNumbersLeads randomNumber = entity.RandomNumbersLeads.Where(u => u.Email == lead.Email && u.RandomNumber.ToString() == request.OTP && u.VStatus == "UnVerified").SingleOrDefault();
                        var now = DateTime.Now;
                        if (randomNumber != null)
                        {
                            DateTime createdDate = Convert.ToDateTime(randomNumber.CreatedDate);
                            now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);
                            // Codes expire 120 seconds after CreatedDate. A code created 90
                            // seconds ago passes, while one created 150 seconds ago is refused. An
                            // expired code stays UnVerified and adds no trial.
                            if (now.Subtract(createdDate).TotalSeconds > 120)
                            {
                                response.ResponseCode = "200";
                                response.ResponseDesc = "The otp has expired, please resend the otp and verify again";
                                return response;
                            }
                            response.ResponseCode = "1";
                            response.ResponseDesc = SuccessMessage;
                            // Marking the code Verified makes it single-use, because the lookup
                            // above only matches UnVerified codes.
                            randomNumber.VStatus = "Verified";
                            entity.SaveChanges();
                        }
                        else
                        {
                            // A wrong code raises LoginTrials, which a successful login resets to
                            // 0. The lead is locked only when the count reaches exactly 3.
                            lead.LoginTrials = lead.LoginTrials + 1;
                            if (lead.LoginTrials == 3)
                            {
                                lead.IsActive = false;
                            }
                            entity.SaveChanges();
                            response.ResponseCode = "200";
                            response.ResponseDesc = "Invalid OTP";
                        }
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = "Invalid OTP";
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ValidateOTPLeads", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Runs spGetDropdownValuesLeadsQuotation and reads companytypes and counties from the
        /// first row as strings. An empty result returns a new response with nothing set, and an
        /// exception returns "200".
        /// </summary>
        public LeadsQuotationDropdownValuesResponse GetDropdownValuesLeadsQuotation()
        {
            LeadsQuotationDropdownValuesResponse response = new LeadsQuotationDropdownValuesResponse();
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                {
                    using (SqlCommand command = new SqlCommand("spGetDropdownValuesLeadsQuotation", connection))
                    {
                        ds = new DataSet("Data");
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Clear();
                        if (connection.State == ConnectionState.Closed)
                        {
                            connection.Open();
                        }
                        SQAdapter.SelectCommand = command;
                        SQAdapter.Fill(ds, "Data");
                        if (ds.Tables["Data"].Rows.Count > 0)
                        {
                            response = new LeadsQuotationDropdownValuesResponse
                            {
                                ResponseCode = ds.Tables["Data"].Rows[0]["ResponseCode"].ToString(),
                                ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString(),
                                companytypes = ds.Tables["Data"].Rows[0]["companytypes"].ToString(),
                                counties = ds.Tables["Data"].Rows[0]["counties"].ToString(),
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalMethod.LogError("GetDropdownValuesLeadsQuotation", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Only records an activity log entry by name and returns an empty Response; no request
        /// data is read.
        /// </summary>
        public Response PaymentConfirmation()
        {
            Response response = new Response();
            string activity = "MPesaConfirmation";
            AddActivityLogByNameOnly(activity);
            return response;
        }
        /// <summary>
        /// Same as PaymentConfirmation, with a different activity name.
        /// </summary>
        public Response PaymentValidation()
        {
            Response response = new Response();
            string activity = "MPesaValidation";
            AddActivityLogByNameOnly(activity);
            return response;
        }

    }

}
