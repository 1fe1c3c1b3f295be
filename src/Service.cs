/*
 * Implements the IService operations for login, user registration, password reset, token signing,
 * menu building, SMS dispatch and error logging, all backed by SQL Server stored procedures. Most
 * database methods share the class-level SQConnection, SQCommand and SQAdapter. Each one sets the
 * connection string and opens the connection only while it is closed, clears and refills the
 * command's parameters, and fills a fresh DataSet into the ds member, which the next such call
 * replaces. Login runs sp_SuperUserLoginWeb, sends an OTP, then calls MenuList and usertoken to
 * build the claims of an HS256 token signed with Jose.JWT. SentSMS reads pending messages, sends
 * them through SMSHandler and hands the updated list to SaveSMSResponse. Failures are mostly
 * caught, written through LogError and reported as ResponseCode "200" with the exception message.
 */
using BradaBex.Interfaces;
using BradaBex.DraranixBusiness;
using BradaBex.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Web;
using Microsoft.SqlServer.Server;
using System.IO;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.Web.Services;
using System.Web.Script.Services;
using System.ServiceModel.Web;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Data.Entity.Infrastructure;
using System.Drawing.Printing;
using System.IdentityModel.Tokens.Jwt;
using Jose;
using System.Security.Claims;

namespace BradaBex
{
    public partial class Service: IService
    {
        /// <summary>
        /// Checks the user name and password through sp_SuperUserLoginWeb and answers with an
        /// HS256-signed token in ResponseDesc. Only a first-row Result of "1" sends an OTP and
        /// packs the full profile, menu and user token into the claims. Any other Result yields a
        /// token that carries just Result. An empty result set leaves ResponseDesc as the new
        /// Response had it. Nothing here catches exceptions, so database or conversion failures
        /// reach the caller.
        /// </summary>
        public Response AuthentificationVersion1(AuthentificationParameters body)
        {
            var headers = WebOperationContext.Current.IncomingRequest.Headers;

            List<AuthentificationList> DataList = new List<AuthentificationList>();

            Response myResp = new Response();

            Credentials SuperUserLogin = new Credentials();

            SuperUserLogin.Username = body.UserName;

            SuperUserLogin.Password = body.Password;

            // The procedure receives only the encrypted form of the password, produced with the
            // same flag that SaveUserDetails and ResetPassword use.
            String encryptedPassword = MibeviaCryptoEngine.Encrypt(body.Password, true);

            // SqlConnection refuses a ConnectionString change while open, so the assignment and
            // the Open are guarded separately. A connection left open by an earlier call on this
            // instance is reused as it stands.
            if (SQConnection.State == ConnectionState.Closed)
            {
                SQConnection.ConnectionString = ConnHandler.GetConnectionString();
            }

            if (SQConnection.State == ConnectionState.Closed)
            {
                SQConnection.Open();
            }

            ds = new DataSet("t");
            SQCommand.Connection = SQConnection;
            SQCommand.CommandType = CommandType.StoredProcedure;
            SQCommand.CommandText = "sp_SuperUserLoginWeb";
            SQCommand.Parameters.Clear();
            SQCommand.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = body.UserName;
            SQCommand.Parameters.Add("@Password", SqlDbType.NVarChar).Value = encryptedPassword;
            // DateTime.Now is server local time here, while ResetPassword and SentSMS first
            // convert to GlobalMethod.timezone.
            SQCommand.Parameters.Add("@CurrentTime", SqlDbType.DateTime).Value = DateTime.Now;
            SQCommand.CommandTimeout = 600000000;
            SQAdapter.SelectCommand = SQCommand;
            SQAdapter.Fill(ds, "t");
            // The Fill call names the table "t", and only row 0 is ever read, so any extra rows
            // are ignored.
            if(ds.Tables["t"].Rows.Count > 0)
            {

                // This one decoded key signs both the full token and the Result-only token below.
                var sysKey = Base64UrlDecode("SYSTEM_KEY_PLACEHOLDER");

                // Result is compared as text, so "1" is the only success value. On success the row
                // must also carry every column read below: LTL must parse as an integer and
                // AutomateInterest must convert to bool, or the call throws.
                if (ds.Tables["t"].Rows[0]["Result"].ToString() == "1")
                {


                    // RNo goes out as the Otp value, and MobileNo is normalized by
                    // GeneratePhoneNumber before SendOTP. Convert.ToInt64 throws if RNo is null or
                    // not numeric, which ends the login before any token is built.
                    SendOTP(new SendOTPPParameters { Otp = Convert.ToInt64(ds.Tables["t"].Rows[0]["RNo"]), Email = ds.Tables["t"].Rows[0]["UEml"].ToString(), MobileNo = GeneratePhoneNumber(ds.Tables["t"].Rows[0]["MobileNo"].ToString()), UserName = body.UserName });

                    //get the menu then add it into the superuser login

                    string usergeneratedToken = Jose.JWT.Encode(new TokenList
                    {
                        Result = ds.Tables["t"].Rows[0]["Result"].ToString(),
                        LoginTrials = Convert.ToInt32(ds.Tables["t"].Rows[0]["LTL"].ToString()),
                        IsGeneralMemberUser = ds.Tables["t"].Rows[0]["IsGeneralMemberUser"].ToString(),
                        ViewMemberRegistration = ds.Tables["t"].Rows[0]["ViewMemberRegistration"].ToString(),
                        Company = ds.Tables["t"].Rows[0]["Company"].ToString(),
                        CompanyName = ds.Tables["t"].Rows[0]["CompanyName"].ToString(),
                        UserNameDesc = ds.Tables["t"].Rows[0]["UserNameDesc"].ToString(),
                        CompanyType = ds.Tables["t"].Rows[0]["CompanyType"].ToString(),
                        Branch = ds.Tables["t"].Rows[0]["Branch"].ToString(),
                        AccountStatus = ds.Tables["t"].Rows[0]["AccountStatus"].ToString(),
                        Invoice = ds.Tables["t"].Rows[0]["Invoice"].ToString(),
                        SMsSenderID = ds.Tables["t"].Rows[0]["SMsSenderID"].ToString(),
                        SMsUserName = ds.Tables["t"].Rows[0]["SMsUserName"].ToString(),
                        SMsURL = ds.Tables["t"].Rows[0]["SMsURL"].ToString(),
                        MobileNo = ds.Tables["t"].Rows[0]["MobileNo"].ToString(),
                        Email = ds.Tables["t"].Rows[0]["UEml"].ToString(),
                        ServerName = ds.Tables["t"].Rows[0]["Snme"].ToString(),
                        Port = ds.Tables["t"].Rows[0]["Pt"].ToString(),
                        Sender = ds.Tables["t"].Rows[0]["Snd"].ToString(),
                        UserType = ds.Tables["t"].Rows[0]["UserType"].ToString(),
                        MemberNo = ds.Tables["t"].Rows[0]["MemberNo"].ToString(),
                        AutomateInterest = Convert.ToBoolean(ds.Tables["t"].Rows[0]["AutomateInterest"]),
                        Menu = MenuList(body.UserName),
                        Token = usertoken(body.UserName, body.Password)

                    }, sysKey, JwsAlgorithm.HS256);

                    // The initializer reads every row column before it calls MenuList, and that
                    // order matters. MenuList reassigns ds and reuses SQCommand, so a
                    // ds.Tables["t"] read placed after Menu would find no table "t" and throw
                    // NullReferenceException.
                    myResp.ResponseDesc = usergeneratedToken;

                }
                else
                {
                    // On failure the client still gets a signed token, but its only claim is the
                    // Result value from the procedure.
                    string token = Jose.JWT.Encode(new TokenList
                    {
                        Result = ds.Tables["t"].Rows[0]["Result"].ToString(),
                    }, sysKey, JwsAlgorithm.HS256);

                    myResp.ResponseDesc = token;
                }

            }
           
            // ResponseCode is never set on any path of this method.
            return myResp;
          
        }

