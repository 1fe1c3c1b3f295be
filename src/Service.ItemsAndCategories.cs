/*
 * Backs the item, store-branch and item-category calls of the web service. Apart from MaskEmail,
 * each method reads the caller's Token header, resolves it through AppDbContext to a user, and
 * runs a stored procedure scoped by that user's company. Results come back either as lists built
 * row by row from a SqlDataReader, or as a Response whose ResponseCode is "1" on success and "200"
 * on failure, with ResponseDesc carrying a message, procedure text or serialized rows. Some
 * methods reuse the class-level SQConnection and SQCommand and open the connection only when it is
 * closed, while others build their own connection from the "conStr" setting and dispose it at the
 * end. Several replace the shared ds DataSet and most rebind SQAdapter, so that state carries over
 * between calls on one instance. Every method catches exceptions, logs the message through
 * LogError, and then returns null, an empty string or a failure response.
 */
using BradaBex.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel.Web;
using System.Web;
using Newtonsoft.Json;
using RestSharp;

namespace BradaBex
{
    public partial class Service : IService
    {
        /// <summary>
        /// Returns one value/label pair per row of Sp_GetStoreBranchCode for the caller's company,
        /// with StoreBranchCode as value and StoreBranchName as label. On any exception it returns
        /// null instead of a partial list, so callers must tell null (failure) apart from an empty
        /// list (no branches).
        /// </summary>
        public List<ResponseList> LoadStoreBranches()
        {
            var list = new List<ResponseList>();
            // Stays empty when the request carries no Token header, so the user lookup below then
            // searches for an empty user name.
            string username = "";
            try
            {
                using (var Db = new AppDbContext())
                {
                    // WebOperationContext.Current is set only inside a WCF web request; outside
                    // one it is null, this line throws, and the catch returns null.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        // SingleOrDefault yields null when no token row has this text, and reading
                        // tok.UserName then throws into the catch; two rows with the same text
                        // make SingleOrDefault itself throw InvalidOperationException.
                        Token tok = Db.Tokens.Where(u => u.Text == token)                            
                            .SingleOrDefault();
                        username = tok.UserName;
                    }

                    // A missing user leaves usr null, so reading usr.Company below throws and the
                    // method returns null.
                    User usr = Db.User.Where(u => u.UserName == username)
                                       .SingleOrDefault();
                    // ConnectionString can be assigned only while the shared connection is closed,
                    // so an already open connection is reused with whatever string it was opened
                    // with and both blocks are skipped.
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
                    SQCommand.CommandText = "Sp_GetStoreBranchCode";
                    // The command object is shared, so parameters left by the previous procedure
                    // are cleared before @Company is added.
                    SQCommand.Parameters.Clear();
                    SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = usr.Company;                    
                    SQAdapter.SelectCommand = SQCommand;

                    // The reader is closed once read, so the shared connection is free for the
                    // next command.
                    SqlDataReader dr = SQCommand.ExecuteReader();
                    while (dr.Read())
                    {
                        // Both columns go through ToString, so a DBNull value becomes an empty
                        // string rather than an exception.
                        ResponseList resp = new ResponseList
                        {
                            value = dr["StoreBranchCode"].ToString(),
                            label = dr["StoreBranchName"].ToString(),
                        };
                        list.Add(resp);
                    }
                    dr.Close();
                }
            }
            catch (Exception e)
            {
                // The log tag differs from the method name, so log searches for this method must
                // use "GetStoreBranches".
                LogError("GetStoreBranches", e.Message);
                return null;
            }
            return list;
        }

        /// <summary>
        /// Keeps the first character, inserts four asterisks, then keeps the character just before
        /// '@' and everything from '@' on. For a nine-character input with '@' at index 4, IndexOf
        /// gives 4, Substring starts at 3, and the result is character 0, "****", then characters 3
        /// to 8. Any local part collapses to four asterisks, so its length is not revealed; with
        /// '@' at index 1 the tail starts at 0 and the whole input follows the asterisks.
        /// </summary>
        public string MaskEmail(string Email)
        {
            var maskedEmail = "";
            try
            {
                // An empty string fails on Email[0], a null input fails on the indexer, and an
                // input with no '@' (IndexOf gives -1, start -2) or with '@' first (start -1)
                // makes Substring throw; all of these land in the catch and yield an empty string.
                maskedEmail = string.Format("{0}****{1}", Email[0], Email.Substring(Email.IndexOf('@') - 1));
            }
            catch (Exception e)
            {
                LogError("MaskEmail", e.Message);
                return "";
            }
            return maskedEmail;
        }

