/*
 * Serves the sales operations: looking up a part's prices, reading, adding and removing lines in a
 * per-user sales buffer, posting a sale, deleting a sale receipt, and adding a bank account. Each
 * method takes the caller's user name from the Token request header through the Tokens table,
 * loads that user's record for the company, then runs one stored procedure over a fresh
 * SqlConnection and fills a table named "Data" through the class-level SQAdapter. Result rows are
 * mapped onto response objects, where ResponseCode "1" marks success and "200" carries an error
 * text. Any exception inside a method's try block is logged through LogError and returned as a
 * "200" response with the exception message.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Configuration;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.ServiceModel.Web;
using System.Linq.Expressions;

namespace BradaBex
{
    public partial class Service : IService
    {

        /// <summary>
        /// Looks up the price data for one part in one branch. The company is taken from the
        /// caller's user record, not from the request body. If no row comes back the caller gets an
        /// empty response object; if any step throws, ResponseCode "200" and the error.
        /// </summary>
        public Models.ItemBasePricePerPriceBandMainwarehouseResponse GetItemBasePricePerPriceBandMainwarehouse(Models.ItemBasePricePerPriceBandMainwarehouseParameters body)
        {
            // Created before the try block so the catch can still set an error code on it. If the
            // procedure returns no row, this object is returned with its default field values.
            var response = new Models.ItemBasePricePerPriceBandMainwarehouseResponse();

            // Stays empty when the request has no Token header, and the user lookup then searches
            // for an empty user name.
            var username = "";

            try
            {
                using (AppDbContext DB = new AppDbContext())
                {
                    //get token from the incomming request, use the token to get username, 
                    //use the username to find the currrent user properties,the user login 
                    //token store in database
                    string tokenvalue = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    // A missing header skips the token lookup entirely instead of failing here.
                    if (tokenvalue != null)                        
                    {
                        // SingleOrDefault returns null for an unknown token and throws if two
                        // token rows share the same text. A null token makes the next line throw a
                        // NullReferenceException, which ends in the catch block as a "200"
                        // response.
                        var tok = DB.Tokens.Where(u => u.Text == tokenvalue).SingleOrDefault();
                        username = tok.UserName;
                    }

                    // With an empty or unmatched user name this is null unless such a row exists,
                    // and reading user.Company below then throws. A request without a valid token
                    // therefore gets the exception message, not price data.
                    var user = DB.User.Where(u => u.UserName == username).SingleOrDefault();

                    // The using block disposes the connection when the method leaves it, including
                    // when an exception is thrown.
                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (var cmd = new SqlCommand("sp_GetItemBasePricePerPriceBandMainwarehouse", con))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.CommandTimeout = 600000000;
                            // The company comes from the user record while branch and part come
                            // from the request body, and PartNumber is sent under the name
                            // @ItemCode.
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@Branch", body.Branch);
                            cmd.Parameters.AddWithValue("@ItemCode", body.PartNumber);
                            cmd.Parameters.AddWithValue("@UserName", username);
                            
                            // Opening the connection here means the adapter's Fill leaves it open
                            // rather than opening and closing it itself, and the using block
                            // closes it.
                            if (con.State == ConnectionState.Closed)
                                con.Open();
                            // SQAdapter is a class member, so its SelectCommand must be set to
                            // this command before every Fill.
                            SQAdapter.SelectCommand = cmd;
                            // The first result set lands in a table named "Data", and only that
                            // table is read below.
                            SQAdapter.Fill(ds, "Data");
                            // Only the first row is mapped, and any further rows the procedure
                            // returns are ignored.
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // Each Convert call throws on a DBNull column, and the object
                                // initializer is then never assigned. In that case the caller
                                // receives the error response of the catch block.
                                // Column names must match the procedure's result set exactly,
                                // including the spelling of Muiltiplier.
                                response = new Models.ItemBasePricePerPriceBandMainwarehouseResponse()
                                {
                                    ItemDescription = ds.Tables["Data"].Rows[0]["ItemDescription"].ToString(),
                                    BasePrice = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["BasePrice"]),
                                    ExtendedPrice = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["ExtendedPrice"]),
                                    Tax = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["Tax"]),
                                    UnitCost = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["UnitCost"]),
                                    UOM = ds.Tables["Data"].Rows[0]["UOM"].ToString(),
                                    PartNumber = ds.Tables["Data"].Rows[0]["PartNumber"].ToString(),
                                    UnitCostTax = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["UnitCostTax"]),
                                    IsTaxable = Convert.ToBoolean(ds.Tables["Data"].Rows[0]["IsTaxable"]),
                                    VATInclusive = Convert.ToBoolean(ds.Tables["Data"].Rows[0]["VATInclusive"]),
                                    VATPerc = Convert.ToSingle(ds.Tables["Data"].Rows[0]["VATPerc"]),
                                    Muiltiplier = Convert.ToSingle(ds.Tables["Data"].Rows[0]["Muiltiplier"]),
                                    BuyingTax = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["BuyingTax"]),
                                    PriceBandAQty = Convert.ToSingle(ds.Tables["Data"].Rows[0]["PriceBandAQty"]),
                                    PriceBandBQty = Convert.ToSingle(ds.Tables["Data"].Rows[0]["PriceBandBQty"]),
                                    CurrentSP = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["CurrentSP"]),
                                    WholeSalePrice = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["WholeSalePrice"]),
                                    MinDiscountQnty = Convert.ToSingle(ds.Tables["Data"].Rows[0]["MinDiscountQnty"]),
                                    WholeSale2 = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["WholeSale2"]),
                                    MinQnty2 = Convert.ToSingle(ds.Tables["Data"].Rows[0]["MinQnty2"]),
                                   LogBookTransferFee = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["LogBookTransferFee"]),
                                    IsCycleSale = Convert.ToBoolean(ds.Tables["Data"].Rows[0]["IsCycleSale"]),
                                };
                            }
                        }
                    }
                }

              
            }
            catch (Exception ex)
            {
                // Only the method name and the message are logged, not the stack trace.
                LogError("GetItemBasePricePerPriceBandMainwarehouse", ex.Message);
                // No price fields have been set by this point, so callers tell an error apart from
                // a result by ResponseCode "200".
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;

            }

            // On success this method never sets ResponseCode, so it keeps whatever default the
            // response model gives it.
            return response;


        }

        /// <summary>
        /// Returns the caller's buffered sales lines as JSON text inside ResponseDesc, using the
        /// same token-to-user lookup as the other methods.
        /// </summary>
        public Models.Response GetSalesMntBuffer()
        {
            var response = new Models.Response();

            var username = "";

            try
            {
                using (AppDbContext DB = new AppDbContext())
                {
                    //get token from the incomming request, use the token to get username, 
                    //use the username to find the currrent user properties,the user login 
                    //token store in database
                    string tokenvalue = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tokenvalue != null)
                    {
                        var tok = DB.Tokens.Where(u => u.Text == tokenvalue).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = DB.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        // Only the company and the user name are sent, so the buffer contents
                        // depend on the calling user and not on any branch or customer in a
                        // request.
                        using (var cmd = new SqlCommand("spGetSalesMntBufferMain", con))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@UserName", username);
                            cmd.CommandTimeout = 600000000;

                            if (con.State == ConnectionState.Closed)
                                con.Open();

                            // The class-level adapter is pointed at this command before filling,
                            // as in every method here.
                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");
                            // Success is reported whenever Fill completes, even when the buffer is
                            // empty.
                            response.ResponseCode = "1";
                            // Json.NET writes a DataTable as an array with one object per row
                            // keyed by column name, so a table with two rows becomes a two-element
                            // array and an empty table becomes "[]".
                            response.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("GetSalesMntBuffer", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Adds one part line to the caller's sales buffer and reports the procedure's verdict from
        /// the first column of its first row.
        /// </summary>
        public Models.Response AddSalesBuffer(Models.SaveSalesBufferParameters body)
        {

            var response = new Models.Response();

            var username = "";

            try
            {
                using (AppDbContext DB = new AppDbContext())
                {

                    string tokenvalue = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tokenvalue != null)
                    {
                        var tok = DB.Tokens.Where(u => u.Text == tokenvalue).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = DB.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (var cmd = new SqlCommand("spSaveSalesMntMainBuffer", con))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@Branch", body.Branch);
                            // Buffer lines carry part, customer, quantity, price and discount,
                            // while branch and company identify where the line belongs.
                            cmd.Parameters.AddWithValue("@PartNumber", body.PartNumber);
                            cmd.Parameters.AddWithValue("@Customer", body.Customer);
                            cmd.Parameters.AddWithValue("@Quantity", body.Quantity);
                            cmd.Parameters.AddWithValue("@SellingPrice", body.SellingPrice);
                            // The date is parsed with Convert.ToDateTime, which uses the server's
                            // current culture, and resent as a year-month-day string, so any time
                            // part is dropped. A text that cannot be parsed throws a
                            // FormatException and becomes a "200" response.
                            cmd.Parameters.AddWithValue("@TransDate", Convert.ToDateTime(body.TransDate).ToString("yyyy-MM-dd"));
                            cmd.Parameters.AddWithValue("@SpotDiscount", body.SpotDiscount);
                            // The buffer procedures receive the user name as @UserName, which
                            // keeps each user's lines apart from other users' lines.
                            cmd.Parameters.AddWithValue("@UserName", username);

                            if (con.State == ConnectionState.Closed)
                                con.Open();

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            // The first column of the first row is the verdict: the text "1" means
                            // success, and any other value, such as "0" or a message, is passed to
                            // the caller as ResponseDesc with code "200".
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
                            else
                            {
                                // A procedure that returns no rows at all gets the generic text
                                // "Error" instead of a message.
                                response.ResponseCode = "200";
                                response.ResponseDesc = "Error";
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from this method are logged under the name "SaveSalesBuffer", not the
                // method's own name.
                LogError("SaveSalesBuffer", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }

        /// <summary>
        /// Posts a sale from header data: customer, payment, vehicle and cycle-sale details. The
        /// parameters carry no item lines, and the response returns the new document number on
        /// success.
        /// </summary>
        public Models.SalesResponse AddSales(Models.SaveSalesParameters body)
        {
            var response = new Models.SalesResponse();
            var username = "";

            try
            {
                using (AppDbContext DB = new AppDbContext())
                {
                    // Get username from token
                    string tokenvalue = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tokenvalue != null)
                    {
                        var tok = DB.Tokens.Where(u => u.Text == tokenvalue).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = DB.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        // The procedure name differs from the buffer insert only by the missing
                        // Buffer suffix.
                        using (var cmd = new SqlCommand("spSaveSalesMntMain", con))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@Branch", body.Branch);
                            cmd.Parameters.AddWithValue("@Customer", body.Customer);
                            cmd.Parameters.AddWithValue("@RefNo", body.RefNo);
                            // TransDate is cut to a year-month-day string as in AddSalesBuffer,
                            // while InvoiceDueDate below is passed on exactly as it arrives.
                            cmd.Parameters.AddWithValue("@TransDate", Convert.ToDateTime(body.TransDate).ToString("yyyy-MM-dd"));
                            cmd.Parameters.AddWithValue("@PaidAmount", body.PaidAmount);
                            cmd.Parameters.AddWithValue("@PaymentMode", body.PaymentMode);
                            cmd.Parameters.AddWithValue("@BankAccount", body.BankAccount);
                            // IsCreditSale and the paid, cash and payment-mode values are all sent
                            // together, so any check on them is left to the procedure.
                            cmd.Parameters.AddWithValue("@IsCreditSale", body.IsCreditSale);
                            cmd.Parameters.AddWithValue("@SpotDiscount", body.SpotDiscount);
                            cmd.Parameters.AddWithValue("@CashAmount", body.CashAmount);
                            cmd.Parameters.AddWithValue("@InvoiceDueDate", body.InvoiceDueDate);
                            cmd.Parameters.AddWithValue("@MYear", body.MYear);
                            cmd.Parameters.AddWithValue("@Make", body.Make);
                            cmd.Parameters.AddWithValue("@ChasisNo", body.ChasisNo);
                            cmd.Parameters.AddWithValue("@OdometerReading", body.OdometerReading);
                            cmd.Parameters.AddWithValue("@RegistrationNo", body.RegistrationNo);
                            cmd.Parameters.AddWithValue("@Color", body.Color);
                            cmd.Parameters.AddWithValue("@EngineNo", body.EngineNo);
                            cmd.Parameters.AddWithValue("@Model", body.Model);


                            // Cycle Sale Info
                            cmd.Parameters.AddWithValue("@CycleCustomer", body.CycleCustomer);
                            // The cycle-sale fields are sent on every call, including sales that
                            // are not cycle sales, with whatever values the body holds.
                            cmd.Parameters.AddWithValue("@CycleCustomerID", body.CycleCustomerID);
                            cmd.Parameters.AddWithValue("@CycleCustomerPinNo", body.CycleCustomerPinNo);
                            cmd.Parameters.AddWithValue("@CycleCustomerTelNo", body.CycleCustomerTelNo);
                            cmd.Parameters.AddWithValue("@PhysicalAddress", body.PhysicalAddress);
                            cmd.Parameters.AddWithValue("@LogBkTranferFee", body.LogBkTranferFee);
                            cmd.Parameters.AddWithValue("@ServiceFee", body.ServiceFee);


                            // The same user name goes to @UserID here, while the buffer procedures
                            // take it as @UserName.
                            cmd.Parameters.AddWithValue("@UserID", username);
                            // Environment.MachineName is the name of the server running this
                            // service, not of the client device that sent the request.
                            cmd.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            // An empty Financier becomes null, and SqlClient treats a parameter
                            // whose value is null as not supplied, so the procedure's own handling
                            // of a missing @Financier applies.
                            cmd.Parameters.AddWithValue("@Financier", string.IsNullOrEmpty(body.Financier) ? null : body.Financier);

                            // DateDone keeps its full date and time, unlike TransDate, which is
                            // cut to the date.
                            cmd.Parameters.AddWithValue("@DateDone", Convert.ToDateTime(body.DateDone));



                            if (con.State == ConnectionState.Closed)
                                con.Open();

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            // If no row comes back, the caller gets code "200" with the text
                            // "Error", the same as in the buffer methods.
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // This procedure's verdict is read from a column named Result
                                // rather than from column 0, and success also needs the DocNo and
                                // IsCycleSale columns in the same row.
                                if (ds.Tables["Data"].Rows[0]["Result"].ToString() == "1")
                                {
                                    response.ResponseCode = "1";
                                    response.ResponseDesc = SuccessMessage;
                                    response.DocNo = ds.Tables["Data"].Rows[0]["DocNo"].ToString();
                                    // If this conversion throws, for example on a DBNull value,
                                    // the catch block returns this same object, so DocNo stays
                                    // filled while ResponseCode becomes "200".
                                    response.IsCycleSale = Convert.ToBoolean(ds.Tables["Data"].Rows[0]["IsCycleSale"]); 
                                }
                                else
                                {
                                    response.ResponseCode = "200";
                                    response.ResponseDesc = ds.Tables["Data"].Rows[0]["Result"].ToString();
                                }
                            }
                            else
                            {
                                response.ResponseCode = "200";
                                response.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from this method are logged under the name "SaveSales".
                LogError("SaveSales", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }

        /// <summary>
        /// Removes one line from the caller's sales buffer, found by company, part number, unit of
        /// measure and user name; no branch or customer is sent.
        /// </summary>
        public Models.Response DeleteSalesBuffer(Models.DeleteSalesBufferParameters body) {

            var response = new Models.Response();

            var username = "";

            try
            {
                using (AppDbContext DB = new AppDbContext())
                {

                    string tokenvalue = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tokenvalue != null)
                    {
                        var tok = DB.Tokens.Where(u => u.Text == tokenvalue).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = DB.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (var cmd = new SqlCommand("spDeleteSalesMntBufferMainBuffer", con))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@PartNumber", body.PartNumber);
                            // UOM is part of the key, so the same part in two units counts as two
                            // buffer lines that are removed separately.
                            cmd.Parameters.AddWithValue("@UOM", body.UOM);
                            cmd.Parameters.AddWithValue("@UserName", username);

                            if (con.State == ConnectionState.Closed)
                                con.Open();

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // Same verdict rule as the other write methods: the text "1" in
                                // the first column is success, and anything else becomes the error
                                // text.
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
                            else
                            {
                                // A procedure that returns no rows is reported with the generic
                                // text "Error".
                                response.ResponseCode = "200";
                                response.ResponseDesc = "Error";
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log name here matches the method name.
                LogError("DeleteSalesBuffer", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }

        /// <summary>
        /// Deletes a sale receipt by branch and OrderNo within the caller's company, recording the
        /// user and the server's machine name.
        /// </summary>
        public Models.Response DeleteSales(Models.DeleteSalesParameters body)
        {
            var response = new Models.Response();

            var username = "";

            try
            {
                using (AppDbContext DB = new AppDbContext())
                {

                    string tokenvalue = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tokenvalue != null)
                    {
                        var tok = DB.Tokens.Where(u => u.Text == tokenvalue).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = DB.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (var cmd = new SqlCommand("sp_DeleteSaleReceipt", con))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@Branch", body.Branch);
                            // OrderNo is the only document key sent, so the receipt is picked by
                            // company, branch and this number.
                            cmd.Parameters.AddWithValue("@OrderNo", body.OrderNo);
                            // The user name and workstation go under the same parameter names
                            // AddSales uses.
                            cmd.Parameters.AddWithValue("@UserID", username);
                            cmd.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (con.State == ConnectionState.Closed)
                                con.Open();

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // The verdict is read from the first column of the first row, and
                                // a value other than "1" is returned to the caller as the error
                                // text.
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
                            else
                            {
                                response.ResponseCode = "200";
                                response.ResponseDesc = "Error";
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, with the method name as the label.
                LogError("DeleteSales", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }

        /// <summary>
        /// Saves a bank account for the caller's company. The branch comes from the user record, so
        /// the request body cannot pick another branch.
        /// </summary>
        public Models.Response AddBankAccount(Models.AddBankAccountParameters body)
        {

            var response = new Models.Response();

            var username = "";

            try
            {
                using (AppDbContext DB = new AppDbContext())
                {

                    string tokenvalue = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tokenvalue != null)
                    {
                        var tok = DB.Tokens.Where(u => u.Text == tokenvalue).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = DB.User.Where(u => u.UserName == username).SingleOrDefault();

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (var cmd = new SqlCommand("sp_REBSaveBankAccount", con))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            // user.Branch is used here, whereas the sales methods take the branch
                            // from the request body.
                            cmd.Parameters.AddWithValue("@Branch", user.Branch);
                            cmd.Parameters.AddWithValue("@BankCode", body.BankCode);
                            cmd.Parameters.AddWithValue("@AccNumber", body.AccNumber);
                            // The body's AccountName is stored through the @Narration parameter.
                            cmd.Parameters.AddWithValue("@Narration", body.AccountName);
                            cmd.Parameters.AddWithValue("@UserID", username);
                            // As in AddSales and DeleteSales, this records the server's machine
                            // name, not the caller's.
                            cmd.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (con.State == ConnectionState.Closed)
                                con.Open();

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // Same verdict rule as the other write methods: the text "1" is
                                // success and anything else is passed back as ResponseDesc with
                                // code "200".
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
                            else
                            {
                                // No rows from the procedure gives the generic "Error" text.
                                response.ResponseCode = "200";
                                response.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under "AddBankAccount", and the exception message is what the
                // caller sees.
                LogError("AddBankAccount", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }

  

    }

}