        /// <summary>
        /// Joins two literals into a key string, encrypts it with MibeviaCryptoEngine, then
        /// decrypts that result again. Both texts go to GlobalMethod.WriteToFile under the same
        /// name "ApiKey_Company", the encrypted one first.
        /// </summary>
        private void EncryptDecryptKey()
        {
            var Key = "SYSTEM_KEY_PLACEHOLDER" + Convert.ToString("KEY_SUFFIX_PLACEHOLDER");

            var encryptedPassword = MibeviaCryptoEngine.Encrypt(Key, true);

            String FileName = "ApiKey_Company";

            GlobalMethod.WriteToFile(encryptedPassword, FileName);

            var desPassword = MibeviaCryptoEngine.Decrypt(encryptedPassword, true);

            GlobalMethod.WriteToFile(desPassword, FileName);
          
        }

        /// <summary>
        /// Registers a user through spSaveUsersOnlineReg and returns the first cell of the
        /// procedure's first row as ResponseDesc. On success ResponseCode keeps the value the new
        /// Response had, and "Adding User KYC" is written to the activity log. On any exception,
        /// including an empty result that makes Rows[0] throw, the error is logged and ResponseCode
        /// becomes "200" with the exception message. The early return then skips the activity log.
        /// </summary>
        public Response SaveUserDetails(UserDetailsParameters body)
        {
            Response myResp = new Response();

            try
            {

                if (SQConnection.State == ConnectionState.Closed)
                {
                    SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                }

                if (SQConnection.State == ConnectionState.Closed)
                {
                    SQConnection.Open();
                }

                ds = new DataSet("Data");

                SQCommand.Connection = SQConnection;

                SQCommand.CommandType = CommandType.StoredProcedure;
                SQCommand.CommandText = "spSaveUsersOnlineReg";
                SQCommand.Parameters.Clear();
                SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = body.Company;
                SQCommand.Parameters.Add("@IDNo", SqlDbType.NVarChar).Value = body.IDNo;
                SQCommand.Parameters.Add("@MobileNo", SqlDbType.NVarChar).Value = body.MobileNo;
                SQCommand.Parameters.Add("@Email", SqlDbType.NVarChar).Value = body.Email;
                SQCommand.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = body.UserName;
                // Password and ConfirmPassword are each encrypted before sending, so the procedure
                // receives only encrypted values for both.
                SQCommand.Parameters.Add("@Password", SqlDbType.NVarChar).Value = MibeviaCryptoEngine.Encrypt(body.Password, true);
                SQCommand.Parameters.Add("@ConfirmPassword", SqlDbType.NVarChar).Value = MibeviaCryptoEngine.Encrypt(body.ConfirmPassword, true);
                // Environment.MachineName is the name of the server running this service, not of
                // the client.
                SQCommand.Parameters.Add("@WorkStation", SqlDbType.NVarChar).Value = Environment.MachineName;
                SQCommand.CommandTimeout = 600000000;
                SQAdapter.SelectCommand = SQCommand;
                SQAdapter.Fill(ds, "Data");
                myResp.ResponseDesc = Convert.ToString(ds.Tables["Data"].Rows[0][0]);



            }
            catch (Exception ex)
            {
                LogError("SaveUserDetails ", ex.Message);
                myResp.ResponseCode = "200";
                myResp.ResponseDesc = ex.Message;
                return myResp;
            }

            var functionName = "Adding User KYC";

            AddActivityLogByNameOnly(functionName);

            return myResp;
          
        }

