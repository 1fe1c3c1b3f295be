/*
 * Exposes web service operations that record mobile-money payments confirmed by a one-time code,
 * send SMS messages, read and save item price adjustments, list expense accounts, and keep a petty
 * cash buffer for each caller. Nearly every operation works the same way: it finds the caller from
 * the Token request header through the Tokens and User tables, runs one stored procedure with
 * values from the request and the user's company, fills the class-level DataSet ds through the
 * shared SQAdapter, and turns the first result row into a Response. Code "1" means success and
 * "200" means failure. Every exception is caught, logged through LogError and returned as the
 * message text, so callers never receive a thrown fault. AddMPesaPaymentUsingOTP calls SendSMS to
 * deliver the code that its procedure produced, and the petty cash operations also write an
 * activity log entry on every call.
 */
using BradaBex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel.Web;

namespace BradaBex
{
    public partial class Service : IService
    {
        /// <summary>
        /// Saves one mobile-money payment through spSaveMpesaC2BPayments. When the procedure
        /// accepts it, the method sends the one-time code that the procedure returns to the number
        /// that the procedure chooses.
        /// </summary>
        public Response AddMPesaPaymentUsingOTP(MPesaPaymentUsingOTPParameters request)
        {
            Response response = new Response();
            Response response2 = new Response();
            DateTime dateTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    // The user name is matched case-insensitively by lowering both sides. The user
                    // record is only checked for existence here; its company is not passed to the
                    // procedure. SingleOrDefault throws if two users differ only by letter case,
                    // and that exception lands in the catch below.
                    User user = context.User.Where(u => u.UserName.ToLower() == request.UserName.ToLower()).SingleOrDefault();
                    if (user != null)
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                        {
                            using (SqlCommand sqlCommand = new SqlCommand("spSaveMpesaC2BPayments", sqlConnection))
                            {
                                // ds is a class-level field that gets a fresh DataSet on every
                                // call, and SQAdapter is a shared adapter whose SelectCommand is
                                // repointed to this call's command each time. The code below
                                // therefore reads only rows from this call's Fill.
                                ds = new DataSet("Data");
                                sqlCommand.CommandType = CommandType.StoredProcedure;
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.AddWithValue("@TransactionType", request.TransactionType);
                                sqlCommand.Parameters.AddWithValue("@MpesaTransactionId", request.MpesaTransactionId);
                                sqlCommand.Parameters.AddWithValue("@TransactionAmount", request.TransactionAmount);
                                sqlCommand.Parameters.AddWithValue("@BusinessShortcode", request.BusinessShortcode);
                                sqlCommand.Parameters.AddWithValue("@BillReferenceNumber", request.BillReferenceNumber);
                                sqlCommand.Parameters.AddWithValue("@CustomerPhoneNumber", request.CustomerPhoneNumber);
                                sqlCommand.Parameters.AddWithValue("@CustomerFirstName", request.CustomerFirstName);
                                sqlCommand.Parameters.AddWithValue("@CustomerLastName", request.CustomerLastName);
                                sqlCommand.Parameters.AddWithValue("@TransactionStatus", request.TransactionStatus);
                                // The transaction date is parsed by Convert.ToDateTime under the
                                // server's current culture. Text it cannot parse throws
                                // FormatException, which ends the request with code 200 and that
                                // exception's message.
                                sqlCommand.Parameters.AddWithValue("@MpesaTransactionDate", Convert.ToDateTime(request.MpesaTransactionDate));
                                sqlCommand.Parameters.AddWithValue("@RandomNumberItemId", request.RandomNumberItemId);
                                sqlCommand.Parameters.AddWithValue("@RandomNumber", request.RandomNumber);
                                // Fill opens and closes a closed connection by itself. Opening the
                                // connection first keeps it open until the using block disposes
                                // it.
                                if (sqlConnection.State == ConnectionState.Closed)
                                {
                                    sqlConnection.Open();
                                }
                                SQAdapter.SelectCommand = sqlCommand;
                                SQAdapter.Fill(ds, "Data");
                                // The procedure returns one row whose ResponseCode column is "1"
                                // on success. Any other value counts as a refusal, and the row's
                                // ResponseDesc is passed back to the caller unchanged.
                                if (ds.Tables["Data"].Rows.Count > 0)
                                {
                                    if (ds.Tables["Data"].Rows[0]["ResponseCode"].ToString() == "1")
                                    {
                                        response.ResponseCode = "1";
                                        response.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();

                                        // On success the same row also holds the destination
                                        // number in OTPMobileNo and the message text in
                                        // SMSTextOTP. The procedure therefore decides both who
                                        // receives the code and what it says.
                                        SendSMSParameters smsparams = new SendSMSParameters()
                                        {
                                            MobileNo = ds.Tables["Data"].Rows[0]["OTPMobileNo"].ToString(),
                                            SMSText = ds.Tables["Data"].Rows[0]["SMSTextOTP"].ToString(),
                                            UserName = request.UserName
                                        };
                                        // SendSMS catches its own exceptions and its returned
                                        // Response is discarded, so a failed SMS leaves the
                                        // payment's success code in place. SendSMS prefers the
                                        // Token header, so when the incoming request has a token,
                                        // that token's user decides which SMS settings apply, not
                                        // request.UserName.
                                        SendSMS(smsparams);
                                    }
                                    else
                                    {
                                        response.ResponseCode = "200";
                                        response.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                                    }
                                }
                                else
                                {
                                    // No rows at all is reported as a generic failure, separate
                                    // from a refusal that the procedure explains.
                                    response.ResponseCode = "200";
                                    response.ResponseDesc = "Error in the request";
                                }

                            }
                        }
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = "User not found";
                    }
                }
            }
            catch (Exception ex)
            {
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                LogError("MPesaPaymentUsingOTP", ex.Message);
            }
            return response;
        }
        /// <summary>
        /// Sends one SMS through SMSHandler using the SMS settings for the caller's company. It
        /// returns code 1 once the handler call comes back without throwing, or 200 with the
        /// exception message.
        /// </summary>
        public Response SendSMS(SendSMSParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    // A Token header takes priority over body.UserName. The body's name is used
                    // only when no header is sent, which lets an internal caller such as
                    // AddMPesaPaymentUsingOTP name the user directly.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token properToken = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = properToken.UserName;
                    }
                    else
                    {
                        username = body.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();
                    Company company = context.Company.Where(u => u.AdminCode.ToLower() == user.Company.ToLower()).SingleOrDefault();
                    // Settings are chosen in order: the Active row for the user's own company,
                    // otherwise the Active row for MainCompany. Company names compare
                    // case-insensitively. SingleOrDefault throws if a company has more than one
                    // Active row, and that shows up as a 200 response.
                    SMSSetting AdminSetting = context.SMSSetting.Where(u => u.Company.ToLower() == MainCompany.ToLower() && u.Status == "Active").SingleOrDefault();
                    SMSSetting MySetting = context.SMSSetting.Where(u => u.Company.ToLower() == user.Company.ToLower() && u.Status == "Active").SingleOrDefault();
                    if (MySetting == null)
                    {
                        MySetting = AdminSetting;
                    }
                    if (MySetting != null)
                    {
                        // The mobile number passes through GeneratePhoneNumber before sending,
                        // while the message text goes out exactly as given.
                        smslist list = new smslist()
                        {
                            SMsAPIKey = MySetting.APIKey,
                            SMsSenderID = MySetting.SenderID,
                            SMsUserName = MySetting.UserName,
                            SMSText = body.SMSText,
                            SMSURL = MySetting.SMSURL,
                            MobileNo = GeneratePhoneNumber(body.MobileNo),
                            MemberName = "undefined"
                        };
                        SMSHandler smsHandler = new SMSHandler();
                        smsHandler.sendsms(list);
                    }
                    else
                    {
                        // With neither setting present, this ArgumentException is caught below and
                        // reported as code 200 with this message text.
                        throw new ArgumentException("SMS settings are not set");
                    }
                    // Success here means only that sendsms returned without throwing; this method
                    // reads no result from the handler.
                    response.ResponseCode = "1";
                    response.ResponseDesc = SuccessMessage;
                }
            }
            catch (Exception ex)
            {
                // Errors from this method are logged under the tag SendOTP, so log searches for
                // failed SMS sends should use that tag.
                LogError("SendOTP", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Returns the wholesale item prices for one branch of the caller's company as a JSON array
        /// in ResponseDesc, ready for a price adjustment screen.
        /// </summary>
        public Response GetItemsPricesForAdjustmentWholeSalers(GeneralParameters body)
        {
            Response response = new Response();// response object
            string username = "";
            try
            {
                // Paragm1 must hold a JSON object with a Branch property. JObject.Parse throws on
                // text that is not a JSON object, and that exception is reported as code 200 with
                // the parser's message.
                JObject json = JObject.Parse(body.Paragm1);
                if (json == null)
                {
                    throw new ArgumentException("Empty parameters");
                }
               
                using (AppDbContext context = new AppDbContext())
                {
                    // Unlike SendSMS, this method has no fallback to a user name in the body: the
                    // user comes only from the Token header.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token properToken = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = properToken.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand sqlCommand = new SqlCommand("spGetItemsPricesForAdjustmentWholeSalers", sqlConnection))
                        {
                            ds = new DataSet("Data");
                            sqlCommand.CommandType = CommandType.StoredProcedure;
                            sqlCommand.Parameters.Clear();
                            // The company filter always comes from the logged-in user's record,
                            // and only the branch is taken from the request.
                            sqlCommand.Parameters.AddWithValue("@CompCode", user.Company);
                            // The Branch value is sent in its string form, so a JSON number such
                            // as 3 reaches the procedure as the text 3.
                            sqlCommand.Parameters.AddWithValue("@Branch", json["Branch"].ToString());
                            sqlCommand.Parameters.AddWithValue("@UserID", user.UserName);
                            sqlCommand.Parameters.AddWithValue("@IsOnline", true);

                            sqlCommand.CommandTimeout = 600000000;
                            if (sqlConnection.State == ConnectionState.Closed)
                            {
                                sqlConnection.Open();
                            }
                            SQAdapter.SelectCommand = sqlCommand;
                            SQAdapter.Fill(ds, "Data");
                            // An empty result still returns success with "[]", so callers can
                            // always parse ResponseDesc as a JSON array. A non-empty table is
                            // serialized by Json.NET as an array of objects keyed by column name.
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                response.ResponseCode = "1";
                                response.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);
                            }
                            else
                            {
                                response.ResponseCode = "1";
                                response.ResponseDesc = "[]";
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("GetItemsPricesForAdjustmentWholeSalers", ex.Message);
                response.ResponseCode = "200";//failure code
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Saves one wholesale price adjustment for a single item in a branch and reports whether
        /// the procedure accepted it.
        /// </summary>
        public Response AddPriceAdjustmentsWholeSalers(SavePriceAdjustmentRetailParameters body)
        {
            Response response = new Response();// response object
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token properToken = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = properToken.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand sqlCommand = new SqlCommand("spSavePriceAdjustmentsWholeSalers", sqlConnection))
                        {
                            ds = new DataSet("Data");
                            sqlCommand.CommandType = CommandType.StoredProcedure;
                            sqlCommand.Parameters.Clear();
                            // The company always comes from the logged-in user, while branch,
                            // item, cost, price and tax fields come straight from the request
                            // body.
                            sqlCommand.Parameters.AddWithValue("@Company", user.Company);
                            sqlCommand.Parameters.AddWithValue("@Branch", body.Branch);
                            sqlCommand.Parameters.AddWithValue("@ItemCode", body.ItemCode);
                            sqlCommand.Parameters.AddWithValue("@PacksCost", body.PacksCost);
                            sqlCommand.Parameters.AddWithValue("@PacksCostTax", body.PacksCostTax);
                            sqlCommand.Parameters.AddWithValue("@PacksSP", body.PacksSP);
                            sqlCommand.Parameters.AddWithValue("@Taxable", body.Taxable);
                            sqlCommand.Parameters.AddWithValue("@VATInclusive", body.VATInclusive);
                            // LineNumber is always sent as 0, because each call carries exactly
                            // one item.
                            sqlCommand.Parameters.AddWithValue("@LineNumber", 0);
                            sqlCommand.Parameters.AddWithValue("@Tax", body.Tax);
                            // Wholesale pricing is passed as two price and minimum-quantity pairs:
                            // WSalePrice with MinQty, and WSalePrice2 with MinQty2.
                            sqlCommand.Parameters.AddWithValue("@WSalePrice", body.WSalePrice);
                            sqlCommand.Parameters.AddWithValue("@MinQty", body.MinQty);
                            sqlCommand.Parameters.AddWithValue("@WSalePrice2", body.WSalePrice2);
                            sqlCommand.Parameters.AddWithValue("@MinQty2", body.MinQty2);
                            sqlCommand.Parameters.AddWithValue("@UserID", username);
                            sqlCommand.Parameters.AddWithValue("@ReorderLevel", body.ReorderLevel);
                            sqlCommand.Parameters.AddWithValue("@ItemDescription", body.ItemDescription);
                            sqlCommand.Parameters.AddWithValue("@ItemSubCategory", body.ItemSubCategory);
                            // TransDate is parsed with the server's current culture. A value it
                            // cannot parse throws FormatException and is returned as a 200
                            // response.
                            sqlCommand.Parameters.AddWithValue("@TransDate", Convert.ToDateTime(body.TransDate));
                            if (sqlConnection.State == ConnectionState.Closed)
                            {
                                sqlConnection.Open();
                            }
                            SQAdapter.SelectCommand = sqlCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // The procedure reports through a Result column. "1" means
                                // success, and any other text is returned word for word as the
                                // failure message.
                                if (ds.Tables["Data"].Rows[0]["Result"].ToString() == "1")
                                {
                                    response.ResponseCode = "1";//success code
                                    response.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    response.ResponseCode = "200";//failure code
                                    response.ResponseDesc = ds.Tables["Data"].Rows[0]["Result"].ToString();
                                    return response;
                                }

                            }
                            else
                            {
                                response.ResponseCode = "200";//failure code
                                response.ResponseDesc = "Error";
                            }
                        }

                    }
                }


            }

            catch (Exception ex)
            {
                // Errors are logged under the tag SavePriceAdjustmentRetail rather than this
                // method's name, so log searches need that tag.
                LogError("SavePriceAdjustmentRetail", ex.Message);//save error message
                response.ResponseCode = "200";//failure code
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }
        /// <summary>
        /// Saves a whole list of retail price adjustments for one branch in a single procedure call
        /// by sending the list as one JSON string.
        /// </summary>
        public Response AddPriceAdjustmentsRetailJson(SavePriceAdjustmentsRetailList body)
        {
            Response response = new Response();// response object
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token properToken = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = properToken.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();
                    // body.list is serialized with Json.NET's default settings, so the procedure
                    // receives property names exactly as they are declared on the list's item
                    // type. Renaming those properties changes the JSON that the procedure has to
                    // parse.
                    string jsonList = JsonConvert.SerializeObject(body.list);
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand sqlCommand = new SqlCommand("spSavePriceAdjustmentsRetailJson", sqlConnection))
                        {
                            ds = new DataSet("Data");
                            sqlCommand.CommandType = CommandType.StoredProcedure;
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.AddWithValue("@Company", user.Company);
                            sqlCommand.Parameters.AddWithValue("@Branch", body.Branch);
                            // The whole list travels in the single @Data parameter; the procedure,
                            // not this method, unpacks it into rows.
                            sqlCommand.Parameters.AddWithValue("@Data", jsonList);
                            sqlCommand.Parameters.AddWithValue("@UserID", username);
                            sqlCommand.Parameters.AddWithValue("@TransDate", Convert.ToDateTime(body.TransDate));

                            sqlCommand.CommandTimeout = 600000000;
                            if (sqlConnection.State == ConnectionState.Closed)
                            {
                                sqlConnection.Open();
                            }
                            SQAdapter.SelectCommand = sqlCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // ResponseCode and ResponseDesc are copied from the procedure's
                                // row without translation. The success and failure codes for this
                                // operation are therefore whatever the procedure returns, not the
                                // fixed "1" and "200" used elsewhere.
                                response.ResponseCode = ds.Tables["Data"].Rows[0]["ResponseCode"].ToString();
                                response.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                            }
                            else
                            {
                                response.ResponseCode = "200";//failure code
                                response.ResponseDesc = "Error";
                            }
                        }
                    }
                }


            }

            catch (Exception ex)
            {
                // Errors are logged under the tag SavePriceAdjustmentsRetailJson.
                LogError("SavePriceAdjustmentsRetailJson", ex.Message);//save error message
                response.ResponseCode = "200";//failure code
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }
        /// <summary>
        /// Lists the expense accounts of the caller's company as a JSON array. Clients can use
        /// these codes as the Account value for AddPettyCashBuffer.
        /// </summary>
        public Response GetExpenseAccounts()
        {
            Response response = new Response();// response object
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token properToken = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = properToken.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();//get logged in user

                    using (SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand sqlCommand = new SqlCommand("spGetExpenseAccounts", sqlConnection))
                        {
                            ds = new DataSet("Data");
                            sqlCommand.CommandType = CommandType.StoredProcedure;
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.AddWithValue("@Company", user.Company);
                            sqlCommand.Parameters.AddWithValue("@IsOnline", true);

                            sqlCommand.CommandTimeout = 600000000;
                            if (sqlConnection.State == ConnectionState.Closed)
                            {
                                sqlConnection.Open();
                            }
                            SQAdapter.SelectCommand = sqlCommand;
                            // There is no row-count check. An empty table still serializes to "[]"
                            // and is returned with code 1.
                            SQAdapter.Fill(ds, "Data");

                            response.ResponseCode = "1";
                            response.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LogError("GetExpenseAccounts", ex.Message);//save error message
                response.ResponseCode = "200";//failure code
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }
        /// <summary>
        /// Adds an amount against an expense account to the petty cash buffer for the caller's
        /// company and user, then records an activity log entry.
        /// </summary>
        public Response AddPettyCashBuffer(AddPettyCashBufferParameters body)
        {
            Response response = new Response();// response object
            string username = "";
            // The activity log text is fixed and does not include the account or the amount.
            string Descrp= "Adding Petty Cash Buffer";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token properToken = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = properToken.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();//get logged in user
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand sqlCommand = new SqlCommand("spSavePettyCashEnteryBuffer", sqlConnection))
                        {
                            ds = new DataSet("Data");
                            sqlCommand.CommandType = CommandType.StoredProcedure;
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.AddWithValue("@Company", user.Company);
                            // The request's Account property feeds the procedure's
                            // @ExpenseAccountcode parameter.
                            sqlCommand.Parameters.AddWithValue("@ExpenseAccountcode", body.Account);
                            sqlCommand.Parameters.AddWithValue("@Amount", body.Amount);
                            // The user name resolved from the token is passed together with the
                            // company.
                            sqlCommand.Parameters.AddWithValue("@UserName", username);

                            if (sqlConnection.State == ConnectionState.Closed)
                            {
                                sqlConnection.Open();
                            }
                            SQAdapter.SelectCommand = sqlCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // The outcome is read by position from the first column of the
                                // first row. The procedure's column name does not matter, but its
                                // column order does. "1" means success, and any other value
                                // becomes the failure message.
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    response.ResponseCode = "1";//success code
                                    response.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    response.ResponseCode = "200";//failure code
                                    response.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }

                            }
                            else
                            {
                                response.ResponseCode = "200";//failure code
                                response.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LogError("AddPettyCashBuffer", ex.Message);//save error message
                response.ResponseCode = "200";//failure code
                response.ResponseDesc = ex.Message;
            }
            // The activity log is written after the try/catch, so it runs on every call whether
            // the save succeeded or failed.
            AddActivityLogByNameOnly(Descrp);
            return response;
        }
        /// <summary>
        /// Removes the caller's buffer entry for one account, using the same positional result
        /// convention as AddPettyCashBuffer.
        /// </summary>
        public Response DeletePettyCashBuffer(string Account)
        {
            Response response = new Response();// response object
            string username = "";
            string Descrp = "Reversing PettyCashBuffer Petty Cash Buffer";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token properToken = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = properToken.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();//get logged in user
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand sqlCommand = new SqlCommand("spDeletePettyCashEnteryBuffer", sqlConnection))
                        {
                            ds = new DataSet("Data");
                            sqlCommand.CommandType = CommandType.StoredProcedure;
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.AddWithValue("@Company", user.Company);
                            // Account arrives as a plain string argument rather than inside a
                            // parameter object, and it is passed through unchanged.
                            sqlCommand.Parameters.AddWithValue("@Account", Account);
                            sqlCommand.Parameters.AddWithValue("@UserName", username);

                            if (sqlConnection.State == ConnectionState.Closed)
                            {
                                sqlConnection.Open();
                            }
                            SQAdapter.SelectCommand = sqlCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // As in AddPettyCashBuffer, the first column of the first row
                                // decides the result: "1" is success, and any other value is
                                // returned as the failure text.
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    response.ResponseCode = "1";//success code
                                    response.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    response.ResponseCode = "200";//failure code
                                    response.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }

                            }
                            else
                            {
                                response.ResponseCode = "200";//failure code
                                response.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LogError("DeletePettyCashBuffer", ex.Message);//save error message
                response.ResponseCode = "200";//failure code
                response.ResponseDesc = ex.Message;
            }
            // The reversal is logged on every call, including calls that failed inside the try
            // block.
            AddActivityLogByNameOnly(Descrp);
            return response;
        }
        /// <summary>
        /// Returns the rows of the caller's petty cash buffer as a JSON array and logs the load as
        /// an activity.
        /// </summary>
        public Response GetPettyCashBuffer()
        {
            Response response = new Response();// response object
            string username = "";
            string Descrp = "Loading PettyCash Buffer";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token properToken = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = properToken.UserName;
                    }
                    User user = context.User.Where(u => u.UserName == username).SingleOrDefault();//get logged in user
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand sqlCommand = new SqlCommand("spGetPettyCashEnteryBuffer", sqlConnection))
                        {
                            ds = new DataSet("Data");
                            sqlCommand.CommandType = CommandType.StoredProcedure;
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.AddWithValue("@Company", user.Company);
                            // Both the company and the user name are passed, so the rows returned
                            // depend on which token the request carries.
                            sqlCommand.Parameters.AddWithValue("@UserName", username);

                            sqlCommand.CommandTimeout = 600000000;
                            if (sqlConnection.State == ConnectionState.Closed)
                            {
                                sqlConnection.Open();
                            }
                            SQAdapter.SelectCommand = sqlCommand;
                            // No row-count check follows the fill. An empty buffer serializes to
                            // "[]" and still returns code 1.
                            SQAdapter.Fill(ds, "Data");

                            response.ResponseCode = "1";
                            response.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LogError("GetPettyCashBuffer", ex.Message);//save error message
                response.ResponseCode = "200";//failure code
                response.ResponseDesc = ex.Message;
            }
            // Every load writes an activity log entry, including loads that failed and returned
            // code 200.
            AddActivityLogByNameOnly(Descrp);
            return response;
        }

    }
}