        /// <summary>
        /// Builds one ItemCodesList per row of Sp_GetItemCodes for the caller's company, using
        /// ItemCode as value and ItemDescriptionOnline as label, and carries part number,
        /// description, category, company and unit cost alongside.
        /// </summary>
        public List<ItemCodesList> LoadItemCodes()
        {
            var list = new List<ItemCodesList>();
            string username = "";
            try
            {
                using (var Db = new AppDbContext())
                {
                    // WebHeaderCollection matches header names without regard to case, so "token"
                    // in the request is found as well.
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = Db.Tokens.Where(u => u.Text == token)
                            .SingleOrDefault();
                        username = tok.UserName;
                    }

                    // SingleOrDefault turns duplicate user names into an error: more than one
                    // match throws and the call returns null.
                    User usr = Db.User.Where(u => u.UserName == username)
                                       .SingleOrDefault();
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
                    SQCommand.CommandText = "Sp_GetItemCodes";
                    SQCommand.Parameters.Clear();
                    SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = usr.Company;
                    SQAdapter.SelectCommand = SQCommand;

                    SqlDataReader dr = SQCommand.ExecuteReader();
                    while (dr.Read())
                    {
                        // Convert.ToDecimal throws on a DBNull UnitCost, unlike the ToString
                        // columns, so a single row with no cost sends the whole call to the catch
                        // and discards the rows read so far.
                        ItemCodesList resp = new ItemCodesList
                        {
                            value = dr["ItemCode"].ToString(),
                            label = dr["ItemDescriptionOnline"].ToString(),
                            PartNumber = dr["PartNumber"].ToString(),
                            ItemDescription = dr["ItemDescription"].ToString(),
                            Category = dr["Category"].ToString(),
                            Company = dr["Company"].ToString(),
                            UnitCost = Convert.ToDecimal(dr["UnitCost"])
                        };
                        list.Add(resp);
                    }
                    dr.Close();
                }
            }
            catch (Exception e)
            {
                LogError("LoadItemCodes", e.Message);
                return null;
            }
            return list;
        }

        /// <summary>
        /// Calls spGetDropdownValuesStocksTransfer on its own connection and copies the first
        /// result row into the returned object. ResponseCode "1" in that row brings back its items
        /// and users columns as raw strings, while any other code copies its ResponseDesc. Unlike
        /// the list methods, failures come back as ResponseCode "200" in a non-null object.
        /// </summary>
        public DropdownValuesStocksTransferList GetDropdownValuesStocksTransfer()
        {
            var list = new DropdownValuesStocksTransferList();
            string username = "";
            try
            {
                using (var Db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = Db.Tokens.Where(u => u.Text == token)
                            .SingleOrDefault();
                        username = tok.UserName;
                    }

                    // A null user here surfaces as a "200" response whose text is the
                    // null-reference message.
                    User usr = Db.User.Where(u => u.UserName == username)
                                       .SingleOrDefault();

                    // This path reads the "conStr" entry directly instead of going through
                    // ConnHandler; a missing entry makes ConnectionStrings return null, and the
                    // property access throws into the catch.
                    string ConnectionString = ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spGetDropdownValuesStocksTransfer", conn))
                        {
                            // Replaces the shared ds, so results an earlier method left in ds are
                            // dropped.
                            ds = new DataSet("Data");

                            //Execute command
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.CommandTimeout = 600000000;
                            // AddWithValue infers the SQL type from the runtime value, here
                            // NVarChar for a string company.
                            cmd.Parameters.AddWithValue("@Company", usr.Company);

                            // The connection was just created and is therefore closed, so it is
                            // always opened here; because it is open before Fill, Fill leaves it
                            // open and the using block closes it.
                            if (conn.State == ConnectionState.Closed)
                            {
                                conn.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

                            // Only row 0 is inspected and further rows are ignored; an empty
                            // result is reported as "200" with the fixed text "Error".
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // A missing ResponseCode column makes the DataRow indexer throw
                                // ArgumentException, which the catch turns into a "200" response
                                // carrying that message.
                                if (ds.Tables["Data"].Rows[0]["ResponseCode"].ToString() == "1")
                                {
                                    list.ResponseCode = "1";
                                    list.ResponseDesc = SuccessMessage;
                                    list.items = ds.Tables["Data"].Rows[0]["items"].ToString();
                                    list.users = ds.Tables["Data"].Rows[0]["users"].ToString();
                                }
                                else
                                {
                                    list.ResponseCode = "200";
                                    list.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                                }
                            }
                            else
                            {
                                list.ResponseCode = "200";
                                list.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception message goes back to the caller as ResponseDesc, and the object is
                // still returned, with items and users left unset.
                list.ResponseCode = "200";
                list.ResponseDesc = e.Message;
                LogError("LoadDropdownValuesStocksTransfer", e.Message);
            }
            return list;
        }

        /// <summary>
        /// Runs spGetStockBalanceRetail for one branch or all branches over a date range and
        /// returns the whole result table as JSON inside ResponseDesc with ResponseCode "1". The
        /// rows are not checked, so an empty table still counts as success.
        /// </summary>
        public Response ItemsLedger(ItemsLedgerParameters body)
        {
            var response = new Response();
            string username = "";
            try
            {
                using (var Db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = Db.Tokens.Where(u => u.Text == token)
                            .SingleOrDefault();
                        username = tok.UserName;
                    }
                    User usr = Db.User.Where(u => u.UserName == username)
                                                          .SingleOrDefault();

                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }
                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }
                    // A fresh DataSet is needed because Fill would otherwise add rows to a "Data"
                    // table left from an earlier call on this instance.
                    ds = new DataSet("Data");
                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "spGetStockBalanceRetail";
                    SQCommand.Parameters.Clear();
                    SQCommand.Parameters.Add("@Company", SqlDbType.NVarChar).Value = usr.Company;
                    SQCommand.Parameters.Add("@Branch", SqlDbType.NVarChar).Value = body.Branch;
                    SQCommand.Parameters.Add("@AllBranches", SqlDbType.Bit).Value = body.AllBranches;
                    // If FromDate and ToDate are strings, Convert.ToDateTime parses them with the
                    // server's current culture, so the same text can be read day-first or
                    // month-first depending on that setting; an unparsable value throws and ends
                    // as a "200" response. SqlDbType.Date keeps only the date part.
                    SQCommand.Parameters.Add("@FromDate", SqlDbType.Date).Value = Convert.ToDateTime(body.FromDate);
                    SQCommand.Parameters.Add("@ToDate", SqlDbType.Date).Value = Convert.ToDateTime(body.ToDate);
                    SQCommand.CommandTimeout = 600000000;
                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }
                    SQAdapter.SelectCommand = SQCommand;
                    SQAdapter.Fill(ds, "Data");

                    response.ResponseCode = "1";
                    // Json.NET writes a DataTable as an array with one object per row, keyed by
                    // column name, so an empty table gives an empty array and callers decode
                    // ResponseDesc as JSON rather than as a message.
                    response.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);

                }
            }
            catch (Exception e)
            {
                LogError("ItemsLedger", e.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Creates an item through sp_SaveItem for the caller's company, recording the caller's
        /// user name and this host's machine name. The procedure's first cell decides the outcome:
        /// "1" gives success with SuccessMessage, and any other text is returned as the failure
        /// description.
        /// </summary>
        public Response SaveItem(SaveItemParameters body)
        {
            var response = new Response();
            string username = "";
            try
            {
                using (var Db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = Db.Tokens.Where(u => u.Text == token)
                            .SingleOrDefault();
                        username = tok.UserName;
                    }
                    User usr = Db.User.Where(u => u.UserName == username)
                                                          .SingleOrDefault();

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
                    SQCommand.CommandText = "sp_SaveItem";
                    SQCommand.Parameters.Clear();
                    // The company goes to @Agency, and later PartNumber and Supplier go to
                    // @BarCode and @PrymarySupplier, so renaming on either side must keep these
                    // pairings.
                    SQCommand.Parameters.Add("@Agency", SqlDbType.NVarChar).Value = usr.Company;
                    SQCommand.Parameters.Add("@ItemDescription", SqlDbType.NVarChar).Value = body.ItemDescription;
                     SQCommand.Parameters.Add("@SubCategory", SqlDbType.NVarChar).Value = body.SubCategory;
                    SQCommand.Parameters.Add("@UnitOfMeasurement", SqlDbType.NVarChar).Value = body.UOM;
                    SQCommand.Parameters.Add("@UnitCost", SqlDbType.Money).Value = body.UnitCost;
                    SQCommand.Parameters.Add("@RetailPrice", SqlDbType.Money).Value = body.RetailPrice;
                    SQCommand.Parameters.Add("@IsTaxable", SqlDbType.Bit).Value = body.IsTaxable;
                    SQCommand.Parameters.Add("@BarCode", SqlDbType.NVarChar).Value = body.PartNumber;
                    SQCommand.Parameters.Add("@SalesVATInclusive", SqlDbType.Bit).Value = body.SalesVATInclusive;
                    SQCommand.Parameters.Add("@PrymarySupplier", SqlDbType.NVarChar).Value = body.Supplier;
                    // username comes from the token, not from the request body, so the body cannot
                    // choose which user is recorded.
                    SQCommand.Parameters.Add("@UserID", SqlDbType.NVarChar).Value = username;
                    // Environment.MachineName names the host running the service, not the client
                    // that sent the request.
                    SQCommand.Parameters.Add("@WorkStation", SqlDbType.NVarChar).Value = Environment.MachineName;
                    SQCommand.CommandTimeout = 600000000;

                    // Fill runs the procedure on the shared connection, which is already open
                    // here, and leaves it open afterwards.
                    SQAdapter.SelectCommand = SQCommand;
                    SQAdapter.Fill(ds, "Data");

                    // When the procedure returns no rows, neither branch runs and the response
                    // goes back with whatever ResponseCode and ResponseDesc a new Response holds.
                    if (ds.Tables["Data"].Rows.Count > 0)
                    {
                        // Rows[0][0] is the first column whatever its name; ToString turns a
                        // numeric 1 into "1" as well, so the procedure may return the flag as a
                        // number or as text.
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
            catch (Exception e)
            {
                LogError("SaveItem", e.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Updates an item in one branch through sp_UPDateItem, sending prices, tax flags, reorder
        /// settings and unit together with the caller identity, and reads the outcome from the
        /// first result cell the same way SaveItem does.
        /// </summary>
        public Response UPDateItem(UPDateItemParameters body)
        {
            var response = new Response();
            string username = "";
            try
            {
                using (var Db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = Db.Tokens.Where(u => u.Text == token)
                            .SingleOrDefault();
                        username = tok.UserName;
                    }
                    User usr = Db.User.Where(u => u.UserName == username)
                                                          .SingleOrDefault();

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
                    SQCommand.CommandText = "sp_UPDateItem";
                    SQCommand.Parameters.Clear();
                    SQCommand.Parameters.Add("@Agency", SqlDbType.NVarChar).Value = usr.Company;
                    SQCommand.Parameters.Add("@Branch", SqlDbType.NVarChar).Value = body.Branch;
                    SQCommand.Parameters.Add("@ItemCode", SqlDbType.NVarChar).Value = body.ItemCode;
                    SQCommand.Parameters.Add("@ItemDescription", SqlDbType.NVarChar).Value = body.ItemDescription;
                    SQCommand.Parameters.Add("@SubCategory", SqlDbType.NVarChar).Value = body.SubCategory;
                    SQCommand.Parameters.Add("@UnitCost", SqlDbType.Money).Value = body.UnitCost;
                    SQCommand.Parameters.Add("@RetailPrice", SqlDbType.Money).Value = body.RetailPrice;
                    // @RetailPrice2 is fed from WSSellingPrice2, while @WSSellingPrice below gets
                    // WSSellingPrice, so the two body fields map to differently named procedure
                    // parameters.
                    SQCommand.Parameters.Add("@RetailPrice2", SqlDbType.Money).Value = body.WSSellingPrice2;
                    SQCommand.Parameters.Add("@IsTaxable", SqlDbType.Bit).Value = body.IsTaxable;
                    SQCommand.Parameters.Add("@WSSellingPrice", SqlDbType.Money).Value = body.WSSellingPrice;
                    SQCommand.Parameters.Add("@PrymarySupplier", SqlDbType.NVarChar).Value = body.Supplier;
                    // Reorder level and both minimum quantities are typed Float, which allows
                    // fractional values.
                    SQCommand.Parameters.Add("@Reorderlevel", SqlDbType.Float).Value = body.Reorderlevel;
                    SQCommand.Parameters.Add("@MinQty", SqlDbType.Float).Value = body.MinQty;
                    SQCommand.Parameters.Add("@UserID", SqlDbType.NVarChar).Value = username;
                    SQCommand.Parameters.Add("@WorkStation", SqlDbType.NVarChar).Value = Environment.MachineName;
                    SQCommand.Parameters.Add("@UOM", SqlDbType.NVarChar).Value = body.UOM;
                    SQCommand.Parameters.Add("@MinQty2", SqlDbType.Float).Value = body.MinQty2;
                    SQCommand.Parameters.Add("@SalesVATInclusive", SqlDbType.Bit).Value = body.SalesVATInclusive;
                    SQCommand.CommandTimeout = 600000000;

                    SQAdapter.SelectCommand = SQCommand;
                    SQAdapter.Fill(ds, "Data");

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
            catch (Exception e)
            {
                LogError("SaveItem", e.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Adds the category named by Id for the caller's company through spSaveItemCategories on a
        /// private connection from "conStr". The first result cell gives "1" for success or is
        /// returned as the failure text, and an empty result becomes "200" with "Error".
        /// </summary>
        public Response SaveItemCategories(string Id)
        {
            var response = new Response();
            string username = "";
            try
            {
                using (var Db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = Db.Tokens.Where(u => u.Text == token)
                            .SingleOrDefault();
                        username = tok.UserName;
                    }
                    User usr = Db.User.Where(u => u.UserName == username)
                                                          .SingleOrDefault();

                    string ConnectionString = ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spSaveItemCategories", conn))
                        {
                            ds = new DataSet("Data");

                            //Execute command
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", usr.Company);
                            // Id is sent as the category value itself, and AddWithValue types it
                            // from the string it holds.
                            cmd.Parameters.AddWithValue("@Category", Id);
                            cmd.Parameters.AddWithValue("@UserID", username);
                            cmd.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (conn.State == ConnectionState.Closed)
                            {
                                conn.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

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
                                response.ResponseCode = "200";
                                response.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("SaveItemCategories", e.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = e.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Removes a category through spDeleteItemCategories, with the same parameters and result
        /// handling as SaveItemCategories, including the caller's user name and the host's machine
        /// name.
        /// </summary>
        public Response DeleteItemCategories(string Id)
        {
            var response = new Response();
            string username = "";
            try
            {
                using (var Db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = Db.Tokens.Where(u => u.Text == token)
                            .SingleOrDefault();
                        username = tok.UserName;
                    }
                    User usr = Db.User.Where(u => u.UserName == username)
                                                          .SingleOrDefault();

                    string ConnectionString = ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spDeleteItemCategories", conn))
                        {
                            ds = new DataSet("Data");

                            //Execute command
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", usr.Company);
                            cmd.Parameters.AddWithValue("@Category", Id);
                            cmd.Parameters.AddWithValue("@UserID", username);
                            cmd.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (conn.State == ConnectionState.Closed)
                            {
                                conn.Open();
                            }

                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");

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
                                response.ResponseCode = "200";
                                response.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("DeleteItemCategories", e.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = e.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Lists the categories returned by spSelectAllItemCategories as Company and Category
        /// pairs. It is the only query here that neither rebinds SQAdapter nor replaces ds, and it
        /// reads rows straight from a reader on its own connection.
        /// </summary>
        public List<ItemCategoriesList> SelectAllItemCategories()
        {
            var list = new List<ItemCategoriesList>();
            string username = "";
            try
            {
                using (var Db = new AppDbContext())
                {
                    string token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tok = Db.Tokens.Where(u => u.Text == token)
                            .SingleOrDefault();
                        username = tok.UserName;
                    }
                    User usr = Db.User.Where(u => u.UserName == username)
                                                          .SingleOrDefault();

                    string ConnectionString = ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spSelectAllItemCategories", conn))
                        {
                            //Execute command
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Company", usr.Company);
                            cmd.Parameters.AddWithValue("@UserID", username);
                            cmd.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (conn.State == ConnectionState.Closed)
                            {
                                conn.Open();
                            }

                            // No Close call follows; the using block disposes conn, which closes
                            // the connection and ends the reader with it.
                            SqlDataReader dr = cmd.ExecuteReader();
                            while (dr.Read())
                            {
                                ItemCategoriesList resp = new ItemCategoriesList
                                {
                                    Company = dr["Company"].ToString(),
                                    Category = dr["Category"].ToString()
                                };
                                list.Add(resp);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("SelectAllItemCategories", e.Message);
                // Returning null rather than the list means a failure partway through reading
                // discards the rows already added.
                return null;
            }
            return list;
        }

    }
}
