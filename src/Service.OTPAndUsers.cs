/*
 * Handles one-time codes and staff accounts for the web service. ValidateOTP checks a submitted
 * code through the spValidateOTP procedure, ResendOTP retires a user's outstanding codes and
 * issues a fresh one, and SendOTP delivers a code by SMS and email. UsersList and SaveUser read
 * and create users in the caller's company through stored procedures, and
 * SendNotificationToUserOnRegistration resets a new user's password and sends a credentials link.
 * Most methods find the caller by looking up the Token request header in the Tokens table. Several
 * methods use the instance members ds, SQAdapter, SQConnection and SQCommand rather than locals,
 * so their contents and connection state carry over between calls on the same Service object.
 * Failures are logged through LogError and reported as ResponseCode "200" with the exception text,
 * except in UsersList, which returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.Configuration;
using System.Linq;
using BradaBex.Models;
using System.Security.Cryptography;
using System.ServiceModel.Web;
using System.Configuration;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Jose;

using System.Security.Principal;
using System.ServiceModel.Activation;
using System.Web.Script.Serialization;



namespace BradaBex
{
    public partial class Service : IService
    {
        /// <summary>
        /// The username is looked up first among users and, if absent, among leads. Only users are
        /// checked against spValidateOTP here; leads are handed to ValidateOTPLeads.
        /// </summary>
        public ValidateOTPResponse ValidateOTP(ValidateOTPParameters request)
        {
            ValidateOTPResponse Otpresponse = new ValidateOTPResponse();
            Response response = new Response();
            // TransDate is the current server time re-expressed in the zone named by
            // GlobalMethod.timezone. For example, 10:00 on a UTC server becomes 13:00 if that zone
            // is three hours ahead. The procedure receives it as the reference time.
            DateTime TransDate = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Both sides are lowercased, so "Alice" and "alice" match the same row. Two
                    // users differing only in case make SingleOrDefault throw, and the catch turns
                    // that into a 200 response.
                    var user = db.User.Where(u => u.UserName.ToLower() == request.Username.ToLower()).SingleOrDefault();

                    if (user != null)
                    {
                        // An inactive account is refused before the code is checked, so a locked
                        // user never reaches spValidateOTP.
                        if (user.IsActive == false)
                        {
                            Otpresponse.ResponseCode = "200";
                            Otpresponse.ResponseDesc = "Your account is locked, kindly use forgot password link to reset your password.";
                            return Otpresponse;
                        }
                        // This method opens its own connection, which the using block disposes.
                        // UsersList and SaveUser use the shared SQConnection instead.
                        using (SqlConnection SQConnect = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                        {
                            using (SqlCommand SQCommand = new SqlCommand("spValidateOTP", SQConnect))
                            {
                                // ds and SQAdapter belong to the Service instance. A fresh DataSet
                                // is made here so that no rows from an earlier call remain.
                                ds = new DataSet("Data");

                                SQCommand.CommandType = CommandType.StoredProcedure;
                                SQCommand.Parameters.Clear();
                                // The submitted code goes to the procedure as @RandomNumber, the
                                // same name the RandomNumbers rows use for issued codes.
                                SQCommand.Parameters.AddWithValue("@UserName", request.Username);
                                SQCommand.Parameters.AddWithValue("@RandomNumber", request.OTP);
                                SQCommand.Parameters.AddWithValue("@TransDate", TransDate);

                                // A connection created just above is always closed at this point,
                                // so Open always runs.
                                if (SQConnect.State.Equals(ConnectionState.Closed))
                                {
                                    SQConnect.Open();
                                }
                                SQAdapter.SelectCommand = SQCommand;
                                SQAdapter.Fill(ds, "Data");

                                // Only the first row is read. A ResponseCode of "1" means the code
                                // was accepted, and that row also carries the payment details. Any
                                // other value sends the procedure's ResponseDesc back as a 200
                                // failure.
                                if (ds.Tables["Data"].Rows.Count > 0)
                                {
                                    if (ds.Tables["Data"].Rows[0]["ResponseCode"].ToString() == "1")
                                    {
                                        Otpresponse.ResponseCode = "1";
                                        Otpresponse.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                                        // Convert.ToBoolean and Convert.ToDecimal throw on a
                                        // DBNull column. That ends in the catch block, which
                                        // returns the exception text as a 200 response.
                                        Otpresponse.IsPayable = Convert.ToBoolean(ds.Tables["Data"].Rows[0]["IsPayable"]);
                                        Otpresponse.RandomNumberItems = ds.Tables["Data"].Rows[0]["RandomNumberItems"].ToString();
                                        Otpresponse.PaybillNo = ds.Tables["Data"].Rows[0]["PaybillNo"].ToString();
                                        Otpresponse.AccountNo = ds.Tables["Data"].Rows[0]["AccountNo"].ToString();
                                        Otpresponse.AmountToPay = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["AmountToPay"]);


                                    }
                                    else
                                    {
                                        Otpresponse.ResponseCode = "200";
                                        Otpresponse.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                                        // A rejected code reports IsPayable false and
                                        // RandomNumberItems "0". PaybillNo, AccountNo and
                                        // AmountToPay stay unset.
                                        Otpresponse.IsPayable = false;
                                        Otpresponse.RandomNumberItems = "0";
                                    }
                                }
                                else
                                {
                                    // An empty result set is reported as a generic failure.
                                    Otpresponse.ResponseCode = "200";
                                    Otpresponse.ResponseDesc = "Error in the request";

                                }
                            }
                        }


                    }
                    else

                    {
                        // Leads are matched by email rather than by user name. A lead whose status
                        // is "denied", in any letter case, is skipped.
                        var leads = db.Leads.Where(u => u.Email.ToLower() == request.Username.ToLower() && u.Status.ToLower() != "denied").SingleOrDefault();
                        if (leads != null)
                        {
                            // Only the code and description are copied from ValidateOTPLeads, and
                            // a lead is never reported as payable.
                            response = ValidateOTPLeads(request);
                            Otpresponse = new ValidateOTPResponse
                            {
                                ResponseCode = response.ResponseCode,
                                ResponseDesc = response.ResponseDesc,
                                IsPayable = false
                            };
                        }
                        else
                        {
                            // Neither a user nor an eligible lead matched. The reply gives the
                            // same text for an unknown name as for a wrong code.
                            Otpresponse.ResponseCode = "200";
                            Otpresponse.ResponseDesc = "Invalid OTP";
                        }
                    }



                }
            }
            catch (Exception ex)
            {
                Otpresponse.ResponseCode = "200";
                Otpresponse.ResponseDesc = ex.Message;

                LogError("ValidateOTP", ex.Message);
            }

            return Otpresponse;
        }

        /// <summary>
        /// Works only for a caller that sends a token. The token is looked up in Tokens first and,
        /// failing that, in TokenLeads, which hands the request to ResendOTPLeads. If neither table
        /// holds it, the response is returned without a code or description set here.
        /// </summary>
        public Response ResendOTP()
        {
            Response response = new Response();
            try
            {

                DateTime TransDate = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);
                string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];

                using (AppDbContext db = new AppDbContext())
                {
                    // FirstOrDefault is used here, so duplicate token rows do not throw, unlike
                    // the SingleOrDefault lookups in the other methods.
                    Token objToken = db.Tokens.Where(u => u.Text == token).FirstOrDefault();
                    if (objToken != null)
                    {
                        string username = objToken.UserName;

                        // Every code still UnVerified for this user is moved to "Resend" before
                        // the new code is made. After the insert below, the newest code is the
                        // only UnVerified one. SaveChanges runs once per row, so a failure partway
                        // leaves the earlier rows already updated.
                        List<RandomNumbers> LstRandomNumbers = db.RandomNumbers.Where(u => (u.UserName == username && u.VStatus == "UnVerified")).ToList();

                        foreach (var itm in LstRandomNumbers)
                        {
                            itm.VStatus = "Resend";
                            itm.UPDatedDate = TransDate;
                            db.SaveChanges();
                        }

                        long RandomNo = GlobalMethod.RandomNumberOnLogin();


                        // A new UnVerified row is stored only when no existing row, for any user,
                        // already holds the generated number.
                        RandomNumbers _RandomNumbers = db.RandomNumbers.Where(u => u.RandomNumber == RandomNo).SingleOrDefault();
                        // If the token names a user with no User row, objlocUser is null and the
                        // property reads below throw into the catch.
                        User objlocUser = db.User.Where(u => u.UserName == username).SingleOrDefault();

                        if (_RandomNumbers == null)
                        {
                            RandomNumbers objRandomNumbers = new RandomNumbers()
                            {
                                Company = objlocUser.Company,
                                UserName = objlocUser.UserName,
                                RandomNumber = RandomNo,
                                VStatus = "UnVerified",
                                CreatedDate = TransDate
                            };

                            db.RandomNumbers.Add(objRandomNumbers);
                            db.SaveChanges();
                        }

                        // The Token header is still present when SendOTP runs. SendOTP therefore
                        // resolves the user from that token and skips its UnVerified-code check.
                        // The number and contact details come from the user row.
                        SendOTPPParameters _Otp = new SendOTPPParameters()
                        {
                            Otp = RandomNo,
                            Email = objlocUser.Email,
                            MobileNo = GeneratePhoneNumber(objlocUser.MobileNo),

                        };
                        // The Response returned by SendOTP is not inspected. The resend reports
                        // "1" as long as no exception reached this method.
                        SendOTP(_Otp);
                        response.ResponseCode = "1";
                        response.ResponseDesc = SuccessMessage;
                    }
                    else
                    {
                        Models.TokenLeads objTokenLeads = db.TokenLeads.Where(u => u.Text == token).FirstOrDefault();

                        if (objTokenLeads != null)
                        {
                            response = ResendOTPLeads();
                        }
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
        /// Delivers an OTP by SMS and by email using the user's company settings, falling back to
        /// MainCompany's. It is called directly and from ResendOTP.
        /// </summary>
        public Response SendOTP(SendOTPPParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // When a token is present, the user comes from the Tokens table and
                    // body.UserName is ignored. An unknown token leaves objToken null, so the
                    // dereference throws and the method returns a 200 response.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token objToken = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = objToken.UserName;
                    }
                    else
                    {
                        username = body.UserName;
                    }

                    // A missing user makes user.Company throw at the company lookup, so every
                    // later step assumes a real user.
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();

                    // Without a token, the caller must show a current code: body.Otp has to match
                    // an UnVerified row for that user name. Otherwise the request fails as
                    // UnAuthorized before anything is sent.
                    if (token == null && !db.RandomNumbers.Any(u => u.UserName == username && u.RandomNumber == body.Otp && u.VStatus == "UnVerified"))
                    {
                        throw new ArgumentException("UnAuthorized");
                    }

                    Models.Company objcompany = db.Company.Where(u => u.AdminCode.ToLower() == user.Company.ToLower()).SingleOrDefault();

                    // Only rows with Status "Active" count. Each lookup expects at most one such
                    // row per company, and two active rows make SingleOrDefault throw.
                    var SMSmain = db.SMSSetting.Where(u => u.Company.ToLower() == MainCompany.ToLower() && u.Status == "Active").SingleOrDefault();
                    var SMSaccount = db.SMSSetting.Where(u => u.Company.ToLower() == user.Company.ToLower() && u.Status == "Active").SingleOrDefault();
                    var SMTPServeraccount = db.SMTPServer.Where(u => u.Company.ToLower() == user.Company.ToLower() && u.Status == "Active").SingleOrDefault();
                    var SMTPServermain = db.SMTPServer.Where(u => u.Company.ToLower() == MainCompany.ToLower() && u.Status == "Active").SingleOrDefault();


                    // A company without its own active setting uses MainCompany's. For example, a
                    // user whose company has no active SMTP row gets email through MainCompany's
                    // server. When both are missing, that channel is skipped.
                    if (SMSaccount == null)
                        SMSaccount = SMSmain;
                    if (SMTPServeraccount == null)
                        SMTPServeraccount = SMTPServermain;

                    if (SMSaccount != null)
                    {

                        // The text promises a two-minute lifetime, but nothing in this method
                        // records or checks that expiry.
                        smslist sms = new smslist()
                        {
                            SMsAPIKey = SMSaccount.APIKey,
                            SMsSenderID = SMSaccount.SenderID,
                            SMsUserName = SMSaccount.UserName,
                            SMSText = body.Otp.ToString() + " is your one time pin. It will expire in the next 2 minutes",
                            SMSURL = SMSaccount.SMSURL,
                            MobileNo = GeneratePhoneNumber(body.MobileNo),
                            MemberName = "undefined",
                        };

                        SMSHandler objSMSHandler = new SMSHandler();
                        objSMSHandler.sendsms(sms);

                    }


                    if (SMTPServeraccount != null)
                    {

                        // CompanyName comes from the user's company row even when the server
                        // settings belong to MainCompany. A missing company row therefore throws
                        // here.
                        EmailCredentialParameters Cred = new EmailCredentialParameters()
                        {
                            Sender = SMTPServeraccount.Sender,
                            ServerName = SMTPServeraccount.ServerName,
                            Port = SMTPServeraccount.Port,
                            Password = SMTPServeraccount.Password,
                            CompanyName = objcompany.AdminName.ToUpper(),
                            UserName = SMTPServeraccount.UserName
                        };

                        string subject = "Verification Code_"+ body.Otp.ToString();


                        // ProcessVerificationCode fills the verificationcode.html template. A
                        // return of "2" skips the email, and any other value is sent as the
                        // message body.
                        string messageBody = GlobalMethod.ProcessVerificationCode(
                            new VerificationCodeParameters()
                            {
                                name = body.UserName,
                                code = body.Otp,
                                companyname = objcompany.AdminName

                            }, "verificationcode.html");

                        if (messageBody != "2")
                            GlobalMethod.SendEmail(Cred, subject, messageBody, body.Email, null, "");

                    }

                    // Success is reported whenever no exception was thrown, including when neither
                    // channel had settings and nothing was sent.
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
        /// Returns the users of the caller's company from spGetUsers. On any error it returns null,
        /// not an empty list.
        /// </summary>
        public List<UsersList> UsersList()
        {
            List<UsersList> UsersList = new List<UsersList>();

            string username = "";

            try
            {
                using (AppDbContext db = new AppDbContext())
                {

                    // Without a token header, username stays empty and objLocUser is null unless a
                    // user with an empty name exists. Reading its Company then throws, and the
                    // method returns null.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token objToken = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = objToken.UserName;
                    }
                    User objLocUser = db.User.Where(u => u.UserName == username).SingleOrDefault();

                    // The shared SQConnection may still be open from an earlier call. Its
                    // connection string is set only while it is closed, because changing
                    // ConnectionString on an open SqlConnection throws InvalidOperationException.
                    // The second check opens it only if it is still closed.
                    if (SQConnection.State.Equals(ConnectionState.Closed))
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }

                    if (SQConnection.State.Equals(ConnectionState.Closed))
                    {
                        SQConnection.Open();
                    }

                    // SQCommand is shared as well. Parameters.Clear() drops the parameters left by
                    // whatever procedure last ran on it.
                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "spGetUsers";

                    SQCommand.Parameters.Clear();

                    SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = objLocUser.Company;
                    // SqlCommand.CommandTimeout is measured in seconds.
                    SQCommand.CommandTimeout = 600000000;

                    // The reader must be closed before the shared connection can run another
                    // command. The connection itself is left open.
                    SqlDataReader reader = SQCommand.ExecuteReader();

                    while (reader.Read())
                    {

                        UsersList user = new UsersList
                        {
                            UserName = reader["UserName"].ToString(),
                            FullName = reader["FullName"].ToString(),
                            MobileNo = reader["MobileNo"].ToString(),
                            Email = reader["Email"].ToString(),
                            IDNo = reader["IDNo"].ToString(),
                            UserGroup = reader["UserGroup"].ToString(),
                            Status = reader["Status"].ToString()

                        };

                        UsersList.Add(user);
                    }
                    reader.Close();

                }

            }
            catch (Exception ex)
            {
                LogError("UsersList", ex.Message);
                return null;
            }

            return UsersList;
        }
        /// <summary>
        /// Creates a user in the caller's company through sp_SaveUsers with a random numeric
        /// password. The plain password is neither returned nor sent from here;
        /// SendNotificationToUserOnRegistration later sets a fresh one and emails it.
        /// </summary>
        public Response SaveUser(SaveUserParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                // The registration template is checked before any database work. A missing file
                // returns early without creating the user.
                if (!File.Exists(Path.Combine(GlobalMethod.pathToEmailTemplates, "userregistration.html")))
                {
                    response.ResponseCode = "200";
                    response.ResponseDesc = "Email Template userregistration does not exist";
                    return response;
                }
                using (AppDbContext db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token objToken = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = objToken.UserName;
                    }

                    // The new user inherits the caller's Company. A missing token or unknown
                    // caller leaves objLocUser null and fails in the catch.
                    User objLocUser = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    Models.Company objcompany = db.Company.Where(u => u.AdminCode == objLocUser.Company).SingleOrDefault();

                    if (SQConnection.State.Equals(ConnectionState.Closed))
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }

                    if (SQConnection.State.Equals(ConnectionState.Closed))
                    {
                        SQConnection.Open();
                    }
                    // The same generator that makes OTPs supplies the initial password. It reaches
                    // the database only in the form returned by MibeviaCryptoEngine.Encrypt with
                    // true, the same call the notification method uses.
                    string randompasswordString = Convert.ToString(GlobalMethod.RandomNumberOnLogin());

                    ds = new DataSet("Data");
                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "sp_SaveUsers";

                    SQCommand.Parameters.Clear();

                    SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = objLocUser.Company;
                    SQCommand.Parameters.Add("@Branch", SqlDbType.NVarChar).Value = body.Branch;
                    SQCommand.Parameters.Add("@MobileNo", SqlDbType.NVarChar).Value = body.MobileNo;
                    SQCommand.Parameters.Add("@Email", SqlDbType.NVarChar).Value = body.Email;
                    SQCommand.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = body.UserName;
                    SQCommand.Parameters.Add("@Description", SqlDbType.NVarChar).Value = body.Description;
                    SQCommand.Parameters.Add("@Password", SqlDbType.NVarChar).Value = MibeviaCryptoEngine.Encrypt(randompasswordString, true);
                    SQCommand.Parameters.Add("@IDNo", SqlDbType.NVarChar).Value = body.IDNo;
                    SQCommand.Parameters.Add("@UserGroup", SqlDbType.NVarChar).Value = body.UserGroup;
                    // @UserID records the calling user taken from the token, and @WorkStation the
                    // server's machine name.
                    SQCommand.Parameters.Add("@UserID", SqlDbType.NVarChar).Value = username;
                    SQCommand.Parameters.Add("@WorkStation", SqlDbType.NVarChar).Value = Environment.MachineName;
                    SQCommand.Parameters.Add("@Source", SqlDbType.NVarChar).Value = "online";
                    SQCommand.CommandTimeout = 600000000;

                    // Fill runs the procedure through the shared adapter on the already-open
                    // shared connection.
                    SQAdapter.SelectCommand = SQCommand;
                    SQAdapter.Fill(ds, "Data");

                    // The procedure reports through the first column of its first row: "1" means
                    // the user was created, and any other value is returned as the failure text.
                    // With no rows at all, the response goes back with nothing set here.
                    if (ds.Tables["Data"].Rows.Count > 0)
                    {
                        if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                        {
                            response.ResponseCode = "1";
                            response.ResponseDesc = SuccessMessage;
                        }
                        else
                        {
                            response.ResponseCode = "200";
                            response.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("SaveUser ", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }

            return response;
        }
        /// <summary>
        /// Sends a newly registered user their login details: a short SMS pointing to the email,
        /// and an email with a fresh password and a reset link carrying a signed token. Paragm1
        /// must be a JSON object whose UserName names the target user.
        /// </summary>
        public Response SendNotificationToUserOnRegistration(GeneralParameters body)
        {
            Response response = new Response();
            DateTime TransDate = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);
            // secretKey is derived before the try block. A failure decoding systemKey therefore
            // escapes this method instead of becoming a 200 response.
            byte[] secretKey = Base64UrlDecode(MibeviaCryptoEngine.Decrypt(systemKey, true));
            try
            {
                // Text that is not a JSON object makes Parse throw. A missing UserName property
                // makes the indexer return null, and ToString then throws. Both cases are reported
                // through the catch.
                JObject ticket = JObject.Parse(body.Paragm1);
                if (ticket == null) { throw new ArgumentException("No records"); }
                // The name is staged in a one-row table inside the shared ds and read back from
                // there for the lookup and the token payload.
                DataTable dt = new DataTable("Data");
                DataColumn NewColumn = new DataColumn("UserName", typeof(System.String));

                dt.Columns.Add(NewColumn);
                dt.Rows.Add(new object[] {

                    ticket["UserName"].ToString()
                });
                ds = new DataSet("Data");
                ds.Tables.Add(dt);

                using (AppDbContext db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];

                    // username here is an instance member, not a local. An unknown token sets it
                    // to the empty string, which matches no caller.
                    if (token != null)
                    {
                        Token objToken = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = objToken?.UserName ?? "";
                    }
                    string jsonUserName = ds.Tables["Data"].Rows[0]["UserName"].ToString();

                    User user = db.User.Where(u => u.UserName == jsonUserName).SingleOrDefault();
                    User caller = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    // The caller must be a known user, and a target that exists must belong to the
                    // caller's company. This check runs before the not-found check, so an unknown
                    // caller gets UnAuthorized even when the target is also missing.
                    if (caller == null || (user != null && user.Company != caller.Company))
                    {
                        throw new ArgumentException("UnAuthorized");
                    }
                    if (user == null)
                    {
                        throw new ArgumentException("User not found");
                    }
                    // The company row is required later for the email display name. A null result
                    // throws at AdminName.
                    Models.Company objcompany = db.Company.Where(u => u.AdminCode.ToLower() == user.Company.ToLower()).SingleOrDefault();


                    // Unlike SendOTP, these lookups ignore Status, so any row for the company
                    // counts. More than one row for a company makes SingleOrDefault throw.
                    var SMSmain = db.SMSSetting.Where(u => u.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                    var SMSaccount = db.SMSSetting.Where(u => u.Company.ToLower() == user.Company.ToLower()).SingleOrDefault();
                    var SMTPServeraccount = db.SMTPServer.Where(u => u.Company.ToLower() == user.Company.ToLower()).SingleOrDefault();
                    var SMTPServermain = db.SMTPServer.Where(u => u.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();

                    if (SMSaccount == null)
                        SMSaccount = SMSmain;
                    if (SMTPServeraccount == null)
                        SMTPServeraccount = SMTPServermain;

                    // SMS goes out only when the chosen setting has a SenderID, and email only
                    // when the chosen SMTP row has a Sender. The null-conditional operator also
                    // covers both settings being absent.
                    if (SMSaccount?.SenderID != null)
                    {
                        // The SMS carries no secret. It names the user by
                        // GlobalMethod.GetFirstName of Description and shows the address through
                        // MaskEmail.
                        string SMSmessage = "Dear " + GlobalMethod.GetFirstName(user.Description) + ", your system login credentials has been send to email " + MaskEmail(user.Email);
                        smslist sms = new smslist()
                        {
                            SMsAPIKey = SMSaccount.APIKey,
                            SMsSenderID = SMSaccount.SenderID,
                            SMsUserName = SMSaccount.UserName,
                            SMSText = SMSmessage,
                            SMSURL = SMSaccount.SMSURL,
                            MobileNo = GeneratePhoneNumber(user.MobileNo),
                            MemberName = "undefined",
                        };

                        SMSHandler objSMSHandler = new SMSHandler();
                        objSMSHandler.sendsms(sms);

                    }


                    if (SMTPServeraccount?.Sender != null)
                    {
                        // The password is replaced and saved, with ImmediateChange set, before the
                        // template is built. It therefore changes even when the template step
                        // returns "2" and no email goes out. user is known to be non-null here, so
                        // the inner check always passes.
                        string randompassword = Convert.ToString(GlobalMethod.RandomNumberOnLogin());
                        if (user != null)
                        {
                            user.Password = MibeviaCryptoEngine.Encrypt(randompassword, true);
                            user.UpdatedDate = TransDate;
                            user.ImmediateChange = true;
                            db.SaveChanges();
                        }
                        // The link token is a JWT signed with HS256 using secretKey. Its payload
                        // holds the user name and the new plain password.
                        var Tokenobject = JWT.Encode(new SendNotificationToUserObject()
                        {
                            UserName = ds.Tables["Data"].Rows[0]["UserName"].ToString(),
                            Password = randompassword
                        }, secretKey, JwsAlgorithm.HS256);
                        // The token travels as the id query value on the resetpassword route after
                        // systemurl's hash.
                        var url = systemurl + "#/pages/resetpassword" + "?id=" + Tokenobject;

                        string messageBody = GlobalMethod.ProcessUserRegistration(
                            new SendNotificationToUserOnRegistrationParameters()
                            {
                                username = user.UserName,
                                name = GlobalMethod.GetFirstName(user.Description),
                                companyname = objcompany.AdminName.ToUpper(),
                                url = url,
                                password = randompassword,
                                Email= user.Email,
                                MobileNo = user.MobileNo

                            }, "userregistration.html");

                        // As in SendOTP, a "2" from the template processor skips the email. The
                        // server details come from the chosen SMTP row, and the display name comes
                        // from the user's company.
                        if (messageBody != "2")
                        {
                            EmailCredentialParameters Cred = new EmailCredentialParameters();
                            Cred.Sender = SMTPServeraccount.Sender;
                            Cred.ServerName = SMTPServeraccount.ServerName;
                            Cred.Port = SMTPServeraccount.Port;
                            Cred.Password = SMTPServeraccount.Password;
                            Cred.CompanyName = objcompany.AdminName.ToUpper();
                            Cred.UserName = SMTPServeraccount.UserName;

                            string subject = "System account credentials_" + user.UserName;

                            // The mail goes to the address stored on the user row, not to any
                            // address in the request.
                            GlobalMethod.SendEmail(Cred, subject, messageBody, user.Email, null, "");
                        }

                    }
                    // Success is reported even when neither channel had settings and only the
                    // password was reset, or when nothing at all changed.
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
    }
}
