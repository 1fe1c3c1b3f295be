/*
 * Exposes item sub-category upkeep, a per-user stock-transfer buffer, stock-transfer posting and
 * item-master actions as service methods. Each method resolves the caller from the Token request
 * header and then runs one stored procedure for that caller's company. The header text is looked
 * up in Tokens to get a user name, and that name's User row supplies the Company passed to every
 * procedure. Most methods read the first result row, where "1" means success and any other value
 * is the error text, and map it to ResponseCode "1" or "200". The ds and SQAdapter instance
 * members are reused by several methods, and DeleteItem and AddItemInActivation also reuse
 * SQConnection and SQCommand, so these carry state from call to call on one instance.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using RestSharp;
using System.Configuration;
using BradaBex.Models;
using System.Web.Configuration;


namespace BradaBex
{
    public partial class Service : IService
    {
        #region ItemCategories
        /// <summary>
        /// Adds a category/sub-category pair for the caller's company through
        /// spSaveItemSubCategories. Success is ResponseCode "1"; every failure, including an
        /// unresolved token or a thrown exception, is "200" with a text reason in ResponseDesc.
        /// </summary>
        public Response SaveItemSubCategories(ItemSubCategoriesParameters body)
        {
            Response respMesg = new Response();
            String username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // With no Token header, username stays "", the User lookup below returns null,
                    // and reading user.Company throws; the catch then returns that exception's
                    // message as a "200" response.
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        // SingleOrDefault returns null when no token row has this text, so
                        // tk.UserName throws and the catch reports it. It also throws when two
                        // rows share the same text.
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    // Each call builds its own connection from the "conStr" configuration entry,
                    // and the using block disposes it on every exit path, including exceptions.
                    using (SqlConnection SQConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand SQCommand = new SqlCommand("spSaveItemSubCategories", SQConnection))
                        {
                            // ds is an instance member, so a new DataSet is made before each fill.
                            // Filling a table that already exists would add rows to it, and row 0
                            // could then be a result left over from an earlier call.
                            ds = new DataSet("Data");
                            SQCommand.CommandType = CommandType.StoredProcedure;
                            SQCommand.Parameters.Clear();
                            SQCommand.Parameters.AddWithValue("@Company", user.Company);
                            SQCommand.Parameters.AddWithValue("@Category", body.Category);
                            SQCommand.Parameters.AddWithValue("@SubCategory", body.SubCategory);
                            SQCommand.Parameters.AddWithValue("@UserID", username);
                            // WorkStation is the name of the machine running this service, not the
                            // client's machine.
                            SQCommand.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            // A newly built connection is always Closed, so this branch always
                            // opens it.
                            if (SQConnection.State == ConnectionState.Closed)
                            {
                                SQConnection.Open();
                            }

                            // Fill runs the procedure and copies its first result set into the
                            // table "Data". The checks below read only row 0, column 0.
                            SQAdapter.SelectCommand = SQCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // The test is on the string form, so a numeric 1 and the text "1"
                                // both count as success. Any other value, for example a message
                                // from the procedure, is returned as ResponseDesc.
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    respMesg.ResponseCode = "1";
                                    respMesg.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    respMesg.ResponseCode = "200";
                                    respMesg.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                // The procedure returned an empty result set, which is reported
                                // only as the generic text "Error".
                                respMesg.ResponseCode = "200";
                                respMesg.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the label "SaveItemCategories", not under the method's
                // own name. In this service, ResponseCode "200" marks a failure; it is not an HTTP
                // status.
                LogError("SaveItemCategories", ex.Message);
                respMesg.ResponseCode = "200";
                respMesg.ResponseDesc = ex.Message;
                return respMesg;
            }
            return respMesg;
        }

        /// <summary>
        /// Removes a category/sub-category pair through spDeleteItemSubCategories. Token
        /// resolution, parameters and row-0 handling are the same as in SaveItemSubCategories, so a
        /// change to one usually needs the same change in the other.
        /// </summary>
        public Response DeleteItemSubCategories(ItemSubCategoriesParameters body)
        {
            Response respMesg = new Response();
            String username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    using (SqlConnection SQConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand SQCommand = new SqlCommand("spDeleteItemSubCategories", SQConnection))
                        {
                            // The DataSet is replaced here for the same reason as in the save
                            // method: the shared table must not keep rows from a previous call.
                            ds = new DataSet("Data");
                            SQCommand.CommandType = CommandType.StoredProcedure;
                            SQCommand.Parameters.Clear();
                            SQCommand.Parameters.AddWithValue("@Company", user.Company);
                            SQCommand.Parameters.AddWithValue("@Category", body.Category);
                            SQCommand.Parameters.AddWithValue("@SubCategory", body.SubCategory);
                            SQCommand.Parameters.AddWithValue("@UserID", username);
                            SQCommand.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            if (SQConnection.State == ConnectionState.Closed)
                            {
                                SQConnection.Open();
                            }

                            SQAdapter.SelectCommand = SQCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // The procedure signals a completed delete with "1" in the first
                                // column; any other text is passed back to the caller unchanged.
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    respMesg.ResponseCode = "1";
                                    respMesg.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    respMesg.ResponseCode = "200";
                                    respMesg.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                respMesg.ResponseCode = "200";
                                respMesg.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the save method, this log label matches the method name.
                LogError("DeleteItemSubCategories", ex.Message);
                respMesg.ResponseCode = "200";
                respMesg.ResponseDesc = ex.Message;
                return respMesg;
            }
            return respMesg;
        }

        /// <summary>
        /// Lists the caller's company's category/sub-category rows, reading them with a data reader
        /// instead of the shared adapter. It returns an empty list when the procedure yields no
        /// rows and null when anything throws, including an unresolved token, so callers must
        /// handle both.
        /// </summary>
        public List<ItemSubCategoriesList> SelectAllItemSubCategories()
        {
            List<ItemSubCategoriesList> subCategories = new List<ItemSubCategoriesList>();
            String username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    using (SqlConnection SQConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand SQCommand = new SqlCommand("spSelectAllItemSubCategories", SQConnection))
                        {
                            SQCommand.CommandType = CommandType.StoredProcedure;
                            SQCommand.Parameters.Clear();
                            // Only company, user and workstation are sent; any filtering beyond
                            // company is left to the procedure.
                            SQCommand.Parameters.AddWithValue("@Company", user.Company);
                            SQCommand.Parameters.AddWithValue("@UserID", username);
                            SQCommand.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (SQConnection.State == ConnectionState.Closed)
                            {
                                SQConnection.Open();
                            }

                            // Columns are read by name. A result set without Company, Category or
                            // SubCategory makes the indexer throw IndexOutOfRangeException, which
                            // turns the whole result into null. A DBNull value becomes "" through
                            // ToString.
                            SqlDataReader sqlReader = SQCommand.ExecuteReader();
                            while (sqlReader.Read())
                            {
                                ItemSubCategoriesList subCategory = new ItemSubCategoriesList
                                {
                                    Company = sqlReader["Company"].ToString(),
                                    Category = sqlReader["Category"].ToString(),
                                    SubCategory = sqlReader["SubCategory"].ToString()
                                };
                                // Rows are appended in the order the procedure returns them, with
                                // no sorting or duplicate removal here.
                                subCategories.Add(subCategory);
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                LogError("SelectAllItemSubCategories", ex.Message);
                // The log records only the message, and the caller gets null with no reason
                // attached.
                return null;
            }
            return subCategories;
        }
        #endregion


        #region SaveStockTransferBuffer
        /// <summary>
        /// Stores one item line in the caller's transfer buffer through spSaveStockTransferBuffer.
        /// The line is identified by company, branch, item and user name, and the same result-row
        /// check is used as for sub-categories.
        /// </summary>
        public Response SaveStockTransferBuffer(SaveStockTransferBufferParameters body)
        {
            Response respMesg = new Response();
            String username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    using (SqlConnection SQConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand SQCommand = new SqlCommand("spSaveStockTransferBuffer", SQConnection))
                        {
                            ds = new DataSet("Data");
                            SQCommand.CommandType = CommandType.StoredProcedure;
                            SQCommand.Parameters.Clear();
                            SQCommand.Parameters.AddWithValue("@Company", user.Company);
                            SQCommand.Parameters.AddWithValue("@Branch", body.Branch);
                            SQCommand.Parameters.AddWithValue("@ItemCode", body.ItemCode);
                            SQCommand.Parameters.AddWithValue("@Quantity", body.Quantity);
                            // PriceBand is always the literal "A" from this method; the request
                            // body carries no price band.
                            SQCommand.Parameters.AddWithValue("@PriceBand", "A");
                            SQCommand.Parameters.AddWithValue("@TransDate", body.TransDate);
                            // This procedure takes the caller as @UserName rather than @UserID,
                            // and receives no @WorkStation.
                            SQCommand.Parameters.AddWithValue("@UserName", username);

                            if (SQConnection.State == ConnectionState.Closed)
                            {
                                SQConnection.Open();
                            }


                            SQAdapter.SelectCommand = SQCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    respMesg.ResponseCode = "1";
                                    respMesg.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    respMesg.ResponseCode = "200";
                                    respMesg.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                respMesg.ResponseCode = "200";
                                respMesg.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("SaveStockTransferBuffer", ex.Message);
                respMesg.ResponseCode = "200";
                respMesg.ResponseDesc = ex.Message;
                return respMesg;
            }
            return respMesg;
        }

        /// <summary>
        /// Returns the caller's buffer rows as one JSON string inside ResponseDesc, rather than as
        /// typed objects.
        /// </summary>
        public Response GetStockTransferBuffer()
        {
            Response respMesg = new Response();
            String username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    using (SqlConnection SQConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand SQCommand = new SqlCommand("spGetStockTransferBuffer", SQConnection))
                        {
                            ds = new DataSet("Data");
                            SQCommand.CommandType = CommandType.StoredProcedure;
                            SQCommand.Parameters.Clear();
                            SQCommand.Parameters.AddWithValue("@Company", user.Company);
                            SQCommand.Parameters.AddWithValue("@UserName", username);
                            // CommandTimeout is measured in seconds, so this lets the procedure
                            // run far longer than the 30-second default.
                            SQCommand.CommandTimeout = 600000000;

                            if (SQConnection.State == ConnectionState.Closed)
                            {
                                SQConnection.Open();
                            }


                            SQAdapter.SelectCommand = SQCommand;
                            SQAdapter.Fill(ds, "Data");
                            // There is no row check, so the code is "1" even for an empty buffer.
                            // Newtonsoft serializes a DataTable as a JSON array with one object
                            // per row, keyed by column name; an empty table gives "[]".
                            respMesg.ResponseCode = "1";
                            respMesg.ResponseDesc = JsonConvert.SerializeObject(ds.Tables["Data"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch does not return early; it falls through to the same final return,
                // unlike the neighbouring methods.
                LogError("GetStockTransferBuffer", ex.Message);
                respMesg.ResponseCode = "200";
                respMesg.ResponseDesc = ex.Message;
            }
            return respMesg;
        }

        /// <summary>
        /// Deletes one buffer line, identified by item code and UOM, through
        /// spDeleteStockTransferBuffer, passing the caller's user name as in the save and get
        /// calls.
        /// </summary>
        public Response DeleteStockTransferBuffer(DeleteStockTransferBufferParameters body)
        {
            Response respMesg = new Response();
            String username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    using (SqlConnection SQConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand SQCommand = new SqlCommand("spDeleteStockTransferBuffer", SQConnection))
                        {
                            ds = new DataSet("Data");
                            SQCommand.CommandType = CommandType.StoredProcedure;
                            SQCommand.Parameters.Clear();
                            SQCommand.Parameters.AddWithValue("@Company", user.Company);
                            SQCommand.Parameters.AddWithValue("@ItemCode", body.ItemCode);
                            // UOM is part of the key sent here but is not sent by
                            // SaveStockTransferBuffer. How a saved line's UOM is chosen is up to
                            // the procedures.
                            SQCommand.Parameters.AddWithValue("@UOM", body.UOM);
                            SQCommand.Parameters.AddWithValue("@UserName", username);
                            if (SQConnection.State == ConnectionState.Closed)
                            {
                                SQConnection.Open();
                            }


                            SQAdapter.SelectCommand = SQCommand;
                            SQAdapter.Fill(ds, "Data");
                            // The same three-way result applies: "1" is success, other text is the
                            // reason, and an empty result is "Error".
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    respMesg.ResponseCode = "1";
                                    respMesg.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    respMesg.ResponseCode = "200";
                                    respMesg.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                                }
                            }
                            else
                            {
                                respMesg.ResponseCode = "200";
                                respMesg.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("DeleteStockTransferBuffer", ex.Message);
                respMesg.ResponseCode = "200";
                respMesg.ResponseDesc = ex.Message;
                return respMesg;
            }
            return respMesg;
        }
        #endregion
        #region SaveStockTransferMain
        /// <summary>
        /// Posts a stock transfer through spSaveStockTransfers. On success it returns the new
        /// document number and its status joined by '?', so the ResponseDesc text carries two
        /// values.
        /// </summary>
        public Response SaveStockTransferMain(SaveStockTransferMainParameters body)
        {
            Response respMesg = new Response();
            String username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    using (SqlConnection SQConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand SQCommand = new SqlCommand("spSaveStockTransfers", SQConnection))
                        {
                            ds = new DataSet("Data");
                            SQCommand.CommandType = CommandType.StoredProcedure;
                            SQCommand.Parameters.Clear();
                            // For this procedure the caller's company is sent as @Agency rather
                            // than @Company.
                            SQCommand.Parameters.AddWithValue("@Agency", user.Company);
                            SQCommand.Parameters.AddWithValue("@Branch", body.Branch);
                            // AddWithValue with a null value gives a parameter whose Value is
                            // null, and ADO.NET sends no value for such a parameter. The procedure
                            // therefore uses its own default for @ReceiptNo.
                            SQCommand.Parameters.AddWithValue("@ReceiptNo", null);
                            SQCommand.Parameters.AddWithValue("@TransDate", body.TransDate);
                            SQCommand.Parameters.AddWithValue("@ShipBy", body.ShipBy);
                            SQCommand.Parameters.AddWithValue("@ShipTo", body.ShipTo);
                            SQCommand.Parameters.AddWithValue("@TransferType", body.TransferType);
                            SQCommand.Parameters.AddWithValue("@UserID", username);
                            SQCommand.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            if (SQConnection.State == ConnectionState.Closed)
                            {
                                SQConnection.Open();
                            }


                            SQAdapter.SelectCommand = SQCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // This procedure's result is read by column name (Result, DocNo,
                                // Status) instead of position. For example, Result "1", DocNo
                                // "ST-100" and Status "Open" give ResponseDesc "ST-100?Open".
                                if (ds.Tables["Data"].Rows[0]["Result"].ToString() == "1")
                                {
                                    respMesg.ResponseCode = "1";
                                    respMesg.ResponseDesc = ds.Tables["Data"].Rows[0]["DocNo"].ToString() + "?" + ds.Tables["Data"].Rows[0]["Status"].ToString();
                                }
                                else
                                {
                                    respMesg.ResponseCode = "200";
                                    // On failure, the Result text itself becomes the message.
                                    respMesg.ResponseDesc = ds.Tables["Data"].Rows[0]["Result"].ToString();
                                }
                            }
                            else
                            {
                                respMesg.ResponseCode = "200";
                                respMesg.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                LogError("SaveStockTransferMain", ex.Message);
                respMesg.ResponseCode = "200";
                respMesg.ResponseDesc = ex.Message;
                return respMesg;
            }
            return respMesg;
        }
        #endregion
        #region ItemMaster

        /// <summary>
        /// Fetches three values for item categories, suppliers and UOMs from one row of
        /// spGetItemMasterDropDowns. They are returned as strings, passed through unchanged in
        /// whatever format the procedure produces.
        /// </summary>
        public ItemMasterDropdownsResponse GetItemMasterDropdowns()
        {
            ItemMasterDropdownsResponse respMesg = new ItemMasterDropdownsResponse();

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        // username is not declared in this method, so this assigns the
                        // instance-level member. With no Token header, it keeps whatever value the
                        // instance last held.
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    using (SqlConnection SQConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand SQCommand = new SqlCommand("spGetItemMasterDropDowns", SQConnection))
                        {
                            ds = new DataSet("Data");
                            SQCommand.CommandType = CommandType.StoredProcedure;
                            SQCommand.Parameters.Clear();
                            SQCommand.CommandTimeout = 600000000;
                            SQCommand.Parameters.AddWithValue("@Company", user.Company);
                            // The user name sent here comes from the loaded User row rather than
                            // from username; the two are the same whenever the lookup succeeded.
                            SQCommand.Parameters.AddWithValue("@UserID", user.UserName);
                            if (SQConnection.State == ConnectionState.Closed)
                            {
                                SQConnection.Open();
                            }


                            SQAdapter.SelectCommand = SQCommand;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // This procedure reports its status in a ResponseCode column and
                                // its error text in ResponseDesc, not in column 0.
                                if (ds.Tables["Data"].Rows[0]["ResponseCode"].ToString() == "1")
                                {
                                    respMesg.ResponseCode = "1";
                                    respMesg.ResponseDesc = SuccessMessage;

                                    // The column names, including "itemcategores", must match the
                                    // procedure's output exactly, or the indexer throws and the
                                    // catch reports the message.
                                    respMesg.itemcategores = ds.Tables["Data"].Rows[0]["itemcategores"].ToString();
                                    respMesg.suppliers = ds.Tables["Data"].Rows[0]["suppliers"].ToString();
                                    respMesg.uoms = ds.Tables["Data"].Rows[0]["uoms"].ToString();

                                }
                                else
                                {
                                    respMesg.ResponseCode = "200";
                                    respMesg.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                                }
                            }
                            else
                            {
                                respMesg.ResponseCode = "200";
                                respMesg.ResponseDesc = "Error";
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // On failure, itemcategores, suppliers and uoms are left unset, and only the code
                // and message are filled.
                respMesg.ResponseCode = "200";
                respMesg.ResponseDesc = ex.Message;
                LogError("GetItemMasterDropdowns", ex.Message);
            }
            return respMesg;
        }

        /// <summary>
        /// Deletes an item by code through sp_DeleteItem. Unlike the methods above, it uses the
        /// instance-level SQConnection and SQCommand rather than per-call objects disposed by using
        /// blocks.
        /// </summary>
        public Response DeleteItem(String ItemCode)
        {
            Response respMesg = new Response();
            String username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
                    // ConnectionString can only be assigned while the connection is closed, hence
                    // the state check before setting it.
                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.ConnectionString = ConnHandler.GetConnectionString();
                    }
                    // This method does not close the connection, so a later call on the same
                    // instance finds it open and skips both the assignment and Open.
                    if (SQConnection.State == ConnectionState.Closed)
                    {
                        SQConnection.Open();
                    }

                    ds = new DataSet("Data");
                    // SQCommand is shared, so its connection, type, text, parameters and timeout
                    // are all set again here. Parameters.Clear removes any parameters left from
                    // the previous command.
                    SQCommand.Connection = SQConnection;
                    SQCommand.CommandType = CommandType.StoredProcedure;
                    SQCommand.CommandText = "sp_DeleteItem";
                    SQCommand.Parameters.Clear();
                    // The parameters are typed explicitly as NVarChar instead of being inferred by
                    // AddWithValue. This procedure expects the company as @CompCode.
                    SQCommand.Parameters.Add("@CompCode", System.Data.SqlDbType.NVarChar).Value = user.Company;
                    SQCommand.Parameters.Add("@ItemCode", System.Data.SqlDbType.NVarChar).Value = ItemCode;
                    SQCommand.Parameters.Add("@UserID", System.Data.SqlDbType.NVarChar).Value = username;
                    SQCommand.Parameters.Add("@WorkStation", System.Data.SqlDbType.NVarChar).Value = Environment.MachineName;
                    // The timeout is in seconds and stays set on the shared command for whichever
                    // method uses it next.
                    SQCommand.CommandTimeout = 600000000;
                    SQAdapter.SelectCommand = SQCommand;
                    SQAdapter.Fill(ds, "Data");
                    // There is no else branch: when the procedure returns no rows, respMesg is
                    // returned with the values a new Response already holds.
                    if (ds.Tables["Data"].Rows.Count > 0)
                    {
                        if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                        {
                            respMesg.ResponseCode = "1";
                            respMesg.ResponseDesc = SuccessMessage;
                        }
                        else
                        {
                            respMesg.ResponseCode = "200";
                            respMesg.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogError("DeleteItem", ex.Message);
                respMesg.ResponseCode = "200";
                respMesg.ResponseDesc = ex.Message;
            }
            return respMesg;
        }
        /// <summary>
        /// Sends an item code to spSaveItemInActivation, following the same shared-connection and
        /// shared-command steps as DeleteItem, so the same ordering rules apply.
        /// </summary>
        public Response AddItemInActivation(String ItemCode)
        {
            Response respMesg = new Response();
            String username = "";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    String token = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        Token tk = db.Tokens.Where(u => u.Text == token).SingleOrDefault();
                        username = tk.UserName;
                    }
                    User user = db.User.Where(u => u.UserName == username).SingleOrDefault();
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
                    SQCommand.CommandText = "spSaveItemInActivation";
                    SQCommand.Parameters.Clear();
                    // This procedure takes @Company, not @CompCode as sp_DeleteItem does, and no
                    // @WorkStation is sent.
                    SQCommand.Parameters.Add("@Company", System.Data.SqlDbType.NVarChar).Value = user.Company;
                    SQCommand.Parameters.Add("@ItemCode", System.Data.SqlDbType.NVarChar).Value = ItemCode;
                    SQCommand.Parameters.Add("@UserID", System.Data.SqlDbType.NVarChar).Value = username;
                    SQCommand.CommandTimeout = 600000000;
                    SQAdapter.SelectCommand = SQCommand;
                    SQAdapter.Fill(ds, "Data");
                    // As in DeleteItem, an empty result set leaves the response at its initial
                    // values.
                    if (ds.Tables["Data"].Rows.Count > 0)
                    {
                        if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                        {
                            respMesg.ResponseCode = "1";
                            respMesg.ResponseDesc = SuccessMessage;
                        }
                        else
                        {
                            respMesg.ResponseCode = "200";
                            respMesg.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged under "SaveItemInActivation", the procedure's wording, rather
                // than under the method's name.
                LogError("SaveItemInActivation", ex.Message);
                respMesg.ResponseCode = "200";
                respMesg.ResponseDesc = ex.Message;
            }
            return respMesg;
        }
        #endregion
    }
}
