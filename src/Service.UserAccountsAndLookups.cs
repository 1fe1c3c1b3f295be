/*
 * Handles password-reset one-time pins, account activation and deactivation, user detail lookup,
 * and the value/label lists used to fill selection lists. The reset flow takes two calls.
 * SendOTPOnForgotPassword finds the single active user for an email, retires that user's earlier
 * unverified pins, stores a new unique pin, texts it and returns the user name.
 * ValidateOTPOnForgotPassword takes that user name back with the pin and leaves the decision to a
 * stored procedure. Most methods find the caller from the Token header, store it in the
 * class-level username and read the company from the user row. The list loaders share the
 * class-level SQConnection and SQCommand; the other methods use the shared ds and SQAdapter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel.Web;
using System.Web;
using Newtonsoft.Json.Linq;
using BradaBex.Models;
using Newtonsoft.Json;
using System.Configuration;
using RestSharp;
using Newtonsoft.Json.Serialization;
using RestSharp.Authenticators;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.ComponentModel;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Data.OleDb;

namespace BradaBex
{
    public partial class Service : IService
    {
        /// <summary>
        /// Starts a reset: finds the one active user owning the email, stores a fresh pin and texts
        /// it to that user's mobile number. On success ResponseDesc carries the user name; every
        /// failure returns "200" with a message.
        /// </summary>
        public Response SendOTPOnForgotPassword(GeneralParameters body)
        {
            Response obj = new Response();
            string Email = "";
            DateTime dateNow = System.TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            try
            {
                // Paragm1 must be a JSON object string carrying an "Email" property. JObject.Parse
                // throws on anything else, which lands in the catch as "200".
                var parameters = JObject.Parse(body.Paragm1);
                if (parameters == null)
                {
                    throw new System.ArgumentException("No records");
                }

                Email = (parameters["Email"]).ToString();

                DataTable LoginTable = new DataTable("Data");
                DataColumn dtColumn;
                dtColumn = new DataColumn("Email", typeof(string));
                LoginTable.Columns.Add(dtColumn);
                LoginTable.Rows.Add((parameters["Email"]).ToString());
                ds = new DataSet("Data");
                ds.Tables.Add(LoginTable);

                using (var ent = new AppDbContext())
                {
                    // Both more than one active account on the email and no active account at all
                    // return the same message. The reset therefore never has to choose between
                    // accounts.
                    var checkEmail = ent.User.Where(u => u.Email == Email && u.IsActive == true).ToList().Count;
                    if (checkEmail > 1)
                    {
                        throw new ArgumentException("Please contact system support center for the password reset");
                    }

                    var oneUser = ent.User.Where(u => u.Email == Email && u.IsActive == true).FirstOrDefault();
                    if (oneUser == null)
                    {
                        throw new System.ArgumentException("Please contact system support center for the password reset");
                    }

                    // Sets the class-level username field, which the pin queries below filter on.
                    username = oneUser.UserName;

                    var company = ent.Company.Where(u => u.AdminCode.ToLower() == oneUser.Company.ToLower()).FirstOrDefault();

                    // The main company's active SMS setting is the fallback when the user's own
                    // company has none. SingleOrDefault throws if a company has more than one
                    // active setting, which ends the call as "200".
                    var sms = ent.SMSSetting.Where(u => u.Company.ToLower() == MainCompany.ToLower() && u.Status == "Active").SingleOrDefault();
                    var smsUser = ent.SMSSetting.Where(u => u.Company.ToLower() == oneUser.Company.ToLower() && u.Status == "Active").SingleOrDefault();
                    if (smsUser == null)
                    {
                        smsUser = sms;
                    }

                    // Earlier unverified pins for this user are marked "Resend" so at most one
                    // stays "UnVerified". ToList loads them first, so each SaveChanges runs after
                    // the query has finished reading.
                    foreach (var item in ent.RandomNumbersOnForgotPassword.Where(u => u.UserName == username && u.VStatus == "UnVerified").ToList())
                    {
                        item.VStatus = "Resend";
                        item.UPDatedDate = dateNow;
                        ent.SaveChanges();
                    }

                    // A pin is redrawn while any row already holds it, whatever its user or
                    // status, so each stored pin identifies at most one row.
                    var RandomNo = GlobalMethod.RandomNumberOnLogin();
                    while (ent.RandomNumbersOnForgotPassword.Any(u => u.RandomNumber == RandomNo))
                    {
                        RandomNo = GlobalMethod.RandomNumberOnLogin();
                    }

                    // The uniqueness test is repeated just before inserting; a row is added only
                    // when the number is still free.
                    var random = ent.RandomNumbersOnForgotPassword.Where(u => u.RandomNumber == RandomNo).FirstOrDefault();
                    if (random == null)
                    {
                        var newRandomNumber = new RandomNumbersOnForgotPassword
                        {
                            Company = oneUser.Company,
                            UserName = oneUser.UserName,
                            RandomNumber = RandomNo,
                            VStatus = "UnVerified",
                            CreatedDate = dateNow
                        };

                        // The pin is saved before the SMS settings are checked. When none are
                        // found, the new pin is stored yet the call returns "200" with "SMS
                        // settings are not set".
                        ent.RandomNumbersOnForgotPassword.Add(newRandomNumber);
                        ent.SaveChanges();
                    }

                    if (smsUser != null)
                    {
                        // The text states a five-minute expiry, but this method stores only
                        // CreatedDate with the pin. The mobile number is passed through
                        // GeneratePhoneNumber before sending.
                        smslist smsinfo = new smslist
                        {
                            SMsAPIKey = smsUser.APIKey,
                            SMsSenderID = smsUser.SenderID,
                            SMsUserName = smsUser.UserName,
                            SMSText = RandomNo.ToString() + " is your one time pin. It will expire in the next 5 minutes",
                            SMSURL = smsUser.SMSURL,
                            MobileNo = GeneratePhoneNumber(oneUser.MobileNo),
                            MemberName = "undefined"
                        };

                        SMSHandler sm = new SMSHandler();
                        var re = sm.sendsms(smsinfo);
                    }
                    else
                    {
                        throw new ArgumentException("SMS settings are not set");
                    }

                    obj.ResponseCode = "1";
                    // The user name, not the email, is returned. ValidateOTPOnForgotPassword
                    // expects it back as "UserName" together with "RandomNumber".
                    obj.ResponseDesc = oneUser.UserName;
                }
            }
            catch (Exception p)
            {
                LogError("SendOTP", p.Message);
                obj.ResponseCode = "200";
                obj.ResponseDesc = p.Message;
            }

            return obj;
        }

        /// <summary>
        /// Checks a pin for a user. Paragm1 must carry "UserName" and "RandomNumber", and the match
        /// and status rules are applied by spValidateOTPOnForgotPassword.
        /// </summary>
        public Response ValidateOTPOnForgotPassword(GeneralParameters body)
        {
            Response obj = new Response();
            DateTime dateNow = System.TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            try
            {
                var parameters = JObject.Parse(body.Paragm1);
                if (parameters == null)
                {
                    throw new System.ArgumentException("No records");
                }

                // username is the class-level field here, overwritten with the value from the
                // request body.
                username = (parameters["UserName"]).ToString();

                using (var ent = new AppDbContext())
                {
                    // The user name is matched case-insensitively, and only active users go on to
                    // the procedure.
                    var oneUser = ent.User.Where(u => u.UserName.ToLower() == username.ToLower() && u.IsActive == true).FirstOrDefault();
                    if (oneUser == null)
                    {
                        throw new System.ArgumentException("Please contact " + systemsupportcenter + " for password reset.");
                    }

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spValidateOTPOnForgotPassword", con))
                        {
                            ds = new DataSet("Data");

                            cmd.CommandType = CommandType.StoredProcedure;

                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@UserName", username);
                            cmd.Parameters.AddWithValue("@RandomNumber", (parameters["RandomNumber"]).ToString());
                            // The procedure receives the current time converted to
                            // GlobalMethod.timezone, the same zone used when the pin's CreatedDate
                            // was stored.
                            cmd.Parameters.AddWithValue("@TransDate", dateNow);

                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");
                            // The procedure must return ResponseCode and ResponseDesc columns. Its
                            // ResponseDesc is passed through for both outcomes, while an empty
                            // result becomes "Error in the request".
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                if (ds.Tables["Data"].Rows[0]["ResponseCode"].ToString() == "1")
                                {
                                    obj.ResponseCode = "1";
                                    obj.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                                }
                                else
                                {
                                    obj.ResponseCode = "200";
                                    obj.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                                }
                            }
                            else
                            {
                                obj.ResponseCode = "200";
                                obj.ResponseDesc = "Error in the request";
                            }
                        }
                    }
                }
            }
            catch (Exception p)
            {
                obj.ResponseCode = "200";
                obj.ResponseDesc = p.Message;
                LogError("ValidateOTP", p.Message);
            }

            return obj;
        }

        //Activate or InActivate User accounts
        public Response ActivateUserAccount(GeneralParameters body)
        {
            // Activates the account named in Paragm1's "UserName". The Token header's caller is
            // recorded as @DoneBy, with the current time in the configured zone as @DateDone.
            Response obj = new Response();
            // The local username shadows the class-level field. If no Token header is sent it
            // stays "", and that is what @DoneBy receives.
            string username = "";

            DateTime dateNow = System.TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            try
            {
                var parameters = JObject.Parse(body.Paragm1);

                if (parameters == null)
                {
                    throw new System.ArgumentException("Empty parameters");
                }

                using (var ent = new AppDbContext())
                {

                    string accessToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (accessToken != null)
                    {
                        var checkToken = ent.Tokens.Where(u => u.Text == accessToken).SingleOrDefault();
                        username = checkToken.UserName;
                    }

                    var user = ent.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spActivateUserAccount", con))
                        {
                            ds = new DataSet("Data");

                            cmd.CommandType = CommandType.StoredProcedure;

                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@UserName", (parameters["UserName"]).ToString());
                            cmd.Parameters.AddWithValue("@DoneBy", username);
                            cmd.Parameters.AddWithValue("@DateDone", dateNow);

                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // The procedure's first column of its first row is "1" on success;
                                // any other value is returned to the client as the error text.
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    obj.ResponseCode = "1";
                                    obj.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    obj.ResponseCode = "200";
                                    obj.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                // An empty result from the procedure gives the generic "Error"
                                // message.
                                obj.ResponseCode = "200";
                                obj.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception p)
            {
                LogError("Activate UserAccount", p.Message);
                obj.ResponseCode = "200";
                obj.ResponseDesc = p.Message;
            }

            // The activity entry is written after the try/catch, whether or not the account
            // changed.
            var Activity = "Activating UserAccount";
            AddActivityLogByNameOnly(Activity);
            return obj;
        }

        public Response InActivateUserAccount(GeneralParameters body)
        {
            Response obj = new Response();
            string username = "";

            DateTime dateNow = System.TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            try
            {
                var parameters = JObject.Parse(body.Paragm1);

                if (parameters == null)
                {
                    throw new System.ArgumentException("Empty parameters");
                }

                using (var ent = new AppDbContext())
                {

                    string accessToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (accessToken != null)
                    {
                        var checkToken = ent.Tokens.Where(u => u.Text == accessToken).SingleOrDefault();
                        username = checkToken.UserName;
                    }

                    var user = ent.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spInActivateUserAccount", con))
                        {
                            ds = new DataSet("Data");

                            cmd.CommandType = CommandType.StoredProcedure;

                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@UserName", (parameters["UserName"]).ToString());
                            cmd.Parameters.AddWithValue("@DoneBy", username);
                            cmd.Parameters.AddWithValue("@DateDone", dateNow);

                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // A first cell of "1" means success; any other value is returned
                                // as the error description.
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    obj.ResponseCode = "1";
                                    obj.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    obj.ResponseCode = "200";
                                    obj.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                obj.ResponseCode = "200";
                                obj.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception p)
            {
                LogError("Activate UserAccount", p.Message);
                obj.ResponseCode = "200";
                obj.ResponseDesc = p.Message;
            }

            var Activity = "Activating UserAccount";
            AddActivityLogByNameOnly(Activity);
            return obj;
        }

        /// <summary>
        /// Looks users up by the UserName argument without reading the Token header. ResponseDesc
        /// holds the rows as a JSON array, "[]" when none match.
        /// </summary>
        public Response GetUserDetails(string UserName)
        {
            Response obj = new Response();

            try
            {

                using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("spGetUserDetails", con))
                    {

                        ds = new DataSet("Data");
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@UserName", UserName);

                        // Timeout in seconds, far past the 30-second default, so a slow procedure
                        // is not cut off early.
                        cmd.CommandTimeout = 600000000;
                        if (con.State == ConnectionState.Closed)
                        {
                            con.Open();
                        }

                        SQAdapter.SelectCommand = cmd;
                        SQAdapter.Fill(ds, "Data");

                        obj.ResponseCode = "1";
                        obj.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);
                    }
                }
            }
            catch (Exception p)
            {
                LogError("GetUserDetails", p.Message);
                obj.ResponseCode = "200";
                obj.ResponseDesc = p.Message;
            }
            return obj;
        }

        //Load Drops
        public List<ResponseList> LoadItemCategories()
        {
            // Each list loader returns value/label pairs built from a stored procedure's rows. On
            // any exception it logs the error and returns null rather than an empty list, so
            // callers must handle null.
            List<ResponseList> myData = new List<ResponseList>();

            try
            {
                using (var ent = new AppDbContext())
                {

                    // The company that scopes the list comes from the token's user, written into
                    // the class-level username field.
                    string accessToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (accessToken != null)
                    {
                        var checkToken = ent.Tokens.Where(u => u.Text == accessToken).SingleOrDefault();
                        username = checkToken.UserName;
                    }

                    var user = ent.User.Where(u => u.UserName == username).SingleOrDefault();

                    // SQConnection is class-level and may still be open from an earlier call. The
                    // connection string is assigned only while it is closed, because SqlConnection
                    // does not allow changing it on an open connection.
                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }

                    // SQCommand is shared too, so the text, type and parameters are all reset
                    // before each use to drop values left by another loader.
                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "spGetItemCategories";
                    SQCommand.Parameters.Clear();


                    SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = user.Company;

                    // ExecuteReader runs the procedure on the shared connection. dr.Close() after
                    // the loop frees that connection for the next command.
                    SqlDataReader dr = SQCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        ResponseList Response = new ResponseList();
                        // Categories use the same text for value and label. For example, a row
                        // with Category "Tools" becomes value "Tools", label "Tools".
                        Response.value = dr["Category"].ToString();
                        Response.label = dr["Category"].ToString();

                        myData.Add(Response);
                    }
                    dr.Close();

                }

            }
            catch (Exception e)
            {
                LogError("GetItemCategories", e.Message);
                return null;
            }
            return myData;
        }
        public List<ResponseList> LoadItemSubCategories(string Id)
        {
            List<ResponseList> myData = new List<ResponseList>();

            try
            {
                using (var ent = new AppDbContext())
                {

                    string accessToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (accessToken != null)
                    {
                        var checkToken = ent.Tokens.Where(u => u.Text == accessToken).SingleOrDefault();
                        username = checkToken.UserName;
                    }

                    var user = ent.User.Where(u => u.UserName == username).SingleOrDefault();

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }

                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "spGetItemSubCategories";
                    SQCommand.Parameters.Clear();


                    // Subcategories are filtered by the caller's company as well as by the
                    // category.
                    SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = user.Company;
                    SQCommand.Parameters.Add("@Category", SqlDbType.NVarChar).Value = Id;
                    SqlDataReader dr = SQCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        ResponseList Response = new ResponseList();
                        Response.value = dr["SubCategory"].ToString();
                        Response.label = dr["SubCategory"].ToString();

                        myData.Add(Response);
                    }
                    dr.Close();

                }

            }
            catch (Exception e)
            {
                LogError("GetItemCategories", e.Message);
                return null;
            }
            return myData;
        }

        /// <summary>
        /// Builds the supplier list for the caller's company, keyed by supplier code.
        /// </summary>
        public List<ResponseList> LoadSupplierCodes()
        {
            List<ResponseList> myData = new List<ResponseList>();

            try
            {
                using (var ent = new AppDbContext())
                {

                    string accessToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (accessToken != null)
                    {
                        var checkToken = ent.Tokens.Where(u => u.Text == accessToken).SingleOrDefault();
                        username = checkToken.UserName;
                    }

                    var user = ent.User.Where(u => u.UserName == username).SingleOrDefault();

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }

                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "Sp_GetSupplierCode";
                    SQCommand.Parameters.Clear();


                    SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = user.Company;

                    SqlDataReader dr = SQCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        ResponseList Response = new ResponseList();
                        // Example: SupplierCode "S01" with SupplierName "North Depot" becomes
                        // value "S01", label "North Depot".
                        Response.value = dr["SupplierCode"].ToString();
                        Response.label = dr["SupplierName"].ToString();

                        myData.Add(Response);
                    }
                    dr.Close();

                }

            }
            catch (Exception e)
            {
                LogError("GetSupplierCodes", e.Message);
                return null;
            }
            return myData;
        }
        /// <summary>
        /// Security groups are selected by user name rather than by company. The values are group
        /// codes and the labels group names.
        /// </summary>
        public List<ResponseList> LoadSecurityGroupsbyCode()
        {
            List<ResponseList> myData = new List<ResponseList>();

            try
            {
                using (var ent = new AppDbContext())
                {

                    string accessToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (accessToken != null)
                    {
                        var checkToken = ent.Tokens.Where(u => u.Text == accessToken).SingleOrDefault();
                        username = checkToken.UserName;
                    }

                    var user = ent.User.Where(u => u.UserName == username).SingleOrDefault();

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }

                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "sp_GetSecurityGroups";
                    SQCommand.Parameters.Clear();


                    SQCommand.Parameters.Add("@UserID", SqlDbType.NVarChar).Value = username;
                    // Environment.MachineName is the name of the host running this service, not of
                    // the client making the request.
                    SQCommand.Parameters.Add("@WorkStation", SqlDbType.NVarChar).Value = Environment.MachineName;

                    SqlDataReader dr = SQCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        ResponseList Response = new ResponseList();
                        Response.value = dr["GroupCode"].ToString();
                        Response.label = dr["GroupName"].ToString();

                        myData.Add(Response);
                    }
                    dr.Close();

                }

            }
            catch (Exception e)
            {
                LogError("GetSecurityGroupsbyCode", e.Message);
                return null;
            }
            return myData;
        }

        public List<ResponseList> LoadSetCodesPerCategory(string Id)
        {
            List<ResponseList> myData = new List<ResponseList>();

            try
            {
                using (var ent = new AppDbContext())
                {

                    string accessToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (accessToken != null)
                    {
                        var checkToken = ent.Tokens.Where(u => u.Text == accessToken).SingleOrDefault();
                        username = checkToken.UserName;
                    }

                    var user = ent.User.Where(u => u.UserName == username).SingleOrDefault();

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }

                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "sp_REBGetSetCodesPerCategory";
                    SQCommand.Parameters.Clear();


                    SQCommand.Parameters.Add("@Category", SqlDbType.NVarChar).Value = Id;
                    // @UserID takes user.UserName from the database row, which is the same name as
                    // the token's user because the lookup matches it exactly.
                    SQCommand.Parameters.Add("@UserID", SqlDbType.NVarChar).Value = user.UserName;
                    SQCommand.Parameters.Add("@WorkStation", SqlDbType.NVarChar).Value = Environment.MachineName;

                    SqlDataReader dr = SQCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        ResponseList Response = new ResponseList();
                        Response.value = dr["Code"].ToString();
                        Response.label = dr["Description"].ToString();

                        myData.Add(Response);
                    }
                    dr.Close();

                }

            }
            catch (Exception e)
            {
                // Like the other loaders, a failure is logged and reported to the caller only as a
                // null list.
                LogError("GetSetCodesPerCategory", e.Message);
                return null;
            }
            return myData;
        }
    }
}
