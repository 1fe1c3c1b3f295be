/*
 * Three token-checked service operations that pass stock data between client requests and SQL
 * Server stored procedures: a product import handled one item at a time, a stock adjustment sent
 * as one JSON payload, and a stock-transfer query over a date range. Each operation gets the
 * caller's user name from the Token header through the Tokens table, looks up that user's Company,
 * and passes it with the request values to stored procedures on a connection built from the conStr
 * setting. Results are read through the class members ds and SQAdapter, which each call reassigns.
 * All three catch any exception, log it under the operation's name, and return code "200" with the
 * exception message.
 */
using BradaBex.Models;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using System.ServiceModel.Web;
using Newtonsoft.Json.Linq;
using System.Net;
using RestSharp;
using System.Configuration;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.ComponentModel;
using static System.Net.WebRequestMethods;
using System.Data.SqlClient;
using System.Net.Mail;
using System.IdentityModel.Tokens.Jwt;
using System.IO.Compression;
using Jose;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Web.UI.WebControls;
using System.Data.Entity.Validation;

namespace BradaBex
{
    public partial class Service: IService
    {  

        /// <summary>
        /// Imports items through two stored procedures per item: a buffer save, then a main save
        /// that runs only when the buffer save answers "1".
        /// </summary>
        public Response AddItemImportOnlyJson(AddItemImportOnlyJsonList body)
        {
            Response response = new Response();
            // Stays empty when the request has no Token header, and the user lookup then searches
            // for an empty user name.
            string username = "";
            try
            {
                using (var ctx = new AppDbContext())
                {
                    string authToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (authToken != null)
                    {
                        var tok = ctx.Tokens.Where(u => u.Text == authToken).SingleOrDefault();
                        username = tok.UserName;
                    }
                    var user = ctx.User.Where(u => u.UserName == username).SingleOrDefault();
                    // One connection serves every item. It is opened by the first command that
                    // finds it closed, reused after that, and disposed when this block ends.
                    using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        // Items run one at a time in array order. A failure on any item throws out
                        // of the loop, so items saved before it stay saved and later ones are
                        // skipped. An empty list runs no commands and returns the Response as
                        // constructed.
                        for (int i = 0; i < body.list.Length; i++)
                        {
                            using (SqlCommand cmd = new SqlCommand("spSaveItemMasterImportBuffer", conn))
                            {
                                // A new DataSet per call makes Rows[0] below read this procedure's
                                // result and not a table left by an earlier call.
                                ds = new DataSet("Data");
                                cmd.CommandType = CommandType.StoredProcedure;
                                // A timeout of 0 makes ADO.NET wait for the procedure without
                                // limit.
                                cmd.CommandTimeout = 0;
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@Company", user.Company);
                                cmd.Parameters.AddWithValue("@Supplier", body.list[i].Company);
                                cmd.Parameters.AddWithValue("@PartNumber", body.list[i].PartNumber);
                                cmd.Parameters.AddWithValue("@ItemDescription", body.list[i].ItemDescription);
                                cmd.Parameters.AddWithValue("@UOM", body.list[i].UOM);
                                cmd.Parameters.AddWithValue("@Category", body.list[i].Category);
                                cmd.Parameters.AddWithValue("@SubCategory", body.list[i].SubCategory);
                                cmd.Parameters.AddWithValue("@UnitCost", body.list[i].BP);
                                cmd.Parameters.AddWithValue("@RetailPrice", body.list[i].RetailPrice);
                                cmd.Parameters.AddWithValue("@WholeSalePrice", body.list[i].WSalePrice);
                                cmd.Parameters.AddWithValue("@MinDiscountQnty", body.list[i].Qnty);
                                cmd.Parameters.AddWithValue("@VATPerc", body.list[i].VATPerc);
                                cmd.Parameters.AddWithValue("@VATInclusive", body.list[i].VATInclusive);
                                cmd.Parameters.AddWithValue("@UserName", username);
                                if (conn.State == System.Data.ConnectionState.Closed)
                                    conn.Open();
                                SQAdapter.SelectCommand = cmd;
                                SQAdapter.Fill(ds, "Data");
                            }
                            // Only "1" in the first cell of the buffer result leads to the main
                            // save. Any other value skips this item without touching the response.
                            if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                            {
                                // No item fields are passed to the main save, only company,
                                // branch, user name and workstation.
                                using (SqlCommand cmd = new SqlCommand("sp_SaveItemImportOnlyMain", conn))
                                {
                                    ds = new DataSet("Data");
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    cmd.CommandTimeout = 0;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@Company", user.Company);
                                    cmd.Parameters.AddWithValue("@Branch", body.Branch);
                                    cmd.Parameters.AddWithValue("@UserName", username);
                                    // This is the host name of the machine running the service,
                                    // not the client's.
                                    cmd.Parameters.AddWithValue("@WorkStation", System.Environment.MachineName);
                                    if (conn.State == System.Data.ConnectionState.Closed)
                                        conn.Open();
                                    SQAdapter.SelectCommand = cmd;
                                    SQAdapter.Fill(ds, "Data");
                                    // Any other first cell is treated as the procedure's error
                                    // text and thrown, so the catch logs it and returns it as
                                    // ResponseDesc. Each successful item writes the same two
                                    // fields, so after the loop they show the last main save.
                                    if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                    {
                                        response.ResponseCode = "1";
                                        response.ResponseDesc = SuccessMessage;
                                    }
                                    else { throw new ArgumentException(ds.Tables["Data"].Rows[0][0].ToString()); }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("AddItemImportOnlyJson", ex.Message);
                // "200" marks failure in these responses, while success is "1".
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }
        /// <summary>
        /// Sends the whole adjustment batch to one stored procedure and returns the status that
        /// procedure reports.
        /// </summary>
        public Response AddStocksAdjustmentRetailExceljson(AddStocksAdjustmentRetailExcelList body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (var ctx = new AppDbContext())
                {
                    string authToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (authToken != null)
                    {
                        var tok = ctx.Tokens.Where(u => u.Text == authToken).SingleOrDefault();
                        username = tok.UserName;
                    }
                    var user = ctx.User.Where(u => u.UserName == username).SingleOrDefault();
                    // The whole list becomes one JSON string, so the procedure gets all rows in a
                    // single call, unlike the per-item import above.
                    string jsonAddStocksData = JsonConvert.SerializeObject(body.list);
                    using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spSaveStocksAdjustmentRetailExceljson", conn))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@Branch", body.Branch);
                            cmd.Parameters.AddWithValue("@Data", jsonAddStocksData);
                            cmd.Parameters.AddWithValue("@UserName", username);
                            // A date that Convert.ToDateTime cannot parse throws here, before any
                            // database work, and ends in the catch.
                            cmd.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(body.FromDate));
                            cmd.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(body.ToDate));
                            // The timeout is in seconds, so this value gives the procedure
                            // practically unlimited time.
                            cmd.CommandTimeout = 600000000;
                            if (conn.State == System.Data.ConnectionState.Closed)
                                conn.Open();
                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");
                            // The procedure's first row supplies the ResponseCode and ResponseDesc
                            // columns as they are, so it decides what counts as success. An empty
                            // result set gives the generic failure below.
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                response.ResponseCode = ds.Tables["Data"].Rows[0]["ResponseCode"].ToString();
                                response.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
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
                LogError("AddStocksAdjustmentRetailExceljson", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }

            return response;
        }
        /// <summary>
        /// Returns the stock transfers for a branch and date range as JSON text, then records a
        /// read in the activity log.
        /// </summary>
        public Response GetStockTransfers(StockTransfersParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (var ctx = new AppDbContext())
                {
                    string authToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (authToken != null)
                    {
                        var tok = ctx.Tokens.Where(u => u.Text == authToken).SingleOrDefault();
                        username = tok.UserName;
                    }
                    var user = ctx.User.Where(u => u.UserName == username).SingleOrDefault();
                    using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spGetStockTransfers", conn))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", user.Company);
                            cmd.Parameters.AddWithValue("@Branch", body.Branch);
                            cmd.Parameters.AddWithValue("@FromDate", Convert.ToDateTime(body.DateFrom));
                            cmd.Parameters.AddWithValue("@ToDate", Convert.ToDateTime(body.DateTo));
                            cmd.CommandTimeout = 600000000;
                            if (conn.State == System.Data.ConnectionState.Closed)
                                conn.Open();
                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");
                            response.ResponseCode = "1";
                            // Newtonsoft serializes the table as an array of row objects, so
                            // clients must parse ResponseDesc again to get rows. An empty table
                            // gives "[]".
                            response.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch, unlike the two above, does not return, so control falls through to
                // the activity log.
                LogError("GetStockTransfers", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }

            // Runs after both success and failure, so every request to load stock transfers is
            // logged as a load, even one that threw.
            string logName = "Loading StockTransfers";
            AddActivityLogByNameOnly(logName);
            return response;
        }
    }
}
