/*
 * Signs users in and returns the outcome as an HS256-signed JWT in the Response's ResponseDesc,
 * using the key decoded from keyEncoded. Both login methods first require the verification-code
 * email template, then pass the credentials to the validator. On success they enforce the 24-hour
 * window for ImmediateChange accounts, pick the company's SMS and SMTP settings (falling back to
 * MainCompany's), store a fresh one-time number, persist the issued token, reset the trial counter
 * and send the OTP. On failure they count attempts and lock the account when none remain. Valid
 * credentials with no User row go to AuthentificationLeads.
 */
using System;
using System.Linq;
using BradaBex.Models;
using BradaBex.DraranixBusiness;
using BradaBex.Interfaces;
using Jose;

namespace BradaBex
{
    public partial class Service : IService
    {
        #region Get Data
        /// <summary>
        /// Needs no database or key; for example 5 returns "You entered: 5".
        /// </summary>
        public string GetData(int value)
        {
            return $"You entered: {value}";
        }
        #endregion

        #region Auththentification
        /// <summary>
        /// Every outcome except an exception is returned as a signed JWT in ResponseDesc. The
        /// expired, unknown-user and locked branches return early and skip the activity log at the
        /// end.
        /// </summary>
        public Response Authentification(AuthentificationParameters body)
        {
            // ResponseCode is set only in the catch block or by AuthentificationLeads, so on other
            // paths it keeps whatever default Response gives it, and the activity name below uses
            // that value.
            Response o = new Response();
            // KEY is the HMAC key for every JWT this method encodes, so clients must check
            // signatures with the same decoded bytes.
            var KEY = Base64UrlDecode(keyEncoded);
            // One timestamp taken in GlobalMethod.timezone serves the expiry comparison and every
            // date written in this call, so all rows saved by one login carry the same time.
            DateTime DBServerDateTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            // Any exception below, including a missing template or a failed SaveChanges, ends in
            // the catch block with ResponseCode "200" and the raw message rather than a JWT.
            try
            {
                //Verify that the verification code html exists
                if (!System.IO.File.Exists(System.IO.Path.Combine(GlobalMethod.pathToEmailTemplates, "verificationcode.html")))
                {
                    // Checked before any database work, so a missing template stops logins before
                    // any counter, token or one-time number is written.
                    throw new ArgumentException("Email template not found");
                }

                // One context serves every read and write. SaveChanges runs several times, so
                // earlier writes stay committed if a later step throws.
                using (AppDbContext dc = new AppDbContext())
                {

                    var creds = new Credentials
                    {
                        Username = body.UserName,
                        Password = body.Password
                    };

                    // Whether the password is right is decided only by this validator; the User
                    // table is read afterwards just to load the account.
                    ICredentialsValidator credentialsValidator = new DraranixCredentialsValidator();

                    if (credentialsValidator.IsValid(creds))
                    {
                        // Both sides are lowered, so the match ignores case. SingleOrDefault
                        // throws if two user names differ only by case, and that ends in the catch
                        // block.
                        var v = dc.User.Where(a => a.UserName.ToLower() == creds.Username.ToLower()).SingleOrDefault();

                        if (v != null)
                        {
                            #region Check Whether Last Password Changed is more than Now More
                            // For ImmediateChange accounts, UpdatedDate must be no more than 24
                            // hours old. For example, UpdatedDate at 09:00 and now at 10:00 the
                            // next day gives 25 hours, which returns code 100. UpdatedDate.Value
                            // throws if it is null, which lands in the catch block.
                            if (v.ImmediateChange == true)
                            {
                                var DiffTime = DBServerDateTime - v.UpdatedDate.Value; //Check the password was changed within the last 24 hours
                                if (DiffTime.TotalHours > 24)
                                {

                                    // Code 100 here leaves the trial counter untouched and issues
                                    // no token or one-time number.
                                    var expiredResponse = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Your password has expired, kindly use forgot password link to reset your password" }, KEY, Jose.JwsAlgorithm.HS256);
                                    o.ResponseDesc = expiredResponse;
                                    return o;

                                }
                            }
                            #endregion

                            #region Selecting Some Parameters
                            //Company
                            var com = dc.Company.Where(a => a.AdminCode.ToLower() == v.Company.ToLower()).SingleOrDefault();
                            //SMS
                            var mainSmsSettings = dc.SMSSetting.Where(a => a.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                            // Settings are looked up both for the user's company and for
                            // MainCompany, so the fallback below has a row ready.
                            var smsSettings = dc.SMSSetting.Where(a => a.Company.ToLower() == v.Company.ToLower()).SingleOrDefault();
                            //Email SMTP Server
                            var mainSmtpServer = dc.SMTPServer.Where(a => a.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                            // Same pairing for SMTP. The POS lookup that follows uses
                            // FirstOrDefault, so several POS rows for one company are tolerated
                            // while duplicate SMS or SMTP rows throw.
                            var smtpServer = dc.SMTPServer.Where(a => a.Company.ToLower() == v.Company.ToLower()).SingleOrDefault();
                            //POS Payment Type
                            var posConfiguration = dc.POSConfiguration.Where(a => a.Company.ToLower() == v.Company.ToLower()).FirstOrDefault();

                            #endregion

                            #region Setting Email & SMS Server
                            // The company's own row wins. MainCompany's row is used only when the
                            // company has none.
                            if (smsSettings == null)
                            {
                                smsSettings = mainSmsSettings;
                            }
                            if (smtpServer == null)
                            {
                                smtpServer = mainSmtpServer;
                            }
                            #endregion

                            // The loop redraws until the number is absent from RandomNumbers, so
                            // each stored one-time number is unique at the time it is checked.
                            long RandomNo = GlobalMethod.RandomNumberOnLogin();
                            while (dc.RandomNumbers.Any(a => a.RandomNumber == RandomNo))
                            {
                                RandomNo = GlobalMethod.RandomNumberOnLogin();
                            }

                            //Insert Random Number when it does not exist yet
                            if (dc.RandomNumbers.Where(a => a.RandomNumber == RandomNo).SingleOrDefault() == null)
                            {
                                // Stored as "UnVerified" under the user and company, and it is the
                                // same value sent as Otp at the end.
                                var rn = new RandomNumbers
                                {
                                    Company = v.Company,
                                    UserName = v.UserName,
                                    RandomNumber = RandomNo,
                                    VStatus = "UnVerified",
                                    CreatedDate = DBServerDateTime
                                };
                                dc.RandomNumbers.Add(rn);
                                // Saved at once, so the number stays recorded even if building the
                                // token or the menu throws later.
                                dc.SaveChanges();
                            }

                            // The token is built from the submitted user name and password as
                            // typed, not from the stored case of the user name.
                            var Token = usertoken(body.UserName, body.Password);

                            var UserDetails = GetUserDetails(body.UserName);


                            // ResponseCode "1" inside the JWT marks success. Empty SMS or SMTP
                            // fields are sent as "undefined", and POSType is null when the company
                            // has no POS configuration.
                            var loginDetails = new TokenList
                            {
                                ResponseCode = "1",
                                ResponseDesc = "Login Successful",
                                Result = "1",
                                LoginTrials = 0,
                                IsGeneralMemberUser = "No",
                                ViewMemberRegistration = "No",
                                Company = v.Company,
                                CompanyName = com.AdminName,
                                UserName = v.UserName,
                                UserNameDesc = v.Description,
                                CompanyType = com.CompanyType,
                                Branch = v.Branch,
                                AccountStatus = "Active",
                                Invoice = "None",
                                #region SMS & Email Parameters


                                SMsSenderID = string.IsNullOrEmpty(smsSettings.SenderID) ? "undefined" : smsSettings.SenderID,
                                SMsUserName = string.IsNullOrEmpty(smsSettings.UserName) ? "undefined" : smsSettings.UserName,
                                SMsURL = string.IsNullOrEmpty(smsSettings.SMSURL) ? "undefined" : smsSettings.SMSURL,
                                MobileNo = v.MobileNo,
                                Email = v.Email,
                                ServerName = string.IsNullOrEmpty(smtpServer.ServerName) ? "undefined" : smtpServer.ServerName,
                                Port = string.IsNullOrEmpty(smtpServer.Port) ? "undefined" : smtpServer.Port,
                                Sender = string.IsNullOrEmpty(smtpServer.Sender) ? "undefined" : smtpServer.Sender,

                                #endregion
                                UserType = "",
                                MemberNo = "",
                                AutomateInterest = false,
                                Menu = MenuList(body.UserName),
                                Token = Token,
                                UserId = v.UserID.ToString(),
                                POSType = posConfiguration?.POSType,
                                UserDetails = UserDetails,
                            };

                            #region Saving Token Into Token Table
                            // The token is inserted only if its text is not already stored, so a
                            // repeated token keeps its first CreatedDate and LastTimeUsed.
                            var existingToken = dc.Tokens.Where(a => a.Text == Token).SingleOrDefault();

                            if (existingToken == null)
                            {
                                var newToken = new Token();
                                newToken.UserName = v.UserName;
                                newToken.Text = Token;
                                newToken.CreatedDate = DBServerDateTime;
                                newToken.LastTimeUsed = DBServerDateTime;
                                dc.Tokens.Add(newToken);
                                dc.SaveChanges();
                            }
                            #endregion

                            // The response is encoded before the user row is updated and the OTP
                            // is sent. A later exception therefore replaces this ResponseDesc with
                            // the error message.
                            var encodedLogin = Jose.JWT.Encode(loginDetails, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = encodedLogin;

                            // UpdatedDate is also the baseline for the 24-hour ImmediateChange
                            // check, so each successful login moves that baseline to now;
                            // LoginTrials goes back to 0.
                            v.UpdatedDate = DBServerDateTime;
                            v.LoginTrials = 0;
                            dc.SaveChanges();

                            // The OTP goes out last, after all database writes.
                            // GeneratePhoneNumber reformats the stored mobile number before
                            // sending.
                            var otpParameters = new SendOTPPParameters { Otp = RandomNo, Email = v.Email, MobileNo = GeneratePhoneNumber(v.MobileNo), UserName = v.UserName };
                            SendOTP(otpParameters);
                        }
                        else
                        {
                            // Valid credentials with no User row are handled by
                            // AuthentificationLeads, whose Response replaces o entirely.
                            o = AuthentificationLeads(body);
                        }
                    }
                    else
                    {
                        //return invalid password message and kick out
                        var v = dc.User.Where(a => a.UserName.ToLower() == creds.Username.ToLower()).SingleOrDefault();

                        // An unknown user name with invalid credentials returns code 100 without
                        // any write.
                        if (v == null)
                        {
                            var invalidCredentials = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Invalid Credentials" }, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = invalidCredentials;
                            return o;
                        }

                        // A locked account returns at once, so further wrong passwords no longer
                        // raise LoginTrials.
                        if (v.IsActive == false)
                        {
                            var lockedAccount = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Your account is locked, please use forgot password url below to reset your password." }, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = lockedAccount;
                            return o;
                        }

                        // A null LoginTrials counts as zero earlier failures.
                        var attemptsLeft = 0;
                        if (v.LoginTrials == null)
                        {
                            attemptsLeft = 0;
                        }
                        else
                        {
                            attemptsLeft = Convert.ToInt32(v.LoginTrials);
                        }

                        // With t earlier failures this gives 3 - t remaining after the current
                        // one. For example, t = 0 gives 3, t = 2 gives 1, and t = 3 gives 0, which
                        // locks the account.
                        attemptsLeft = 4 - (attemptsLeft + 1);

                        //reset to zero
                        if (attemptsLeft < 0)
                        {
                            // Counters above 3 would go negative, and clamping keeps them on the
                            // locked message and branch.
                            attemptsLeft = 0;
                        }

                        string message;

                        //derive message

                        if (attemptsLeft == 3)
                        {
                            message = attemptsLeft + " attempts remaining";
                        }
                        else if (attemptsLeft == 2)
                        {
                            message = attemptsLeft + " attempts remaining";
                        }
                        else if (attemptsLeft == 1)
                        {
                            message = attemptsLeft + " attempt remaining!!!";
                        }
                        else
                        {
                            // Zero remaining after clamping always reads as locked; the IsActive
                            // write below makes that true.
                            message = "Sorry, your account has been locked";
                        }
                        // Code 200 in the JWT marks a failed attempt. LoginTrials here carries the
                        // attempts remaining, not the stored failure count.
                        var failedLogin = Jose.JWT.Encode(new TokenList { ResponseCode = "200", LoginTrials = attemptsLeft, ResponseDesc = message }, KEY, Jose.JwsAlgorithm.HS256);
                        o.ResponseDesc = failedLogin;

                        if (v != null)
                        {
                            // Reaching zero sets IsActive false, so the next wrong password
                            // returns from the locked branch above. Both branches add one to the
                            // stored counter.
                            if (attemptsLeft <= 0)
                            {
                                v.IsActive = false;
                                v.LoginTrials = (v.LoginTrials ?? 0) + 1;
                                v.UpdatedDate = DBServerDateTime;
                                dc.SaveChanges();
                            }
                            else
                            {
                                v.LoginTrials = (v.LoginTrials ?? 0) + 1;
                                v.UpdatedDate = DBServerDateTime;
                                dc.SaveChanges();
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and returned as plain text in ResponseDesc, not as a JWT, so
                // callers must handle both forms.
                LogError("authentificating", ex.Message);
                o.ResponseCode = "200";
                o.ResponseDesc = ex.Message;
            }


            // The activity name joins the response code, for example "Authentification#200" after
            // an exception.
            var activityname = "Authentification#" + o.ResponseCode;
            AddActivityLogByNameOnly(activityname);
            return o;
        }
        #endregion

        #region Authetification Temporary
        /// <summary>
        /// Follows the same flow as Authentification. It also runs the dashboard and sales-chart
        /// methods for the user, omits POSType and UserDetails from the token, and writes no
        /// activity log.
        /// </summary>
        public Response AuthentificationTemp(AuthentificationParameters body)
        {
            // As in Authentification, ResponseCode stays at its default except in the catch block
            // or when AuthentificationLeads supplies it.
            Response o = new Response();
            // The same decoded key as Authentification, so tokens from either method verify alike.
            var KEY = Base64UrlDecode(keyEncoded);
            // One timestamp for the whole call, in GlobalMethod.timezone.
            DateTime DBServerDateTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);
            try
            {
                //Verify that the verification code html exists
                if (!System.IO.File.Exists(System.IO.Path.Combine(GlobalMethod.pathToEmailTemplates, "verificationcode.html")))
                {
                    // A missing template fails before any database access, which matches
                    // Authentification.
                    throw new ArgumentException("Email template not found");
                }

                using (AppDbContext dc = new AppDbContext())
                {
                    var creds = new Credentials
                    {
                        Username = body.UserName,
                        Password = body.Password
                    };

                    ICredentialsValidator credentialsValidator = new DraranixCredentialsValidator();


                    // The validator alone decides password validity; the User row is loaded
                    // afterwards.
                    if (credentialsValidator.IsValid(creds))
                    {
                        var v = dc.User.Where(a => a.UserName.ToLower() == creds.Username.ToLower()).SingleOrDefault();

                        if (v != null)
                        {
                            #region Check Whether Last Password Changed is more than Now More
                            // Same 24-hour rule measured from UpdatedDate, which each successful
                            // login resets.
                            if (v.ImmediateChange == true)
                            {
                                var DiffTime = DBServerDateTime - v.UpdatedDate.Value; //Check the password was changed within the last 24 hours
                                if (DiffTime.TotalHours > 24)
                                {

                                    var expiredResponse = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Your password has expired, kindly use forgot password link to reset your password" }, KEY, Jose.JwsAlgorithm.HS256);
                                    o.ResponseDesc = expiredResponse;
                                    return o;
                                }
                            }
                            #endregion

                            // No POS configuration is read here, which is why the token below has
                            // no POSType.
                            var com = dc.Company.Where(a => a.AdminCode.ToLower() == v.Company.ToLower()).SingleOrDefault();
                            var mainSmsSettings = dc.SMSSetting.Where(a => a.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                            var smsSettings = dc.SMSSetting.Where(a => a.Company.ToLower() == v.Company.ToLower()).SingleOrDefault();

                            var mainSmtpServer = dc.SMTPServer.Where(a => a.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                            var smtpServer = dc.SMTPServer.Where(a => a.Company.ToLower() == v.Company.ToLower()).SingleOrDefault();

                            // The company's SMS and SMTP rows win, and MainCompany's are used only
                            // when the company has none.
                            if (smsSettings == null)
                            {
                                smsSettings = mainSmsSettings;
                            }
                            if (smtpServer == null)
                            {
                                smtpServer = mainSmtpServer;
                            }

                            // Same redraw loop, so the stored one-time number is unique when
                            // checked.
                            long RandomNo = GlobalMethod.RandomNumberOnLogin();
                            while (dc.RandomNumbers.Any(a => a.RandomNumber == RandomNo))
                            {
                                RandomNo = GlobalMethod.RandomNumberOnLogin();
                            }

                            //Insert Random Number when it does not exist yet
                            if (dc.RandomNumbers.Where(a => a.RandomNumber == RandomNo).SingleOrDefault() == null)
                            {
                                var rn = new RandomNumbers
                                {
                                    Company = v.Company,
                                    UserName = v.UserName,
                                    RandomNumber = RandomNo,
                                    VStatus = "UnVerified",
                                    CreatedDate = DBServerDateTime
                                };
                                dc.RandomNumbers.Add(rn);
                                dc.SaveChanges();
                            }

                            // The token is built from the submitted credentials, as in
                            // Authentification.
                            var Token = usertoken(body.UserName, body.Password);

                            var DashboardList = new DashboardList();

                            // The dashboard request uses the user's company with a Weekly
                            // frequency, and TransDate is the server time's default string form,
                            // which depends on the server culture.
                            var dashboardParameters = new DashboardParameters
                            {
                                Company = v.Company,
                                Frequency = "Weekly",
                                TransDate = DBServerDateTime.ToString(),
                                UserName = v.UserName,
                            };

                            // Runs before the login token is built, so an exception from it ends
                            // the login in the catch block with code "200".
                            GetDashboard(dashboardParameters);

                            var SalesReport = new dashboardSalesResponse();

                            // The sales chart is limited to the user's own branch (AllBranches
                            // false) for the current year in the configured time zone.
                            var salesChartParameters = new DashboardSalesChartParameters
                            {
                                Company = v.Company,
                                Branch = v.Branch,
                                AllBranches = false,
                                Year = DBServerDateTime.Year
                            };

                            DashboardSalesChart(salesChartParameters);

                            // Same success payload as Authentification, minus POSType and
                            // UserDetails.
                            var loginDetails = new TokenList
                            {
                                ResponseCode = "1",
                                ResponseDesc = "Login Successful",
                                Result = "1",
                                LoginTrials = 0,
                                IsGeneralMemberUser = "No",
                                ViewMemberRegistration = "No",
                                Company = v.Company,
                                CompanyName = com.AdminName,
                                UserName = v.UserName,
                                UserNameDesc = v.Description,
                                CompanyType = com.CompanyType,
                                Branch = v.Branch,
                                AccountStatus = "Active",
                                Invoice = "None",
                                #region SMS & Email Parameters


                                SMsSenderID = string.IsNullOrEmpty(smsSettings.SenderID) ? "undefined" : smsSettings.SenderID,
                                SMsUserName = string.IsNullOrEmpty(smsSettings.UserName) ? "undefined" : smsSettings.UserName,
                                SMsURL = string.IsNullOrEmpty(smsSettings.SMSURL) ? "undefined" : smsSettings.SMSURL,
                                MobileNo = v.MobileNo,
                                Email = v.Email,
                                ServerName = string.IsNullOrEmpty(smtpServer.ServerName) ? "undefined" : smtpServer.ServerName,
                                Port = string.IsNullOrEmpty(smtpServer.Port) ? "undefined" : smtpServer.Port,
                                Sender = string.IsNullOrEmpty(smtpServer.Sender) ? "undefined" : smtpServer.Sender,

                                #endregion
                                UserType = "",
                                MemberNo = "",
                                AutomateInterest = false,

                                Menu = MenuList(body.UserName),
                                Token = Token,
                                UserId = v.UserID.ToString()

                            };

                            #region Saving Token Into Token Table
                            // The token is inserted only if its text is not already stored.
                            var existingToken = dc.Tokens.Where(a => a.Text == Token).SingleOrDefault();

                            if (existingToken == null)
                            {
                                var newToken = new Token();
                                newToken.UserName = v.UserName;
                                newToken.Text = Token;
                                newToken.CreatedDate = DBServerDateTime;
                                newToken.LastTimeUsed = DBServerDateTime;
                                dc.Tokens.Add(newToken);
                                dc.SaveChanges();
                            }
                            #endregion

                            var encodedLogin = Jose.JWT.Encode(loginDetails, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = encodedLogin;

                            // This reset of UpdatedDate and LoginTrials is committed before the
                            // OTP is sent.
                            v.UpdatedDate = DBServerDateTime;
                            v.LoginTrials = 0;
                            dc.SaveChanges();

                            var otpParameters = new SendOTPPParameters { Otp = RandomNo, Email = v.Email, MobileNo = GeneratePhoneNumber(v.MobileNo), UserName = v.UserName };
                            SendOTP(otpParameters);
                        }
                        else
                        {
                            // A missing User row with valid credentials is delegated to
                            // AuthentificationLeads.
                            o = AuthentificationLeads(body);
                        }


                    }
                    else
                    {
                        //return invalid password message and kick out
                        var v = dc.User.Where(a => a.UserName.ToLower() == creds.Username.ToLower()).SingleOrDefault();

                        if (v == null)
                        {
                            var invalidCredentials = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Invalid Credentials" }, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = invalidCredentials;
                            return o;
                        }

                        if (v.IsActive == false)
                        {
                            var lockedAccount = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Your account is locked, please use forgot password url below to reset your password." }, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = lockedAccount;
                            return o;
                        }

                        var attemptsLeft = 0;
                        if (v.LoginTrials == null)
                        {
                            attemptsLeft = 0;
                        }
                        else
                        {
                            attemptsLeft = Convert.ToInt32(v.LoginTrials);
                        }

                        // Remaining attempts equal 3 minus the earlier failures; for example, 1
                        // earlier failure gives 2.
                        attemptsLeft = 4 - (attemptsLeft + 1);

                        //reset to zero
                        if (attemptsLeft < 0)
                        {
                            attemptsLeft = 0;
                        }

                        string message;

                        //derive message

                        if (attemptsLeft == 3)
                        {
                            message = attemptsLeft + " attempts remaining";
                        }
                        else if (attemptsLeft == 2)
                        {
                            message = attemptsLeft + " attempts remaining";
                        }
                        else if (attemptsLeft == 1)
                        {
                            message = attemptsLeft + " attempt remaining!!!";
                        }
                        else
                        {
                            message = "Sorry, your account has been locked";
                        }
                        var failedLogin = Jose.JWT.Encode(new TokenList { ResponseCode = "200", LoginTrials = attemptsLeft, ResponseDesc = message }, KEY, Jose.JwsAlgorithm.HS256);
                        o.ResponseDesc = failedLogin;

                        if (v != null)
                        {
                            // Zero remaining locks the account, and the counter still goes up by
                            // one.
                            if (attemptsLeft <= 0)
                            {

                                v.IsActive = false;
                                v.LoginTrials = (v.LoginTrials ?? 0) + 1;
                                v.UpdatedDate = DBServerDateTime;
                                dc.SaveChanges();
                            }
                            else
                            {
                                v.LoginTrials = (v.LoginTrials ?? 0) + 1;
                                v.UpdatedDate = DBServerDateTime;
                                dc.SaveChanges();
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under the same label as Authentification, so log entries do not tell the
                // two methods apart.
                LogError("authentificating", ex.Message);
                o.ResponseCode = "200";
                o.ResponseDesc = ex.Message;
            }

            // Unlike Authentification, no activity log entry is written before returning.
            return o;

        }
        #endregion
    }

}
