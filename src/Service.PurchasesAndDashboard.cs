/*
 * Exposes purchase-receipt and dashboard service operations. Each one reads the caller from the
 * request's Token header, sends parameters to a SQL Server stored procedure over a new connection
 * built from the conStr connection string, and turns the first returned row into a response
 * object. The purchase methods map the token to a user record through AppDbContext and send that
 * user's Company along with the body values. The dashboard methods instead take company and user
 * name from the body and require CallerIs to confirm that the token belongs to them. Rows are
 * loaded through the class members ds and SQAdapter, which each method reassigns or repoints
 * before filling. Failures are caught, logged through LogError and reported as ResponseCode "200"
 * with the exception message, while "1" marks success; DashboardSalesChart also calls GetDashboard
 * to embed the weekly figures in its chart response.
 */
using BradaBex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using RestSharp;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Security.Cryptography;
using Jose;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BradaBex
{
    public partial class Service : IService
    {
        #region "Purchases"

        /// <summary>
        /// Stages one line of a purchase receipt by calling sp_SavePurchaseReceiptBufferV3 with the
        /// item, quantity, cost, discount and VAT fields from the body, plus the token owner's
        /// company and user name. The Results column of the procedure's first row decides the
        /// answer: "1" gives ResponseCode "1" with SuccessMessage, and any other text is passed
        /// back word for word under code "200". An empty result set gives "200" with the fixed text
        /// Error.
        /// </summary>
        public Response SavePurchaseReceiptBuffer(SavePurchasesBufferParameters body)
        {
            // Created before the try block so the catch block can fill in and return this same
            // object.
            Response result = new Response();
            // Stays empty when the request has no Token header, so the user lookup below then
            // searches for a blank user name.
            string username = "";

            try
            {
                using (var context = new AppDbContext())
                {
                    // The caller is identified only by this custom header; nothing in the body
                    // names the user for the purchase methods.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];

                    if (token != null)
                    {
                        // SingleOrDefault throws when two token rows share this text and returns
                        // null for an unknown token; in both cases the call ends in the catch
                        // block, which reports the exception message.
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }

                    // The user row is the only source of Company here, because the body carries no
                    // company. A request therefore writes into the company of whoever owns the
                    // token. If no user has this name, reading user.Company throws and the catch
                    // block answers.
                    var user = context.User
                     .Where(u => u.UserName == username).SingleOrDefault();

                    //Run Procedure
                    using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    using (SqlCommand command = new SqlCommand("sp_SavePurchaseReceiptBufferV3", connection))
                    {
                        // ds is a class member rather than a local, and it is replaced here so
                        // that tables from an earlier call cannot mix with this call's Data table.
                        ds = new DataSet("Data");
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@Company", user.Company);
                        command.Parameters.AddWithValue("@Branch", body.Branch);
                        command.Parameters.AddWithValue("@OrderNo", body.OrderNo);
                        command.Parameters.AddWithValue("@BatchNo", body.OrderNo);
                        command.Parameters.AddWithValue("@ItemCode", body.ItemCode);
                        command.Parameters.AddWithValue("@Quantity", body.Quantity);
                        command.Parameters.AddWithValue("@Amount", body.Amount);
                        command.Parameters.AddWithValue("@TransDate", body.TransDate);
                        command.Parameters.AddWithValue("@Supplier", body.Supplier);
                        command.Parameters.AddWithValue("@UnitCost", body.UnitCost);
                        command.Parameters.AddWithValue("@DiscountType", body.DiscountType);
                        command.Parameters.AddWithValue("@Discount", body.Discount);
                        command.Parameters.AddWithValue("@SpotDiscount", body.SpotDiscount);
                        command.Parameters.AddWithValue("@SixteenVATPerc", body.SixteenVATPerc);
                        command.Parameters.AddWithValue("@FourteenVATPer", body.FourteenVATPer);
                        command.Parameters.AddWithValue("@ZeroVATPer", body.ZeroVATPer);
                        // UserID is the name resolved from the token, never a value taken from the
                        // body.
                        command.Parameters.AddWithValue("@UserID", username);
                        // MachineName is the name of the machine running this service, so every
                        // saved line records the server rather than the client's workstation.
                        command.Parameters.AddWithValue("@WorkStation", System.Environment.MachineName);

                        // A connection just created by the using statement is always Closed at
                        // this point, so Open always runs. Opening it before Fill makes the
                        // adapter leave it open, and the using block disposes it afterwards.
                        if (connection.State == System.Data.ConnectionState.Closed)
                        {
                            connection.Open();
                        }


                        // SQAdapter is a shared member, so it is pointed at this call's command
                        // every time before Fill runs the procedure and loads its rows into a
                        // table named Data.
                        SQAdapter.SelectCommand = command;
                        SQAdapter.Fill(ds, "Data");

                        // An empty result set means the procedure reported nothing, and that
                        // counts as a failure with the fixed text Error.
                        if (ds.Tables["Data"].Rows.Count > 0)//INSERTED
                        {
                            // Results is compared as text after ToString, so a status of 1 matches
                            // whether the procedure returns it as a number or as a string.
                            if (ds.Tables["Data"].Rows[0]["Results"].ToString() == "1")
                            {
                                result.ResponseCode = "1";
                                result.ResponseDesc = SuccessMessage;
                            }
                            else
                            {
                                // "200" is the failure code throughout this service. The
                                // procedure's own Results text becomes the description shown to
                                // the caller, e.g. a message explaining why the line was refused.
                                result.ResponseCode = "200";
                                result.ResponseDesc = ds.Tables["Data"].Rows[0]["Results"].ToString();
                            }
                        }
                        else
                        {
                            result.ResponseCode = "200";
                            result.ResponseDesc = "Error";
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and returned to the caller; the stack trace
                // is not kept.
                this.LogError("SavePurchaseReceiptBuffer", ex.Message);
                result.ResponseCode = "200";
                result.ResponseDesc = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Reads back the staged lines of one order through spGetPurchaseReceiptBuffer, limited to
        /// the token owner's company and user name, and maps each row to a PurchasesBufferList. An
        /// order with no staged lines gives an empty list. Any exception, including a null in a
        /// numeric column, gives null, so callers must treat null and empty as different outcomes.
        /// </summary>
        public List<PurchasesBufferList> LoadPurchaseReceiptBuffer(string Id)
        {
            List<PurchasesBufferList> result = new List<PurchasesBufferList>();
            // Empty when no Token header is sent, exactly as in SavePurchaseReceiptBuffer.
            string username = "";

            try
            {
                using (var context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];

                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        // An unknown token leaves tok null here, which ends the call in the catch
                        // block and returns null.
                        username = tok.UserName;
                    }

                    var user = context.User
                     .Where(u => u.UserName == username).SingleOrDefault();

                    //Run Procedure
                    using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    using (SqlCommand command = new SqlCommand("spGetPurchaseReceiptBuffer", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Clear();
                        // Company and UserID come from the token, and Id is sent as the order
                        // number, so the procedure receives this caller's identity together with
                        // the requested order.
                        command.Parameters.AddWithValue("@Company", user.Company);
                        command.Parameters.AddWithValue("@OrderNo", Id);
                        command.Parameters.AddWithValue("@UserID", username);
                        // CommandTimeout is measured in seconds. Of the calls here, only this read
                        // and the two dashboard queries set it; the saves and the delete keep the
                        // default.
                        command.CommandTimeout = 600000000;

                        if (connection.State == System.Data.ConnectionState.Closed)
                        {
                            connection.Open();
                        }


                        // ExecuteReader streams the rows one at a time instead of filling a
                        // DataSet, so this method never touches the shared ds or SQAdapter
                        // members.
                        SqlDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            // Each column is read by name. Convert.ToSingle and Convert.ToDecimal
                            // throw on DBNull, so a single null numeric value in any row makes the
                            // whole call return null. Quantity and Discount become float, while
                            // the money columns stay decimal.
                            PurchasesBufferList purchase = new PurchasesBufferList()
                            {
                                PartNumber = dr["PartNumber"].ToString(),
                                ItemDescription = dr["ItemDescription"].ToString(),
                                Quantity = Convert.ToSingle(dr["Quantity"]),
                                UnitCost = Convert.ToDecimal(dr["UnitCost"]),
                                UOM = dr["UOM"].ToString(),
                                Discount = Convert.ToSingle(dr["Discount"]),
                                DiscountType = dr["DiscountType"].ToString(),
                                DiscountAmount = Convert.ToDecimal(dr["DiscountAmount"]),
                                ExtendedCost = Convert.ToDecimal(dr["ExtendedCost"]),
                                NetCost = Convert.ToDecimal(dr["NetCost"]),
                                SpotDiscount = Convert.ToDecimal(dr["SpotDiscount"]),
                                TotalCost = Convert.ToDecimal(dr["TotalCost"]),
                                TotalTax = Convert.ToDecimal(dr["TotalTax"]),
                                OrderNo = dr["OrderNo"].ToString()
                            };
                            // Rows are added in the order the procedure returns them; no sorting
                            // or de-duplication happens here.
                            result.Add(purchase);
                        }
                    }
                }
                // Returned after the using blocks have disposed the connection; the list holds
                // fully built objects, so nothing depends on the reader afterwards.
                return result;
            }
            catch (Exception ex)
            {
                this.LogError("LoadPurchaseReceiptBuffer", ex.Message);
                // Returns null here, unlike the Response-returning methods, which report their
                // failures inside a response object.
                return null;
            }
        }

        /// <summary>
        /// Removes one staged line, identified by order number, item code and unit of measure,
        /// through spDeletePurchaseReceiptBuffer within the token owner's company. The first column
        /// of the first returned row decides the answer: "1" means success, and any other value
        /// becomes the description under code "200".
        /// </summary>
        public Response DeletePurchaseReceiptBuffer(DeletePurchaseReceiptBufferParameters body)
        {
            Response result = new Response();
            // Empty when the Token header is missing, exactly as in the other purchase methods.
            string username = "";

            try
            {
                using (var context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];

                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tok.UserName;
                    }

                    var user = context.User
                     .Where(u => u.UserName == username).SingleOrDefault();

                    //Run Procedure
                    using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    using (SqlCommand command = new SqlCommand("spDeletePurchaseReceiptBuffer", connection))
                    {
                        // Replaced for the same reason as in SavePurchaseReceiptBuffer: ds is
                        // shared across calls.
                        ds = new DataSet("Data");
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Clear();
                        // Company again comes from the token's user row, so a delete only names
                        // lines through the caller's own company.
                        command.Parameters.AddWithValue("@Company", user.Company);
                        command.Parameters.AddWithValue("@OrderNo", body.OrderNo);
                        command.Parameters.AddWithValue("@ItemCode", body.ItemCode);
                        command.Parameters.AddWithValue("@UOM", body.UOM);
                        command.Parameters.AddWithValue("@UserID", username);

                        if (connection.State == System.Data.ConnectionState.Closed)
                        {
                            connection.Open();
                        }


                        // The shared adapter is repointed to this delete command before Fill runs
                        // it and collects whatever rows the procedure returns.
                        SQAdapter.SelectCommand = command;
                        SQAdapter.Fill(ds, "Data");


                        if (ds.Tables["Data"].Rows.Count > 0)
                        {
                            // Reads the status by column position rather than by name, so the
                            // procedure's first column carries it whatever it is called. For
                            // example, a first cell of 1 gives ResponseCode "1" and
                            // SuccessMessage.
                            if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                            {
                                result.ResponseCode = "1";
                                result.ResponseDesc = SuccessMessage;
                            }
                            else
                            {
                                result.ResponseCode = "200";
                                // Any other first-cell value, such as an explanatory message, is
                                // passed to the caller unchanged under code "200".
                                result.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                            }
                        }
                        else
                        {
                            result.ResponseCode = "200";
                            result.ResponseDesc = "Error";
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Logs the message under this method's name, then reports it in the response, just
                // like the save methods do.
                this.LogError("DeletePurchaseReceiptBuffer", ex.Message);
                result.ResponseCode = "200";
                result.ResponseDesc = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Saves a purchase receipt header through sp_SavePurchaseReceipt. It sends the branch,
        /// order number, cash flag and dates from the body, together with the token owner's company
        /// and user name, and reads the Results column of the first row the same way
        /// SavePurchaseReceiptBuffer does.
        /// </summary>
        public Response SavePurchaseReceipt(SavePurchasesParameters body)
        {
            Response result = new Response();
            string username = "";

            try
            {
                using (var context = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];

                    if (token != null)
                    {
                        var tok = context.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        // Sets the user name that later feeds both the user lookup and the @UserID
                        // parameter.
                        username = tok.UserName;
                    }

                    var user = context.User
                     .Where(u => u.UserName == username).SingleOrDefault();

                    //Run Procedure
                    using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    using (SqlCommand command = new SqlCommand("sp_SavePurchaseReceipt", connection))
                    {
                        // Replaced so that this call's Data table starts empty, because ds is
                        // shared with the other methods.
                        ds = new DataSet("Data");
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@Company", user.Company);
                        command.Parameters.AddWithValue("@Branch", body.Branch);
                        command.Parameters.AddWithValue("@OrderNo", body.OrderNo);
                        // IsCash is passed straight through from the body; this method applies no
                        // cash-specific logic of its own.
                        command.Parameters.AddWithValue("@IsCash", body.IsCash);
                        command.Parameters.AddWithValue("@TransDate", body.TransDate);
                        // TransportationFee is always sent as 0 and InvoiceDueDate is always the
                        // transaction date; neither value comes from its own body field.
                        command.Parameters.AddWithValue("@TransportationFee", 0);
                        command.Parameters.AddWithValue("@InvoiceDueDate", body.TransDate);
                        command.Parameters.AddWithValue("@UserID", username);
                        command.Parameters.AddWithValue("@WorkStation", System.Environment.MachineName);
                        // DateDone goes through Convert.ToDateTime, while TransDate is passed as
                        // it arrives. A DateDone value that cannot be converted throws, and the
                        // catch block reports the message.
                        command.Parameters.AddWithValue("@DateDone", Convert.ToDateTime(body.DateDone));
                        
                        if (connection.State == System.Data.ConnectionState.Closed)
                        {
                            connection.Open();
                        }

                        SQAdapter.SelectCommand = command;
                        SQAdapter.Fill(ds, "Data");

                        if (ds.Tables["Data"].Rows.Count > 0)//INSERTED
                        {
                            // Same status rule as the buffer save: only the text "1" counts as
                            // success.
                            if (ds.Tables["Data"].Rows[0]["Results"].ToString() == "1")
                            {
                                result.ResponseCode = "1";
                                result.ResponseDesc = SuccessMessage;
                            }
                            else
                            {
                                result.ResponseCode = "200";
                                result.ResponseDesc = ds.Tables["Data"].Rows[0]["Results"].ToString();
                            }
                        }
                        else
                        {
                            result.ResponseCode = "200";
                            result.ResponseDesc = "Error";
                        }
                    }
                }
                // The return comes after the context is disposed; the success path and the failure
                // path both hand back the same result object.
                return result;
            }
            catch (Exception ex)
            {
                this.LogError("SavePurchaseReceipt", ex.Message);
                // Every failure, including a failed date conversion or a missing user, is reported
                // as code "200" with the exception text.
                result.ResponseCode = "200";
                result.ResponseDesc = ex.Message;
                return result;
            }
        }

        #region Dashboard

        // Whether the Token header names the user, of the company, that a dashboard request asks for.
        bool CallerIs(string company, string userName)
        {
            // Opens its own context, so callers need no context of their own to run the check. Any
            // broken link returns false: no Token header, no token row, or no user behind the
            // token. Names compare without regard to case, so a token owned by USER1 of company
            // ABC passes for body values user1 and abc.
            using (var context = new AppDbContext())
            {
                string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                // FirstOrDefault takes the first matching token instead of throwing on repeated
                // text, unlike the SingleOrDefault lookups in the purchase methods.
                var caller = token == null ? null : context.Tokens.Where(u => u.Text == token).FirstOrDefault();
                var user = caller == null ? null : context.User.Where(u => u.UserName == caller.UserName).FirstOrDefault();
                // Both the company and the user name must match; a token from another user of the
                // same company is refused.
                return user != null && string.Equals(user.Company, company, StringComparison.OrdinalIgnoreCase) && string.Equals(user.UserName, userName, StringComparison.OrdinalIgnoreCase);
            }
        }


        /// <summary>
        /// Returns the headline figures (sales, previous sales, inventory value, expenses and user
        /// group) from spGetDashboard for the company, frequency and date given in the body.
        /// CallerIs must first confirm that the token belongs to that company and user. Because the
        /// company and user come from the body rather than from the token, this check is what ties
        /// them to the caller.
        /// </summary>
        public DashboardList GetDashboard(DashboardParameters body)
        {
            DashboardList result = new DashboardList();

            try
            {
                using (var context = new AppDbContext())
                {
                    // Throwing here routes the refusal through the catch block, which returns code
                    // "200" with UnAuthorized as the description.
                    if (!CallerIs(body.Company, body.UserName))
                    {
                        throw new ArgumentException("UnAuthorized");
                    }

                    //Run Procedure
                    using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    using (SqlCommand command = new SqlCommand("spGetDashboard", connection))
                    {
                        ds = new DataSet("Data");
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@Company", body.Company);
                        command.Parameters.AddWithValue("@Frequency", body.Frequency);
                        // TransDate arrives as a string and is parsed under the server's current
                        // culture. DashboardSalesChart builds it with DateTime.ToString on the
                        // same server, so that string parses back.
                        command.Parameters.AddWithValue("@TransDate", Convert.ToDateTime(body.TransDate));
                        // The user name from the body is sent as UserID; CallerIs has already
                        // matched it against the token owner.
                        command.Parameters.AddWithValue("@UserID", body.UserName);
                        command.CommandTimeout = 600000000;

                        if (connection.State == System.Data.ConnectionState.Closed)
                        {
                            connection.Open();
                        }

                        SQAdapter.SelectCommand = command;
                        // Fills the shared ds through the shared adapter, so DashboardSalesChart
                        // must replace ds again after calling this method.
                        SQAdapter.Fill(ds, "Data");

                        if (ds.Tables["Data"].Rows.Count > 0)
                        {
                            // This procedure returns its own ResponseCode and ResponseDesc columns
                            // next to the figures, so the status is read from ResponseCode rather
                            // than from a Results column.
                            if (ds.Tables["Data"].Rows[0]["ResponseCode"].ToString() == "1")
                            {
                                // A new object replaces result, and every figure is carried as
                                // text exactly as ToString renders the column value, so formatting
                                // follows the database type and the server culture.
                                result = new DashboardList()
                                {
                                    ResponseCode = "1",
                                    ResponseDesc = SuccessMessage,
                                    Sales = ds.Tables["Data"].Rows[0]["Sales"].ToString(),
                                    SalesPrev = ds.Tables["Data"].Rows[0]["SalesPrev"].ToString(),
                                    InventoryValue = ds.Tables["Data"].Rows[0]["InventoryValue"].ToString(),
                                    Expenses = ds.Tables["Data"].Rows[0]["Expenses"].ToString(),
                                    UserGroup = ds.Tables["Data"].Rows[0]["UserGroup"].ToString()
                                };
                            }
                            else
                            {
                                result.ResponseCode = "200";
                                // The procedure's own description is passed through when its
                                // ResponseCode is anything other than 1.
                                result.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                            }
                        }
                        else
                        {
                            result.ResponseCode = "200";
                            // An empty result set is reported with the fixed text Error.
                            result.ResponseDesc = "Error";
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                this.LogError("GetDashboard", ex.Message);
                result.ResponseCode = "200";
                // Covers both the UnAuthorized refusal and any database or parsing failure; only
                // the message reaches the caller.
                result.ResponseDesc = ex.Message;
                return result;
            }
        }
        /// <summary>
        /// Builds a twelve-month bar chart that compares a year's sales with the previous year's,
        /// and attaches the weekly dashboard figures to it. Each month becomes one
        /// dashboardSalesChartList, named by its short label and holding two seriessales entries:
        /// the current year first, then the previous year. The Branch, AllBranches and Year values
        /// from the body go only to the chart procedure.
        /// </summary>
        public dashboardSalesResponse DashboardSalesChart(DashboardSalesChartParameters body)
        {
            dashboardSalesResponse result = new dashboardSalesResponse();
            List<dashboardSalesChartList> dashboardSalesChartLists = new List<dashboardSalesChartList>();

            // Labels for the two series; for Year 2024 they read Sales for Year 2024 and Sales for
            // Year 2023.
            string str_SalesForYear = "Sales for Year " + body.Year.ToString();
            string str_SalesForPrevYear = "Sales for Year " + (body.Year - 1).ToString();

            // The monthly totals start at zero, but they are only used after the procedure returns
            // a row, so these defaults never reach the response.
            decimal dec_JanTotal = 0.00M;
            decimal dec_JanTotalPrev = 0.00M;
            decimal dec_FebTotal = 0.00M;
            decimal dec_FebTotalPrev = 0.00M;
            decimal dec_MarTotal = 0.00M;
            decimal dec_MarTotalPrev = 0.00M;
            decimal dec_AprTotal = 0.00M;
            decimal dec_AprTotalPrev = 0.00M;
            decimal dec_MayTotal = 0.00M;
            decimal dec_MayTotalPrev = 0.00M;
            decimal dec_JunTotal = 0.00M;
            decimal dec_JunTotalPrev = 0.00M;
            decimal dec_JulTotal = 0.00M;
            decimal dec_JulTotalPrev = 0.00M;
            decimal dec_AugTotal = 0.00M;
            decimal dec_AugTotalPrev = 0.00M;
            decimal dec_SeptTotal = 0.00M;
            decimal dec_SeptTotalPrev = 0.00M;
            decimal dec_OctTotal = 0.00M;
            decimal dec_OctTotalPrev = 0.00M;
            decimal dec_NovTotal = 0.00M;
            decimal dec_NovTotalPrev = 0.00M;
            decimal dec_DecTotal = 0.00M;
            decimal dec_DecTotalPrev = 0.00M;

            // Takes the current server time and converts it from the local zone to the zone named
            // by GlobalMethod.timezone, so the weekly figures are requested for the date in that
            // zone.
            DateTime datetime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

            try
            {
                // Checked once before GetDashboard, which then repeats the same check on the same
                // token and body values.
                if (!CallerIs(body.Company, body.UserName))
                {
                    throw new ArgumentException("UnAuthorized");
                }

                // Always asks for the weekly frequency as of the converted current time; the
                // body's own date fields play no part in this request.
                DashboardParameters dashboardParametersSales = new DashboardParameters()
                {
                    Company = body.Company,
                    Frequency = "Weekly",
                    TransDate = datetime.ToString(),
                    UserName =body.UserName
                };

                // GetDashboard catches its own failures and returns a DashboardList with code
                // "200", so a failure in the weekly figures does not stop the chart; it appears
                // inside dashboardWeeklySales instead. GetDashboard also reassigns the shared ds
                // and SQAdapter, which is why ds is replaced again just below before the chart
                // query.
                DashboardList dashboardSalesWeeks = GetDashboard(dashboardParametersSales);
                

                using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                using (SqlCommand command = new SqlCommand("spGetDashBoardSalesBarGraph", connection))
                {
                    // This must come after GetDashboard returns, otherwise the weekly query's Data
                    // table would be the one read below.
                    ds = new DataSet("Data");
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@Company", body.Company);
                    command.Parameters.AddWithValue("@Branch", body.Branch);
                    command.Parameters.AddWithValue("@AllBranches", body.AllBranches);
                    command.Parameters.AddWithValue("@Year", body.Year);
                    command.Parameters.AddWithValue("@UserID", body.UserName);
                    // Uses the same long timeout as GetDashboard, in seconds.
                    command.CommandTimeout = 600000000;

                    if (connection.State == System.Data.ConnectionState.Closed)
                    {
                        connection.Open();
                    }

                    SQAdapter.SelectCommand = command;
                    SQAdapter.Fill(ds, "Data");
                    // With no rows, nothing below runs and result stays the object created at the
                    // top of the method, whose ResponseCode and ResponseDesc were never set.
                    if(ds.Tables["Data"].Rows.Count>0)
                    {
                        // Each month reads a pair of columns from the first row, named like
                        // JanTotal and JanTotalPrev. Convert.ToDecimal throws on DBNull, so one
                        // null total sends the whole call to the catch block.
                        dec_JanTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["JanTotal"]);
                        dec_JanTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["JanTotalPrev"]);
                        dec_FebTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["FebTotal"]);
                        dec_FebTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["FebTotalPrev"]);
                        dec_MarTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["MarTotal"]);
                        dec_MarTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["MarTotalPrev"]);
                        dec_AprTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["AprTotal"]);
                        dec_AprTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["AprTotalPrev"]);
                        dec_MayTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["MayTotal"]);
                        dec_MayTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["MayTotalPrev"]);
                        dec_JunTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["JunTotal"]);
                        dec_JunTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["JunTotalPrev"]);
                        dec_JulTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["JulTotal"]);
                        dec_JulTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["JulTotalPrev"]);
                        dec_AugTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["AugTotal"]);
                        dec_AugTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["AugTotalPrev"]); 
                        dec_SeptTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["SeptTotal"]);
                        dec_SeptTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["SeptTotalPrev"]); 
                        dec_OctTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["OctTotal"]);
                        dec_OctTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["OctTotalPrev"]); 
                        dec_NovTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["NovTotal"]);
                        dec_NovTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["NovTotalPrev"]);
                        dec_DecTotal = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["DecTotal"]);
                        dec_DecTotalPrev = Convert.ToDecimal(ds.Tables["Data"].Rows[0]["DecTotalPrev"]); 


                        // Janaury
                        dashboardSalesChartList dataJan = new dashboardSalesChartList();
                        // The current-year entry always goes first, so every month's series reads
                        // in the same order, e.g. Jan holds the 2024 total followed by the 2023
                        // total.
                        seriessales dataCurJan = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_JanTotal
                        };

                        seriessales dataPrevJan = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_JanTotalPrev
                        };

                        // Each month's label is a fixed short name that the chart shows as its
                        // category.
                        dataJan.name = "Jan";
                        List<seriessales> seriessalesJan = new List<seriessales>();
                        seriessalesJan.Add(dataCurJan);
                        seriessalesJan.Add(dataPrevJan);
                        dataJan.series = seriessalesJan;

                        // Months are appended in calendar order, so list index 0 is Jan and index
                        // 11 is Dec.
                        dashboardSalesChartLists.Add(dataJan);
                        // End Janary

                        //Feb

                        dashboardSalesChartList dataFeb = new dashboardSalesChartList();
                        seriessales dataCurFeb = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_FebTotal
                        };

                        seriessales dataPrevFeb = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_FebTotalPrev
                        };

                        dataFeb.name = "Feb";
                        List<seriessales> seriessalesFeb = new List<seriessales>();
                        seriessalesFeb.Add(dataCurFeb);
                        seriessalesFeb.Add(dataPrevFeb);
                        dataFeb.series = seriessalesFeb;

                        // February repeats the January pattern, taking its two values from the
                        // FebTotal and FebTotalPrev columns.
                        dashboardSalesChartLists.Add(dataFeb);

                        //End FeB


                        //Mar
                        dashboardSalesChartList dataMar = new dashboardSalesChartList();
                        seriessales dataCurMar = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_MarTotal
                        };

                        seriessales dataPrevMar = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_MarTotalPrev
                        };

                        dataMar.name = "Mar";
                        List<seriessales> seriessalesMar = new List<seriessales>();
                        seriessalesMar.Add(dataCurMar);
                        seriessalesMar.Add(dataPrevMar);
                        dataMar.series = seriessalesMar;

                        dashboardSalesChartLists.Add(dataMar);
                        //End Mar


                        //Apr
                        dashboardSalesChartList dataApr = new dashboardSalesChartList();
                        seriessales dataCurApr = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_AprTotal
                        };

                        seriessales dataPrevApr = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_AprTotalPrev
                        };

                        dataApr.name = "Apr";
                        List<seriessales> seriessalesApr = new List<seriessales>();
                        seriessalesApr.Add(dataCurApr);
                        seriessalesApr.Add(dataPrevApr);
                        dataApr.series = seriessalesApr;

                        dashboardSalesChartLists.Add(dataApr);
                        //End Apr


                        //May
                        dashboardSalesChartList dataMay = new dashboardSalesChartList();
                        seriessales dataCurMay = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_MayTotal
                        };

                        seriessales dataPrevMay = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_MayTotalPrev
                        };

                        dataMay.name = "May";
                        List<seriessales> seriessalesMay = new List<seriessales>();
                        seriessalesMay.Add(dataCurMay);
                        seriessalesMay.Add(dataPrevMay);
                        dataMay.series = seriessalesMay;

                        dashboardSalesChartLists.Add(dataMay);
                        //End May


                        //Jun
                        dashboardSalesChartList dataJun = new dashboardSalesChartList();
                        seriessales dataCurJun = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_JunTotal
                        };

                        seriessales dataPrevJun = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_JunTotalPrev
                        };

                        dataJun.name = "Jun";
                        List<seriessales> seriessalesJun = new List<seriessales>();
                        seriessalesJun.Add(dataCurJun);
                        seriessalesJun.Add(dataPrevJun);
                        dataJun.series = seriessalesJun;

                        dashboardSalesChartLists.Add(dataJun);
                        //End Jun



                        //Jul
                        dashboardSalesChartList dataJul = new dashboardSalesChartList();
                        seriessales dataCurJul = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_JulTotal
                        };

                        seriessales dataPrevJul = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_JulTotalPrev
                        };

                        dataJul.name = "Jul";
                        List<seriessales> seriessalesJul = new List<seriessales>();
                        seriessalesJul.Add(dataCurJul);
                        seriessalesJul.Add(dataPrevJul);
                        dataJul.series = seriessalesJul;

                        // The second half of the year follows the same pairing, with the current
                        // year first in every series.
                        dashboardSalesChartLists.Add(dataJul);
                        //End Jul


                        //Aug
                        dashboardSalesChartList dataAug = new dashboardSalesChartList();
                        seriessales dataCurAug = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_AugTotal
                        };

                        seriessales dataPrevAug = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_AugTotalPrev
                        };

                        dataAug.name = "Aug";
                        List<seriessales> seriessalesAug = new List<seriessales>();
                        seriessalesAug.Add(dataCurAug);
                        seriessalesAug.Add(dataPrevAug);
                        dataAug.series = seriessalesAug;

                        dashboardSalesChartLists.Add(dataAug);
                        //End Aug


                        //Sept
                        dashboardSalesChartList dataSept = new dashboardSalesChartList();
                        seriessales dataCurSept = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_SeptTotal
                        };

                        seriessales dataPrevSept = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_SeptTotalPrev
                        };

                        // This label is four letters long, matching the SeptTotal column prefix,
                        // while every other month uses three letters.
                        dataSept.name = "Sept";
                        List<seriessales> seriessalesSept = new List<seriessales>();
                        seriessalesSept.Add(dataCurSept);
                        seriessalesSept.Add(dataPrevSept);
                        dataSept.series = seriessalesSept;

                        dashboardSalesChartLists.Add(dataSept);
                        //End Sept


                        //Oct
                        dashboardSalesChartList dataOct = new dashboardSalesChartList();
                        seriessales dataCurOct = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_OctTotal
                        };

                        seriessales dataPrevOct = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_OctTotalPrev
                        };

                        dataOct.name = "Oct";
                        List<seriessales> seriessalesOct = new List<seriessales>();
                        seriessalesOct.Add(dataCurOct);
                        seriessalesOct.Add(dataPrevOct);
                        dataOct.series = seriessalesOct;

                        dashboardSalesChartLists.Add(dataOct);
                        //End Oct


                        //Nov
                        dashboardSalesChartList dataNov = new dashboardSalesChartList();
                        seriessales dataCurNov = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_NovTotal
                        };

                        seriessales dataPrevNov = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_NovTotalPrev
                        };

                        dataNov.name = "Nov";
                        List<seriessales> seriessalesNov = new List<seriessales>();
                        seriessalesNov.Add(dataCurNov);
                        seriessalesNov.Add(dataPrevNov);
                        dataNov.series = seriessalesNov;

                        dashboardSalesChartLists.Add(dataNov);
                        //End Nov

                        //Dec
                        dashboardSalesChartList dataDec = new dashboardSalesChartList();
                        seriessales dataCurDec = new seriessales()
                        {
                            name = str_SalesForYear,
                            value = dec_DecTotal
                        };

                        seriessales dataPrevDec = new seriessales()
                        {
                            name = str_SalesForPrevYear,
                            value = dec_DecTotalPrev
                        };

                        dataDec.name = "Dec";
                        List<seriessales> seriessalesDec = new List<seriessales>();
                        seriessalesDec.Add(dataCurDec);
                        seriessalesDec.Add(dataPrevDec);
                        dataDec.series = seriessalesDec;

                        // After this add the list holds exactly twelve entries. The response built
                        // next also takes its Header text from the same first row as the totals.
                        dashboardSalesChartLists.Add(dataDec);
                        
                        //End Dec
                    

                        result = new dashboardSalesResponse()
                        {
                            ResponseCode = "1",
                            ResponseDesc = "success",
                            Header = ds.Tables["Data"].Rows[0]["Header"].ToString(),
                            dashboardSalesChartList = dashboardSalesChartLists,
                            dashboardWeeklySales = dashboardSalesWeeks
                            

                        };

                    }

                }
                




            }catch(Exception ex)
            {
                // Unlike the other methods, this catch does not return; control falls through to
                // the single return below, after only the code and the description have been
                // overwritten.
                this.LogError("DashboardSalesChart", ex.Message);
                result.ResponseCode = "200";
                result.ResponseDesc = ex.Message;
            }

            // The single exit point for a full chart, an empty result set and a caught failure
            // alike.
            return result;





        }
        #endregion

        #endregion
    }
}
