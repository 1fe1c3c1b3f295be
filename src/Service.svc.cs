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
        public string GetData(int value)
        {
            return $"You entered: {value}";
        }
        #endregion

        #region Auththentification
        public Response Authentification(AuthentificationParameters body)
        {
            Response o = new Response();
            var KEY = Base64UrlDecode(keyEncoded);
            DateTime DBServerDateTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            try
            {
                //Verify that the verification code html exists
                if (!System.IO.File.Exists(System.IO.Path.Combine(GlobalMethod.pathToEmailTemplates, "verificationcode.html")))
                {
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

                    if (credentialsValidator.IsValid(creds))
                    {
                        var v = dc.User.Where(a => a.UserName.ToLower() == creds.Username.ToLower()).SingleOrDefault();

                        if (v != null)
                        {
                            #region Check Whether Last Password Changed is more than Now More
                            if (v.ImmediateChange == true)
                            {
                                var DiffTime = DBServerDateTime - v.UpdatedDate.Value; //Check the password was changed within the last 24 hours
                                if (DiffTime.TotalHours > 24)
                                {

                                    var OldUser = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Your password has expired, kindly use forgot password link to reset your password" }, KEY, Jose.JwsAlgorithm.HS256);
                                    o.ResponseDesc = OldUser;
                                    return o;

                                }
                            }
                            #endregion

                            #region Selecting Some Parameters
                            //Company
                            var com = dc.Company.Where(a => a.AdminCode.ToLower() == v.Company.ToLower()).SingleOrDefault();
                            //SMS
                            var getsss = dc.SMSSetting.Where(a => a.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                            var sss = dc.SMSSetting.Where(a => a.Company.ToLower() == v.Company.ToLower()).SingleOrDefault();
                            //Email SMTP Server
                            var getsmtpt = dc.SMTPServer.Where(a => a.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                            var smtpt = dc.SMTPServer.Where(a => a.Company.ToLower() == v.Company.ToLower()).SingleOrDefault();
                            //POS Payment Type
                            var swpos = dc.POSConfiguration.Where(a => a.Company.ToLower() == v.Company.ToLower()).FirstOrDefault();

                            #endregion

                            #region Setting Email & SMS Server
                            if (sss == null)
                            {
                                sss = getsss;
                            }
                            if (smtpt == null)
                            {
                                smtpt = getsmtpt;
                            }
                            #endregion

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

                            var Token = usertoken(body.UserName, body.Password);

                            var UserDetails = GetUserDetails(body.UserName);


                            var GetLogin = new TokenList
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


                                SMsSenderID = string.IsNullOrEmpty(sss.SenderID) ? "undefined" : sss.SenderID,
                                SMsUserName = string.IsNullOrEmpty(sss.UserName) ? "undefined" : sss.UserName,
                                SMsURL = string.IsNullOrEmpty(sss.SMSURL) ? "undefined" : sss.SMSURL,
                                MobileNo = v.MobileNo,
                                Email = v.Email,
                                ServerName = string.IsNullOrEmpty(smtpt.ServerName) ? "undefined" : smtpt.ServerName,
                                Port = string.IsNullOrEmpty(smtpt.Port) ? "undefined" : smtpt.Port,
                                Sender = string.IsNullOrEmpty(smtpt.Sender) ? "undefined" : smtpt.Sender,

                                #endregion
                                UserType = "",
                                MemberNo = "",
                                AutomateInterest = false,
                                Menu = MenuList(body.UserName),
                                Token = Token,
                                UserId = v.UserID.ToString(),
                                POSType = swpos?.POSType,
                                UserDetails = UserDetails,
                            };

                            #region Saving Token Into Token Table
                            var Tokens = dc.Tokens.Where(a => a.Text == Token).SingleOrDefault();

                            if (Tokens == null)
                            {
                                var au = new Token();
                                au.UserName = v.UserName;
                                au.Text = Token;
                                au.CreatedDate = DBServerDateTime;
                                au.LastTimeUsed = DBServerDateTime;
                                dc.Tokens.Add(au);
                                dc.SaveChanges();
                            }
                            #endregion

                            var Success1 = Jose.JWT.Encode(GetLogin, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = Success1;

                            v.UpdatedDate = DBServerDateTime;
                            v.LoginTrials = 0;
                            dc.SaveChanges();

                            var body2 = new SendOTPPParameters { Otp = RandomNo, Email = v.Email, MobileNo = GeneratePhoneNumber(v.MobileNo), UserName = v.UserName };
                            SendOTP(body2);
                        }
                        else
                        {
                            o = AuthentificationLeads(body);
                        }
                    }
                    else
                    {
                        //return invalid password message and kick out
                        var v = dc.User.Where(a => a.UserName.ToLower() == creds.Username.ToLower()).SingleOrDefault();

                        if (v == null)
                        {
                            var return_v = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Invalid Credentials" }, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = return_v;
                            return o;
                        }

                        if (v.IsActive == false)
                        {
                            var return_v = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Your account is locked, please use forgot password url below to reset your password." }, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = return_v;
                            return o;
                        }

                        var atte = 0;
                        if (v.LoginTrials == null)
                        {
                            atte = 0;
                        }
                        else
                        {
                            atte = Convert.ToInt32(v.LoginTrials);
                        }

                        atte = 4 - (atte + 1);

                        //reset to zero
                        if (atte < 0)
                        {
                            atte = 0;
                        }

                        string message;

                        //derive message

                        if (atte == 3)
                        {
                            message = atte + " attempts remaining";
                        }
                        else if (atte == 2)
                        {
                            message = atte + " attempts remaining";
                        }
                        else if (atte == 1)
                        {
                            message = atte + " attempt remaining!!!";
                        }
                        else
                        {
                            message = "Sorry, your account has been locked";
                        }
                        var return_v2 = Jose.JWT.Encode(new TokenList { ResponseCode = "200", LoginTrials = atte, ResponseDesc = message }, KEY, Jose.JwsAlgorithm.HS256);
                        o.ResponseDesc = return_v2;

                        if (v != null)
                        {
                            if (atte <= 0)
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
                LogError("authentificating", ex.Message);
                o.ResponseCode = "200";
                o.ResponseDesc = ex.Message;
            }


            var activityname = "Authentification#" + o.ResponseCode;
            AddActivityLogByNameOnly(activityname);
            return o;
        }
        #endregion

        #region Authetification Temporary
        public Response AuthentificationTemp(AuthentificationParameters body)
        {
            Response o = new Response();
            var KEY = Base64UrlDecode("YOUR_JWT_SIGNING_KEY");
            DateTime DBServerDateTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);
            try
            {
                //Verify that the verification code html exists
                if (!System.IO.File.Exists(System.IO.Path.Combine(GlobalMethod.pathToEmailTemplates, "verificationcode.html")))
                {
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


                    if (credentialsValidator.IsValid(creds))
                    {
                        var v = dc.User.Where(a => a.UserName.ToLower() == creds.Username.ToLower()).SingleOrDefault();

                        if (v != null)
                        {
                            #region Check Whether Last Password Changed is more than Now More
                            if (v.ImmediateChange == true)
                            {
                                var DiffTime = DBServerDateTime - v.UpdatedDate.Value; //Check the password was changed within the last 24 hours
                                if (DiffTime.TotalHours > 24)
                                {

                                    var OldUser = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Your password has expired, kindly use forgot password link to reset your password" }, KEY, Jose.JwsAlgorithm.HS256);
                                    o.ResponseDesc = OldUser;
                                    return o;
                                }
                            }
                            #endregion

                            var com = dc.Company.Where(a => a.AdminCode.ToLower() == v.Company.ToLower()).SingleOrDefault();
                            var getsss = dc.SMSSetting.Where(a => a.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                            var sss = dc.SMSSetting.Where(a => a.Company.ToLower() == v.Company.ToLower()).SingleOrDefault();

                            var getsmtpt = dc.SMTPServer.Where(a => a.Company.ToLower() == MainCompany.ToLower()).SingleOrDefault();
                            var smtpt = dc.SMTPServer.Where(a => a.Company.ToLower() == v.Company.ToLower()).SingleOrDefault();

                            if (sss == null)
                            {
                                sss = getsss;
                            }
                            if (smtpt == null)
                            {
                                smtpt = getsmtpt;
                            }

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

                            var Token = usertoken(body.UserName, body.Password);

                            var DashboardList = new DashboardList();

                            var body6 = new DashboardParameters
                            {
                                Company = v.Company,
                                Frequency = "Weekly",
                                TransDate = DBServerDateTime.ToString(),
                                UserName = v.UserName,
                            };

                            GetDashboard(body6);

                            var SalesReport = new dashboardSalesResponse();

                            var body16 = new DashboardSalesChartParameters
                            {
                                Company = v.Company,
                                Branch = v.Branch,
                                AllBranches = false,
                                Year = DBServerDateTime.Year
                            };

                            DashboardSalesChart(body16);

                            var GetLogin = new TokenList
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


                                SMsSenderID = string.IsNullOrEmpty(sss.SenderID) ? "undefined" : sss.SenderID,
                                SMsUserName = string.IsNullOrEmpty(sss.UserName) ? "undefined" : sss.UserName,
                                SMsURL = string.IsNullOrEmpty(sss.SMSURL) ? "undefined" : sss.SMSURL,
                                MobileNo = v.MobileNo,
                                Email = v.Email,
                                ServerName = string.IsNullOrEmpty(smtpt.ServerName) ? "undefined" : smtpt.ServerName,
                                Port = string.IsNullOrEmpty(smtpt.Port) ? "undefined" : smtpt.Port,
                                Sender = string.IsNullOrEmpty(smtpt.Sender) ? "undefined" : smtpt.Sender,

                                #endregion
                                UserType = "",
                                MemberNo = "",
                                AutomateInterest = false,

                                Menu = MenuList(body.UserName),
                                Token = Token,
                                UserId = v.UserID.ToString()

                            };

                            #region Saving Token Into Token Table
                            var Tokens = dc.Tokens.Where(a => a.Text == Token).SingleOrDefault();

                            if (Tokens == null)
                            {
                                var au = new Token();
                                au.UserName = v.UserName;
                                au.Text = Token;
                                au.CreatedDate = DBServerDateTime;
                                au.LastTimeUsed = DBServerDateTime;
                                dc.Tokens.Add(au);
                                dc.SaveChanges();
                            }
                            #endregion

                            var Success1 = Jose.JWT.Encode(GetLogin, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = Success1;

                            v.UpdatedDate = DBServerDateTime;
                            v.LoginTrials = 0;
                            dc.SaveChanges();

                            var body2 = new SendOTPPParameters { Otp = RandomNo, Email = v.Email, MobileNo = GeneratePhoneNumber(v.MobileNo), UserName = v.UserName };
                            SendOTP(body2);
                        }
                        else
                        {
                            o = AuthentificationLeads(body);
                        }


                    }
                    else
                    {
                        //return invalid password message and kick out
                        var v = dc.User.Where(a => a.UserName.ToLower() == creds.Username.ToLower()).SingleOrDefault();

                        if (v == null)
                        {
                            var return_v = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Invalid Credentials" }, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = return_v;
                            return o;
                        }

                        if (v.IsActive == false)
                        {
                            var return_v = Jose.JWT.Encode(new TokenList { ResponseCode = "100", ResponseDesc = "Your account is locked, please use forgot password url below to reset your password." }, KEY, Jose.JwsAlgorithm.HS256);
                            o.ResponseDesc = return_v;
                            return o;
                        }

                        var atte = 0;
                        if (v.LoginTrials == null)
                        {
                            atte = 0;
                        }
                        else
                        {
                            atte = Convert.ToInt32(v.LoginTrials);
                        }

                        atte = 4 - (atte + 1);

                        //reset to zero
                        if (atte < 0)
                        {
                            atte = 0;
                        }

                        string message;

                        //derive message

                        if (atte == 3)
                        {
                            message = atte + " attempts remaining";
                        }
                        else if (atte == 2)
                        {
                            message = atte + " attempts remaining";
                        }
                        else if (atte == 1)
                        {
                            message = atte + " attempt remaining!!!";
                        }
                        else
                        {
                            message = "Sorry, your account has been locked";
                        }
                        var return_v2 = Jose.JWT.Encode(new TokenList { ResponseCode = "200", LoginTrials = atte, ResponseDesc = message }, KEY, Jose.JwsAlgorithm.HS256);
                        o.ResponseDesc = return_v2;

                        if (v != null)
                        {
                            if (atte <= 0)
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
                LogError("authentificating", ex.Message);
                o.ResponseCode = "200";
                o.ResponseDesc = ex.Message;
            }

            return o;

        }
        #endregion
    }

}