        /// <summary>
        /// Changes a password using the JSON in body.Paragm1, which carries OldPassword,
        /// NewPassword, ConfirmPassword and UserName keys. A missing key yields a null token and a
        /// NullReferenceException, and malformed JSON makes JObject.Parse throw. Both land in the
        /// catch and come back as ResponseCode "200" with the exception text. Success is
        /// ResponseCode "1" with SuccessMessage. The "Reset Password" activity entry is written on
        /// every path, unlike in SaveUserDetails.
        /// </summary>
        public Response ResetPassword(GeneralParameters body)
        {
            Response myResp = new Response();

            // Converts server local time to the zone named by GlobalMethod.timezone. This sits
            // outside the try, so an unknown zone id throws TimeZoneNotFoundException straight to
            // the caller.
            DateTime transDate = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now,
                                    TimeZoneInfo.Local.Id,
                                    GlobalMethod.timezone);

            try
            {
                JObject parameters = JObject.Parse(body.Paragm1);


                if (parameters == null)
                {
                    throw new ArgumentException("No records");
                }

                var oldPassword = parameters["OldPassword"].ToString();
                var newPassword = parameters["NewPassword"].ToString();
                var confirmPassword = parameters["ConfirmPassword"].ToString();
                // The user name is also assigned to the class-level username member rather than to
                // a local.
                username = parameters["UserName"].ToString();


                // This method opens its own connection from the conStr setting, and the using
                // blocks dispose it along with the command. It still fills through the shared
                // SQAdapter.
                using (SqlConnection myCon = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                {
                    using (SqlCommand myCmd = new SqlCommand("spValidateResetPassword", myCon))
                    {

                        ds = new DataSet("Data");
                        myCmd.CommandType = CommandType.StoredProcedure;

                        myCmd.Parameters.Clear();
                        myCmd.Parameters.AddWithValue("@UserName", parameters["UserName"].ToString());
                        // All three passwords are encrypted the same way as at login, so the
                        // procedure receives only encrypted values.
                        myCmd.Parameters.AddWithValue("@OldPassword", MibeviaCryptoEngine.Encrypt(parameters["OldPassword"].ToString(), true));
                        myCmd.Parameters.AddWithValue("@ConfirmPassword", MibeviaCryptoEngine.Encrypt(parameters["ConfirmPassword"].ToString(), true));
                        myCmd.Parameters.AddWithValue("@NewPassword", MibeviaCryptoEngine.Encrypt(parameters["NewPassword"].ToString(), true));
                        myCmd.Parameters.AddWithValue("@TransDate", transDate);

                        if (myCon.State == ConnectionState.Closed)
                        {
                            myCon.Open();
                        }

                        SQAdapter.SelectCommand = myCmd;


                        SQAdapter.Fill(ds, "Data");
                        // Outcomes map as follows: a procedure ResponseCode of "1" is success. Any
                        // other code passes the procedure's ResponseDesc back with "200". No rows
                        // at all gives "200" with "Error".
                        if (ds.Tables["Data"].Rows.Count > 0)
                        {
                            if (ds.Tables["Data"].Rows[0]["ResponseCode"].ToString() == "1")
                            {
                                myResp.ResponseCode = "1";
                                myResp.ResponseDesc = SuccessMessage;
                            }
                            else
                            {
                                myResp.ResponseCode = "200";
                                myResp.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                            }
                        }
                        else
                        {
                            myResp.ResponseCode = "200";
                            myResp.ResponseDesc = "Error";
                        }
                       
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Reset Password ", ex.Message);
                myResp.ResponseCode = "200";
                myResp.ResponseDesc = ex.Message;
            }

            var functionName = "Reset Password";

            AddActivityLogByNameOnly(functionName);

            return myResp;
        
        }

        /// <summary>
        /// Turns base64url text into bytes. '-' and '_' become '+' and '/', and '=' padding is
        /// restored from the length mod 4. A remainder of 1 cannot come from whole bytes, so it
        /// throws. Example: "ab-_" has length 4 and becomes "ab+/" with no padding, while "abcdef"
        /// has length 6, remainder 2, and becomes "abcdef==".
        /// </summary>
        private byte[] Base64UrlDecode(string arg)
        {
            string s = arg;
            s = s.Replace('-', '+');
            // 62nd char of encoding
            s = s.Replace('_', '/');
            // 63rd char of encoding
            switch (s.Length % 4)
            {
                case 0:
                    break;
                case 2:
                    s += "==";
                    break;
                // Two pad chars
                case 3:
                    s += "=";
                    break;
                // One pad char
                default:
                    throw new Exception("Illegal base64url string!");
            }
            // Convert.FromBase64String throws FormatException if characters outside the base64
            // alphabet remain.
            return Convert.FromBase64String(s);
        }

        /// <summary>
        /// Returns seconds since 1970-01-01 UTC. The value is first moved to UTC, where Local and
        /// Unspecified kinds are both treated as local time, and then the epoch is subtracted.
        /// Example: 1970-01-01 00:01:40.9 UTC gives 100, because the int cast truncates the
        /// fraction. The cast also bounds the result to 32-bit range before it widens to long.
        /// </summary>
        long ToUnixTime(DateTime dateTime)
        {
            return (int)(dateTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        }

        /// <summary>
        /// Signs a token with user, pass and iat claims taken from body. The key comes from the
        /// class-level systemKey, decrypted with MibeviaCryptoEngine and then base64url-decoded.
        /// The iat claim is stored as a string of Unix seconds, not as a number.
        /// </summary>
        public string GetJwt(Credentials body)
        {
          // SystemKey("pass") reads the pass claim from the SecurityKey app setting. It throws if
          // that setting is not in JWT form or has no pass claim.
          string key = SystemKey("pass");
            string jwt = "JWT_TOKEN_PLACEHOLDER";

            var sysKey = Base64UrlDecode(MibeviaCryptoEngine.Decrypt(systemKey, true));

            DateTime now = DateTime.Now;
            
            string token = Jose.JWT.Encode(new Dictionary<string, object>
        {
            {
                "user",body.Username
            },
            {
                "pass",body.Password
            },
           {
                "iat",ToUnixTime(now).ToString()
           },
        }, sysKey, JwsAlgorithm.HS256);

            // JwtSecurityToken parses the compact string into its claims. First then throws
            // InvalidOperationException when no user claim exists, so such a string makes GetJwt
            // fail before it returns.
            var jsonToken = new JwtSecurityToken(jwt);

            var userClaim = jsonToken.Claims.First(c => c.Type == "user").Value;


            return token;


        }

        /// <summary>
        /// Signs a token with fixed user and pass claims and the current iat, using a key decoded
        /// from a literal. It then parses the SecurityKey app setting as a JWT and takes its pass
        /// claim, which throws if that claim is missing.
        /// </summary>
        void GetSystemKeys()
        {

            string securityKey = ConfigurationManager.AppSettings["SecurityKey"];

            var sysKey  =Base64UrlDecode("SYSTEM_KEY_PLACEHOLDER");

            DateTime now = DateTime.Now;

            string token = Jose.JWT.Encode(new Dictionary<string, object>
        {
               {
                "user","user@mail.example"
               },

               {
                "pass","PASSWORD_PLACEHOLDER"
               },

               {
                "iat",ToUnixTime(now).ToString()
               }
             }, sysKey, JwsAlgorithm.HS256);

            var jsonToken = new JwtSecurityToken(securityKey);

            var passClaim = jsonToken.Claims.First(c => c.Type == "pass").Value;

        }

        /// <summary>
        /// Returns the claim of the given type from the JWT held in the SecurityKey app setting, or
        /// "n/a" for any name other than pass, user or iat. Example: SystemKey("pass") returns that
        /// token's pass claim, while SystemKey("exp") returns "n/a" without parsing anything. An
        /// allowed name whose claim is missing makes First throw InvalidOperationException.
        /// </summary>
        private string SystemKey(string item)
        {
            // AppSettings yields null for a missing key, and that only causes a throw once an
            // allowed item reaches the JwtSecurityToken constructor.
            string securityKey = ConfigurationManager.AppSettings["SecurityKey"];


            var result = "n/a";

            if (item == "pass" || item == "user" || item == "iat")
            {

                var jsonToken = new JwtSecurityToken(securityKey);

                var claimValue = jsonToken.Claims.First(c => c.Type == item).Value;

                result = claimValue;

            }

            return result;

        }

        /// <summary>
        /// Builds the Token claim that goes into the login token. It holds the user name, the
        /// class-level systemKey value in the form it is stored, and iat. It is signed with the
        /// same key GetJwt uses: systemKey decrypted, then base64url-decoded.
        /// </summary>
        private string usertoken(string Username, string Password)
        {
            var sysKey = Base64UrlDecode(MibeviaCryptoEngine.Decrypt(systemKey,true));

            DateTime now = DateTime.Now;

            string token = Jose.JWT.Encode(new Dictionary<string, object>
        {

            {
                "user",Username
            },

            {
                "key",systemKey
            },

           {
                "iat",ToUnixTime(now).ToString()
           },

        }, sysKey, JwsAlgorithm.HS256);


            return token;


        }

        /// <summary>
        /// Delegates to DraranixCredentialsValidator. Only when IsValid returns true does it return
        /// the string from DraranixTokenBuilder.Build; otherwise it throws
        /// InvalidCredentialException.
        /// </summary>
        public string Authenticate(Credentials creds)
        {
            ICredentialsValidator credentialsValidator = new DraranixCredentialsValidator();

            if (credentialsValidator.IsValid(creds))
            {
                ITokenBuilder tokenBuilder = new DraranixTokenBuilder();

                return tokenBuilder.Build(creds);
            }

            throw new InvalidCredentialException("Invalid credentials");
        }

        /// <summary>
        /// Reads the Token request header, parses it as a JWT and looks up its iat claim, then
        /// returns an empty string. A missing header, a string not in JWT form, or a token without
        /// iat throws instead.
        /// </summary>
        public string Test()
        {
            var headers = WebOperationContext.Current.IncomingRequest.Headers;

            string token = headers["Token"];


            var jsonToken = new JwtSecurityToken(token);

            var issuedAt = jsonToken.Claims.First(c => c.Type == "iat").Value;

            return "";
        }

        /// <summary>
        /// Builds a two-level menu for the user named by Id from spGetSystemModules. Each result
        /// row carries a parent entry (path, title, type, icontype, collapse) joined with one
        /// sub-entry (path2, title2, ab). Parents are the distinct combinations of the five parent
        /// columns, and each parent gets as children the distinct sub-entries that share its title.
        /// Example: rows Loans→/l/new, Loans→/l/list and Reports→/r/day yield Loans with two
        /// children and Reports with one.
        /// </summary>
        public List<MenuList> MenuList(string Id)
        {
            try
            {
               

                List<MenuList> DataList2 = new List<MenuList>();


                List<MenuList> DataList = new List<MenuList>();

                if (SQConnection.State == ConnectionState.Closed)
                {
                    SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                }

                if (SQConnection.State == ConnectionState.Closed)
                {
                    SQConnection.Open();
                }

                // This replaces the class-level ds, so a caller still reading its own ds must
                // finish first; AuthentificationVersion1 depends on this.
                ds = new DataSet("Data");

                SQCommand.Connection = SQConnection;

                SQCommand.CommandType = CommandType.StoredProcedure;
                SQCommand.CommandText = "spGetSystemModules";

                SQCommand.Parameters.Clear();
                // Company is always the fixed character '-', never a caller value.
                SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = '-';
                SQCommand.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = Id;
                SQCommand.CommandTimeout = 600000000;
                SQAdapter.SelectCommand = SQCommand;
                SQAdapter.Fill(ds, "Data");



                //get the values and insert them in a list


                DataTableReader myReaderP = ds.Tables["Data"].CreateDataReader();

                // Every row, duplicates included, is flattened into DataList. The children below
                // are taken from this list.
                while (myReaderP.Read())
                {

                    MenuList MenuList1 = new MenuList()
                    {
                        path = myReaderP["path"].ToString(),
                        title = myReaderP["title"].ToString(),
                        type = myReaderP["type"].ToString(),
                        icontype = myReaderP["icontype"].ToString(),
                        collapse = myReaderP["collapse"].ToString(),
                        path2 = myReaderP["path2"].ToString(),
                        title2 = myReaderP["title2"].ToString(),
                        ab = myReaderP["ab"].ToString(),


                    };

                    DataList.Add(MenuList1);
                }

                DataTable dt = ds.Tables["Data"];

                // ToTable with distinct set to true keeps one row per unique combination of the
                // listed columns, so a parent repeated once per sub-entry collapses to one row. If
                // one title appears with different path, type, icontype or collapse values, it
                // becomes two parents, and both receive every child with that title.
                DataTable dt2 = dt.DefaultView.ToTable("Data", true, "path", "title", "type", "icontype", "collapse");

                DataTable dtSubMenus = dt.DefaultView.ToTable("Data", true, "title", "path2", "title2", "ab");

                DataSet dsDbMenus = new DataSet();

                DataSet dsDbSubMenus = new DataSet();

                dsDbMenus.Tables.Add(dt2);

                dsDbSubMenus.Tables.Add(dtSubMenus);


                if (dsDbMenus.Tables["Data"].Rows.Count > 0)
                {
                    for (int i = 0; i < dsDbMenus.Tables["Data"].Rows.Count; i++)
                    {
                        // Anonymous types compare by value, so Distinct drops repeated
                        // sub-entries, and matching is by title text alone. Every row contributes
                        // a tuple, so each parent gets at least one child. A row with null
                        // sub-columns still yields a child, with empty text fields.
                        var subMenuRows = (from n in DataList.Select(o => new { o.title, o.path2, o.title2, o.ab }).Distinct() where n.title == dsDbMenus.Tables["Data"].Rows[i]["title"].ToString() select n);

                        //get the submenus

                        List<SubMenuList> SubMenuList = new List<SubMenuList>();

                        foreach (var p in subMenuRows)
                        {

                            SubMenuList subMenu = new SubMenuList()
                            {
                                path = p.path2,
                                title = p.title2,
                                ab = p.ab,


                            };

                            SubMenuList.Add(subMenu);

                        };


                        MenuList MenuList2 = new MenuList()
                        {
                            path = dsDbMenus.Tables["Data"].Rows[i]["path"].ToString(),
                            title = dsDbMenus.Tables["Data"].Rows[i]["title"].ToString(),
                            type = dsDbMenus.Tables["Data"].Rows[i]["type"].ToString(),
                            icontype = dsDbMenus.Tables["Data"].Rows[i]["icontype"].ToString(),
                            collapse = dsDbMenus.Tables["Data"].Rows[i]["collapse"].ToString(),
                            children = SubMenuList
                        };

                        DataList2.Add(MenuList2);

                    };

                }


                return DataList2;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Appends the message to a per-day file named Error.yyyy-MM-dd.log under the application
        /// base directory, then saves it again through Security.SaveError. The text reads "Error in
        /// &lt;function&gt;:" followed by a line "Time: &lt;error&gt;". Any failure is swallowed,
        /// and since both steps share one try, a file failure also skips SaveError; LogError
        /// therefore never throws to its caller.
        /// </summary>
        public void LogError(string function, string error)
        {


            try
            {
                error = "Error in " + function + ":\r\n" +
                        "Time: " + error;

                // The date in the file name comes from DateTime.Now, so entries move to a new file
                // at local midnight. File.AppendText creates the file when it does not exist.
                StreamWriter swlog = File.AppendText(string.Format(AppDomain.CurrentDomain.BaseDirectory + "\\Error.{0:yyyy-MM-dd}.log", DateTime.Now));

                swlog.WriteLine(error);
                swlog.Close();

                Security security = new Security()
                {
                    ErrorDescription = error,
                    ErrorModule = function
                };

                security.SaveError();
            }
            catch (Exception ex)
            {
                ex.Data.Clear();
            } 

        }

        /// <summary>
        /// Sends pending SMS messages for the current time in GlobalMethod.timezone and records
        /// each gateway response through SaveSMSResponse. Every row from spGetSMSPhoneNumbers first
        /// becomes an smsDetailsList entry. Messages go out only when the first row's SMsSenderID
        /// is not "undefined", but the list is saved either way. Any exception is logged as
        /// "sendingSMS"; one raised before SaveSMSResponse is reached means nothing from the run is
        /// saved.
        /// </summary>
        public void SentSMS()
        {
            try
            {

                DateTime transDate = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now,
                                     TimeZoneInfo.Local.Id,
                                     GlobalMethod.timezone);

                List<smsDetailsList> DataList = new List<smsDetailsList>();

                if (SQConnection.State == ConnectionState.Closed)
                {
                    SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                }

                if (SQConnection.State == ConnectionState.Closed)
                {
                    SQConnection.Open();
                }

                ds = new DataSet("Data");

                SQCommand.Connection = SQConnection;

                SQCommand.CommandType = CommandType.StoredProcedure;
                SQCommand.CommandText = "spGetSMSPhoneNumbers";


                SQCommand.Parameters.Clear();
                SQCommand.Parameters.Add("@TransDate", SqlDbType.DateTime).Value = transDate;
                SQCommand.CommandTimeout = 600000000;
                SQAdapter.SelectCommand = SQCommand;
                SQAdapter.Fill(ds, "Data");

              
                if (ds.Tables["Data"].Rows.Count > 0)
                {


                    for (int i = 0; i <= ds.Tables["Data"].Rows.Count - 1; i++)
                    {
                        smsDetailsList smsEntry = new smsDetailsList()
                        {
                            Company = ds.Tables["Data"].Rows[i]["Company"].ToString(),
                            DocNo = ds.Tables["Data"].Rows[i]["DocNo"].ToString(),
                            MobileNo = ds.Tables["Data"].Rows[i]["PhoneNo"].ToString(),
                            responsecode = ds.Tables["Data"].Rows[i]["responsecode"].ToString(),
                            responsedescription = ds.Tables["Data"].Rows[i]["responsedescription"].ToString(),
                            responsemobile = ds.Tables["Data"].Rows[i]["responsemobile"].ToString(),
                            responsestatus = ds.Tables["Data"].Rows[i]["responsestatus"].ToString(),
                            responsemessageid = ds.Tables["Data"].Rows[i]["responsemessageid"].ToString(),
                            responsenetworkid = ds.Tables["Data"].Rows[i]["responsenetworkid"].ToString(),
                            TransactionType = ds.Tables["Data"].Rows[i]["TransactionType"].ToString(),
                            TransactionDate = Convert.ToDateTime(ds.Tables["Data"].Rows[i]["TransDate"]),
                        };

                        DataList.Add(smsEntry);
                    }

                    // Gateway credentials, sender ID and URL come from row 0 for every message,
                    // while SMSText and PhoneNo come from each row. All messages in one run
                    // therefore go out with the first row's settings.
                    if (ds.Tables["Data"].Rows[0]["SMsSenderID"].ToString() != "undefined")
                    {

                        var SMsUserName = ds.Tables["Data"].Rows[0]["SMsUserName"].ToString();
                        var SMsAPIKey = ds.Tables["Data"].Rows[0]["SMsAPIKey"].ToString();
                        var SMsSenderID = ds.Tables["Data"].Rows[0]["SMsSenderID"].ToString();

                       

                        for (int a = 0; a <= ds.Tables["Data"].Rows.Count - 1; a++)
                        {
                            smslist smsDetails = new smslist();
                            smsDetails.SMsAPIKey = ds.Tables["Data"].Rows[0]["SMsAPIKey"].ToString();
                            smsDetails.SMsSenderID = ds.Tables["Data"].Rows[0]["SMsSenderID"].ToString();
                            smsDetails.SMsUserName = ds.Tables["Data"].Rows[0]["SMsUserName"].ToString();
                            smsDetails.SMSText = Convert.ToString(ds.Tables["Data"].Rows[a]["SMSText"]);
                            smsDetails.SMSURL = ds.Tables["Data"].Rows[0]["SMSURL"].ToString();
                            smsDetails.MobileNo = Convert.ToString(ds.Tables["Data"].Rows[a]["PhoneNo"]);
                            smsDetails.MemberName = "undefined";

                            // A new SMSHandler is created and sendsms is called once per row. Each
                            // returned response is matched back to DataList by mobile number, with
                            // '+' removed on both sides.
                            SMSHandler SMSSend = new SMSHandler();


                            foreach (smsResponseList res in SMSSend.sendsms(smsDetails))
                            {
                               
                                // Matching is by number alone, so "+2547001" and "2547001" match.
                                // When several rows share a number, every response for that number
                                // overwrites all of them, and the last response wins.
                                foreach ( var data in DataList.Where(x=>x.MobileNo.Replace("+", "") == res.responsemobile.Replace("+", "")))
                                {
                                   
                                    data.responsecode = res.responsecode;
                                    data.responsedescription = res.responsedescription;
                                    data.responsemessageid = res.responsemessageid;
                                    data.responsemobile = res.responsemobile;
                                    data.responsenetworkid = res.responsenetworkid;
                                    data.responsestatus = res.responsestatus;
                                    data.responsestatus = res.responsestatus;
                                    data.TransactionDate = res.responseTransDate;
                                }

                            }

                        }
                    }

                    // This runs whether or not messages were sent, so with an "undefined" sender
                    // the rows are saved with the response values they arrived with.
                    SaveSMSResponse(DataList);
                }

            }

            

            catch (Exception ex)
            {
                LogError("sendingSMS", ex.Message);
            }
        }

        /// <summary>
        /// Writes each entry with its own spSaveSMSResponse call on the shared connection and
        /// command. An exception stops at that entry, while entries before it stay written. The
        /// error is logged as "SMSResponse" rather than thrown. An empty list makes no calls.
        /// </summary>
        public void SaveSMSResponse(List<smsDetailsList> body)
        {
            try
            {
                foreach (var data in body)
                {
                    


                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }

                    ds = new DataSet("Data");

                    SQCommand.Connection = SQConnection;

                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "spSaveSMSResponse";


                    SQCommand.Parameters.Clear();
                    SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = data.Company;
                    SQCommand.Parameters.Add("@DocNo", SqlDbType.NVarChar).Value = data.DocNo;
                    SQCommand.Parameters.Add("@PhoneNo", SqlDbType.NVarChar).Value = data.MobileNo;
                    SQCommand.Parameters.Add("@responsecode", SqlDbType.NVarChar).Value = data.responsecode;
                    SQCommand.Parameters.Add("@responsedescription", SqlDbType.NVarChar).Value = data.responsedescription;
                    SQCommand.Parameters.Add("@responsemobile", SqlDbType.NVarChar).Value = data.responsemobile;
                    SQCommand.Parameters.Add("@responsestatus", SqlDbType.NVarChar).Value = data.responsestatus;
                    SQCommand.Parameters.Add("@responsemessageid", SqlDbType.NVarChar).Value = data.responsemessageid;
                    SQCommand.Parameters.Add("@responsenetworkid", SqlDbType.NVarChar).Value = data.responsenetworkid;
                    SQCommand.Parameters.Add("@TransactionType", SqlDbType.NVarChar).Value = data.TransactionType;
                    SQCommand.Parameters.Add("@TransactionDate", SqlDbType.DateTime).Value = data.TransactionDate;
                    SQCommand.CommandTimeout = 600000000;
                    SQAdapter.SelectCommand = SQCommand;
                    SQAdapter.Fill(ds, "Data");


                }


            }

            catch (Exception ex)
            {
                LogError("SMSResponse", ex.Message);
            }
        }

        /// <summary>
        /// Rewrites a mobile number around the 254 prefix: leading zeros are trimmed, then the
        /// first matching rule applies. Examples: "0712345678" becomes "254712345678",
        /// "254712345678" becomes "+254712345678", "+254712345678" is kept, and "0112345678"
        /// becomes "254112345678". Any other start is returned without its leading zeros. Null or
        /// empty input returns an empty string.
        /// </summary>
        public string GeneratePhoneNumber(string mobileNumber)
        {
            string PhoneNumber = mobileNumber;
            try
            {
                if (!(string.IsNullOrEmpty(mobileNumber)))
                {

                    // TrimStart removes only '0', so a leading '+' stays and "+254…" reaches its
                    // own branch. "00254…" loses both zeros and then gains a '+'.
                    PhoneNumber = PhoneNumber.TrimStart(new Char[] { '0' });

                    if (PhoneNumber.StartsWith("254"))
                    {
                        PhoneNumber = "+" + PhoneNumber;
                    }
                    else if (PhoneNumber.StartsWith("+254"))
                    {
                        PhoneNumber = PhoneNumber;
                    }
                    else if (PhoneNumber.StartsWith("7"))
                    {
                        PhoneNumber = "254" + PhoneNumber;

                    }
                    else if (PhoneNumber.StartsWith("1"))
                    {
                        PhoneNumber = "254" + PhoneNumber;

                    }


                }
                else
                {
                    PhoneNumber = "";
                }



            }
            catch (Exception ex)
            {
                LogError("generating phone number ", ex.Message);
            }

            return PhoneNumber;

        }
        /// <summary>
        /// Removes every character that is not a digit, so "+254 712-345" becomes "254712345". In
        /// .NET, \d also matches non-ASCII Unicode decimal digits, which are kept. A null phone
        /// makes Regex.Replace throw ArgumentNullException, and the catch rethrows it unchanged.
        /// </summary>
        public string CleanNumber(string phone)
        {
            try
            {
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^\\d]");
                return re.Replace(phone, "");
            }
            catch (Exception)
            {
                throw;
            }
           
        }
    }
}
