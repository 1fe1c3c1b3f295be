/*
 * Service endpoints that manage a company's point-of-sale settings: invoice conditions and theme
 * colour, customer and branch details, the company logo file, the lookup lists for the invoice
 * screen, and bank account deletion. Each public method reads the Token request header and maps it
 * through the Tokens table to a user name. That name leads to a User row, whose Company scopes
 * every later query. The work is done by stored procedures run over a fresh SqlConnection, with
 * results filled into the class members ds and SQAdapter; every method overwrites these, so their
 * contents belong only to the call in progress. Outcomes are reported as ResponseCode "1" for
 * success and "200" for any failure, with either the exception message or a procedure-supplied
 * text as the description, and AddLogo relies on DeleteDocumentFromFolder to clear an existing
 * logo before rewriting it.
 */
using BradaBex.Models;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;


namespace BradaBex
{
    public partial class Service : IService
    {
        /// <summary>
        /// Saves three invoice conditions and the reports theme colour on the company's
        /// POSConfiguration row through Entity Framework. It then sends each condition and the
        /// invoice footer to spSaveInvoiceDetails, one call per value. Success is reported once
        /// every call finishes without throwing; the rows the procedure returns are filled but
        /// never read.
        /// </summary>
        public Response AddPOSConfigurations(AddPOSConfigurationsParameters body)
        {

            Response response = new Response();
            // Stays empty unless a Token header is present, and the user lookup below then runs
            // with this empty name.
            string username = "";
            try
            {
                using (var _context = new AppDbContext())
                {

                    // The header is read from the current WCF web operation context, so this code
                    // only works while an HTTP request is being handled.
                    var token = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        // SingleOrDefault yields null for an unknown token, which makes the next
                        // line throw a NullReferenceException that the catch turns into a "200"
                        // response. Two rows with the same token text make SingleOrDefault itself
                        // throw.
                        var tok = _context.Tokens.SingleOrDefault(u => u.Text == token);

                        username = tok.UserName;
                    }
                    var user = _context.User.SingleOrDefault(u => u.UserName == username);
                    // Every query and procedure call below is filtered by this company value taken
                    // from the token's user, not by anything in the request body.
                    var company = user.Company;
                    // Only the first matching row is updated. When none exists the Entity
                    // Framework update is skipped, yet the stored procedure calls below still run.
                    var config = _context.POSConfiguration.Where(u => u.Company == company).FirstOrDefault();
                    if (config != null)
                    {
                        config.InvoiceCondition1 = body.Condition1;
                        config.InvoiceCondition2 = body.Condition2;

                        config.InvoiceCondition3 = body.Condition3;

                        config.ReportsThemeColor = body.ReportsThemeColor;
                        // Persisted before the procedure calls, so a later SQL failure leaves
                        // these four fields saved while the response reports the error.
                        _context.SaveChanges();
                    }

                    // One connection serves all four calls: the first call opens it, the later
                    // state checks find it already open, and disposing the connection at the end
                    // of this block closes it.
                    using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand Command = new SqlCommand("spSaveInvoiceDetails", connection))
                        {
                            // A fresh DataSet per call keeps Fill from adding rows to a table left
                            // over from an earlier call, since ds is a class member shared by
                            // every method here.
                            ds = new DataSet("Data");
                            Command.CommandType = CommandType.StoredProcedure;
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@Company", user.Company);
                            Command.Parameters.AddWithValue("@Condition", body.Condition1);
                            Command.Parameters.AddWithValue("@UserID", username);
                            // WorkStation receives the name of the machine running this service,
                            // not the caller's machine.
                            Command.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            // VisibleIndex distinguishes the four calls: 1, 2 and 3 carry
                            // Condition1 to Condition3, and 5 carries InvoiceFooter; no call sends
                            // 4.
                            Command.Parameters.AddWithValue("@VisibleIndex", 1);
                            // Opens the connection only on the first call. Fill leaves a
                            // connection it did not open itself still open, so the later commands
                            // reuse it.
                            if (connection.State == ConnectionState.Closed)
                            {
                                connection.Open();
                            }
                            SQAdapter.SelectCommand = Command;
                            // Fill executes the procedure, but its result set is not inspected, so
                            // the response depends only on whether an exception is thrown.
                            SQAdapter.Fill(ds, "Data");
                        }
                        using (SqlCommand Command = new SqlCommand("spSaveInvoiceDetails", connection))
                        {
                            ds = new DataSet("Data");
                            Command.CommandType = CommandType.StoredProcedure;
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@Company", user.Company);
                            Command.Parameters.AddWithValue("@Condition", body.Condition2);
                            Command.Parameters.AddWithValue("@UserID", username);
                            Command.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            Command.Parameters.AddWithValue("@VisibleIndex", 2);
                            if (connection.State == ConnectionState.Closed)
                            {
                                connection.Open();
                            }
                            SQAdapter.SelectCommand = Command;
                            SQAdapter.Fill(ds, "Data");
                        }
                        using (SqlCommand Command = new SqlCommand("spSaveInvoiceDetails", connection))
                        {
                            ds = new DataSet("Data");
                            Command.CommandType = CommandType.StoredProcedure;
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@Company", user.Company);
                            Command.Parameters.AddWithValue("@Condition", body.Condition3);
                            Command.Parameters.AddWithValue("@UserID", username);
                            Command.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            Command.Parameters.AddWithValue("@VisibleIndex", 3);
                            if (connection.State == ConnectionState.Closed)
                            {
                                connection.Open();
                            }
                            SQAdapter.SelectCommand = Command;
                            SQAdapter.Fill(ds, "Data");
                        }

                        using (SqlCommand Command = new SqlCommand("spSaveInvoiceDetails", connection))
                        {
                            ds = new DataSet("Data");
                            Command.CommandType = CommandType.StoredProcedure;
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@Company", user.Company);
                            // The footer goes through the same @Condition parameter as the
                            // conditions; only its VisibleIndex of 5 sets it apart.
                            Command.Parameters.AddWithValue("@Condition", body.InvoiceFooter);
                            Command.Parameters.AddWithValue("@UserID", username);
                            Command.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            Command.Parameters.AddWithValue("@VisibleIndex", 5);
                            if (connection.State == ConnectionState.Closed)
                            {
                                connection.Open();
                            }
                            SQAdapter.SelectCommand = Command;
                            SQAdapter.Fill(ds, "Data");
                        }

                    }
                    // Reached only when the Entity Framework save, if any, and all four procedure
                    // calls complete, whether or not a settings row was found.
                    response.ResponseCode = "1";
                    response.ResponseDesc = SuccessMessage;
                }
            }
            catch (Exception ex)
            {
                this.LogError("AddBankAccount", ex.Message);
                // Any failure ends here with code "200" and the exception message as the
                // description, including a missing token, user or connection string.
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }
            return response;
        }


        /// <summary>
        /// Updates a customer of the caller's company through spUPDateCustomerClothing and
        /// interprets the first cell the procedure returns: "1" means success, and any other value
        /// is passed back as the error text.
        /// </summary>
        public Response UPDateCustomer(UPDateCustomerParameters body)
        {

            Response response = new Response();
            string username = "";
            try
            {
                using (var _context = new AppDbContext())
                {

                    var token = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = _context.Tokens.SingleOrDefault(u => u.Text == token);

                        username = tok.UserName;
                    }
                    // A null user here makes user.Company throw below, and the catch reports that
                    // as a "200" response.
                    var user = _context.User.SingleOrDefault(u => u.UserName == username);
                    using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {

                        using (SqlCommand Command = new SqlCommand("spUPDateCustomerClothing", connection))
                        {
                            ds = new DataSet("Data");
                            Command.CommandType = CommandType.StoredProcedure;
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@Company", user.Company);
                            Command.Parameters.AddWithValue("@CustomerNo", body.CustomerNo);
                            Command.Parameters.AddWithValue("@CustomerName", body.CustomerName);
                            Command.Parameters.AddWithValue("@MobileNo", body.MobileNo);
                            Command.Parameters.AddWithValue("@Email", body.Email);
                            Command.Parameters.AddWithValue("@UserID", username);
                            Command.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            Command.Parameters.AddWithValue("@PhysicalAddress", body.PhysicalAddress);
                            Command.Parameters.AddWithValue("@County", body.County);

                            // The connection is created just above and is always closed at this
                            // point; the check keeps the same pattern as the multi-call methods.
                            if (connection.State == ConnectionState.Closed)
                            {
                                connection.Open();
                            }

                            SQAdapter.SelectCommand = Command;
                            SQAdapter.Fill(ds, "Data");

                            // An empty result has no procedure message to show, so it is reported
                            // with the generic "Error" text.
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                //Customer updated successfully
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    response.ResponseCode = "1";

                                    response.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    response.ResponseCode = "200";
                                    // Any value other than "1" becomes the description; for
                                    // example a returned "0" gives ResponseCode "200" and
                                    // ResponseDesc "0".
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
                this.LogError("UPDateCustomer", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Writes the branch's header details (dealers, office address, phone numbers, email,
        /// currency and company name) through spUPDateBranchOtherInformation. It uses the same
        /// first-cell result convention as UPDateCustomer.
        /// </summary>
        public Response UPDateBranchOtherInformation(UPDateBranchOtherInformationParameters body)
        {

            Response response = new Response();
            string username = "";
            try
            {
                using (var _context = new AppDbContext())
                {

                    var token = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = _context.Tokens.SingleOrDefault(u => u.Text == token);

                        username = tok.UserName;
                    }
                    var user = _context.User.SingleOrDefault(u => u.UserName == username);
                    using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {

                        using (SqlCommand Command = new SqlCommand("spUPDateBranchOtherInformation", connection))
                        {
                            ds = new DataSet("Data");
                            Command.CommandType = CommandType.StoredProcedure;
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@Company", user.Company);
                            // Branch comes from the body, while Company always comes from the
                            // token's user, so the procedure receives the branch together with the
                            // caller's company.
                            Command.Parameters.AddWithValue("@Branch", body.Branch);
                            Command.Parameters.AddWithValue("@DealersIn", body.DealersIn);
                            Command.Parameters.AddWithValue("@OfficeAddress", body.OfficeAddress);
                            Command.Parameters.AddWithValue("@TelNos", body.TelNos);
                            Command.Parameters.AddWithValue("@Email", body.Email);
                            Command.Parameters.AddWithValue("@Currency", body.Currency);
                            Command.Parameters.AddWithValue("@CompanyName", body.CompanyName);
                            Command.Parameters.AddWithValue("@UserID", username);
                            Command.Parameters.AddWithValue("@WorkStation", Environment.MachineName);


                            if (connection.State == ConnectionState.Closed)
                            {
                                connection.Open();
                            }

                            SQAdapter.SelectCommand = Command;
                            SQAdapter.Fill(ds, "Data");

                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // Column 0 of row 0 is the status: "1" gives success, and anything
                                // else is returned as the error description.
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
                                // No rows means the procedure produced no status, which is
                                // answered with the generic "Error".
                                response.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError("UPDateBranchOtherInformation", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Accepts a raw multipart upload, stores it on disk as the company's logo, and then saves
        /// the same bytes to the database through sp_SaveAgencyLogos. PDFs are kept as uploaded;
        /// every other file is converted to TIFF first.
        /// </summary>
        public Response AddLogo(Stream body)
        {

            // Filled in one of the two branches below and used both for the disk file and for the
            // @Logo parameter, so disk and database receive identical bytes.
            byte[] fileBytes = null;
            string logoFileName = null;
            Response response = new Response();
            string username = "";
            try
            {
                using (var _context = new AppDbContext())
                {

                    var token = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = _context.Tokens.SingleOrDefault(u => u.Text == token);

                        username = tok.UserName;
                    }
                    var user = _context.User.SingleOrDefault(u => u.UserName == username);

                    // MultipartParser reads the request stream. When its Success is false, the
                    // method answers "200" with "Failed" and touches neither disk nor database.
                    var parser = new MultipartParser(body);

                    if (parser.Success)
                    {

                        // Anything after the first '?' is dropped before the extension is taken;
                        // for example "logo.png?v=2" gives "logo.png" and the extension ".png".
                        var filename = parser.Filename.Split('?');
                        string fileExt = Path.GetExtension(filename[0]);

                        // The comparison is exact and case-sensitive, so "report.PDF" has the
                        // extension ".PDF" and goes through the TIFF conversion instead.
                        if (fileExt == ".pdf")
                        {
                            fileBytes = parser.FileContents;
                            // The stored name depends only on the company; for example company
                            // "C01" gives "C01#logo.pdf", so each PDF upload replaces the previous
                            // PDF logo.
                            logoFileName = user.Company + "#logo.pdf";
                        }
                        else
                        {
                            fileBytes = GlobalMethod.ConvertImageToTiff(parser.FileContents);
                            logoFileName = Path.GetFileNameWithoutExtension(filename[0]);

                            // Company "C01" yields "C01#logo.tiff", so a PDF logo and a TIFF logo
                            // for the same company can exist side by side on disk.
                            logoFileName = user.Company + "#logo.tiff";
                        }


                        // documentsPath is joined by plain concatenation, so it must end with a
                        // directory separator for Logos to become a subfolder of it.
                        var path = this.documentsPath + "Logos";
                        if (!Directory.Exists(path))
                        {
                            // CreateDirectory also creates any missing parent folders along the
                            // path.
                            Directory.CreateDirectory(path);
                        }
                        // combine the path and filename to create an absolute path
                        var combinedPath = Path.Combine(path, logoFileName);
                        // check file does not exist before writing it
                        if (!File.Exists(combinedPath))
                        {
                            File.WriteAllBytes(combinedPath, fileBytes);
                        }
                        else
                        {
                            var docParams = new DeleteDocumentFromFolderParameters()
                            {
                                Path = path,
                                DocumentName = logoFileName
                            };
                            // DeleteDocumentFromFolder returns "1" when the file was deleted or is
                            // already gone, and otherwise returns the exception message.
                            string deleted = DeleteDocumentFromFolder(docParams);
                            if (deleted == "1")
                            {
                                File.WriteAllBytes(combinedPath, fileBytes);
                            }
                            else
                            {
                                // Throwing here routes the delete error message through the catch
                                // as the response description, and the old logo file stays in
                                // place.
                                throw new ArgumentException(deleted);
                            }
                        }

                        // Checked again so the database is updated only when a file is actually
                        // present at the target path.
                        if (File.Exists(combinedPath))
                        {

                            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                            {
                                using (SqlCommand Command = new SqlCommand("sp_SaveAgencyLogos", connection))
                                {
                                    ds = new DataSet("Data");
                                    Command.CommandType = CommandType.StoredProcedure;
                                    Command.Parameters.Clear();
                                    // The procedure receives the company code under the name
                                    // @AdminCode.
                                    Command.Parameters.AddWithValue("@AdminCode", user.Company);
                                    Command.Parameters.AddWithValue("@Logo", fileBytes);
                                    Command.Parameters.AddWithValue("@UserID", username);
                                    Command.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                                    if (connection.State == ConnectionState.Closed)
                                    {
                                        connection.Open();
                                    }
                                    SQAdapter.SelectCommand = Command;
                                    SQAdapter.Fill(ds, "Data");
                                }
                            }
                        }
                        // Success is reported whenever the upload parsed and no exception
                        // occurred, even if the database step was skipped because no file was
                        // found.
                        response.ResponseCode = "1";
                        response.ResponseDesc = SuccessMessage;
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = "Failed";
                    }
                }

            }

            catch (Exception ex)
            {
                this.LogError("SaveLogo", ex.Message);
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                return response;
            }
            return response;
        }


        /// <summary>
        /// DeleteDocumentFromFolder
        /// </summary>
        /// <param name="body">Folder path and document name.</param>
        /// <returns>"1" when the document is deleted or absent, otherwise the error message</returns>    
        public string DeleteDocumentFromFolder(DeleteDocumentFromFolderParameters body)
        {
            string responseCode = "";
            try
            {

                // A missing file counts as success, so callers such as AddLogo can write the file
                // afterwards. Only an exception from File.Delete, such as a file in use or missing
                // permission, produces a different result.
                if (File.Exists(Path.Combine(body.Path, body.DocumentName)))
                {
                    File.Delete(Path.Combine(body.Path, body.DocumentName));
                    responseCode = "1";
                }
                else
                {
                    responseCode = "1"; //document doesn't exist in path
                }
            }
            catch (Exception ex)
            {
                this.LogError("DeleteDocumentFromFolder", ex.Message);
                // The message replaces "1", so callers detect failure by any returned value other
                // than "1".
                responseCode = ex.Message;
            }

            return responseCode;
        }
        /// <summary>
        /// Fetches the lookup data for the POS invoice screen of one branch in a single call to
        /// spGetDropdownValuesPOSInvoiceDetails. It copies six text columns from the first returned
        /// row into the response.
        /// </summary>
        public POSInvoiceDetailsResponse GetDropdownValuesPOSInvoiceDetails(string Branch)
        {
            POSInvoiceDetailsResponse response = new POSInvoiceDetailsResponse();
            try
            {
                using (var _context = new AppDbContext())
                {

                    var token = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = _context.Tokens.SingleOrDefault(u => u.Text == token);

                        // username is a member of Service rather than a local here, and it is
                        // assigned only when a Token header is sent.
                        username = tok.UserName;
                    }
                    var user = _context.User.SingleOrDefault(u => u.UserName == username);
                    using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand Command = new SqlCommand("spGetDropdownValuesPOSInvoiceDetails", connection))
                        {
                            ds = new DataSet("Data");
                            Command.CommandType = CommandType.StoredProcedure;
                            Command.Parameters.Clear();
                            Command.CommandTimeout = 600000000;
                            Command.Parameters.AddWithValue("@Company", user.Company);
                            Command.Parameters.AddWithValue("@Branch", Branch);
                            if (connection.State == ConnectionState.Closed)
                            {
                                connection.Open();
                            }
                            SQAdapter.SelectCommand = Command;
                            SQAdapter.Fill(ds, "Data");
                            // Unlike UPDateCustomer, results are read by column name: ResponseCode
                            // decides success, and ResponseDesc carries the failure text.
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                if (ds.Tables["Data"].Rows[0]["ResponseCode"].ToString() == "1")
                                {
                                    response.ResponseCode = "1";
                                    response.ResponseDesc = SuccessMessage;
                                    // Each field is copied with ToString, so a NULL column arrives
                                    // as DBNull and becomes an empty string rather than null.
                                    response.companyheader = ds.Tables["Data"].Rows[0]["companyheader"].ToString();
                                    response.currencies = ds.Tables["Data"].Rows[0]["currencies"].ToString();
                                    response.invoiceConditions = ds.Tables["Data"].Rows[0]["invoiceConditions"].ToString();
                                    response.reportsThemeColors = ds.Tables["Data"].Rows[0]["reportsThemeColors"].ToString();
                                    response.banks = ds.Tables["Data"].Rows[0]["banks"].ToString();
                                    response.counties = ds.Tables["Data"].Rows[0]["counties"].ToString();
                                }
                                else
                                {
                                    response.ResponseCode = "200";
                                    response.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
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
                // Unlike the Response-returning methods above, the catch has no return of its own
                // and falls through to the single return at the end.
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                this.LogError("GetDropdownValuesPOSInvoiceDetails", ex.Message);
            }
            return response;
        }
        /// <summary>
        /// Deletes one bank account of the caller's company by account number through
        /// sp_REBDeleteBankAccount. The outcome is decided by the ResponseCode and ResponseDesc
        /// columns of the first returned row.
        /// </summary>
        public Response DeleteBankAccount(DeleteBankAccountParameters body)
        {

            Response response = new Response();

            try
            {
                using (var _context = new AppDbContext())
                {

                    var token = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (token != null)
                    {
                        var tok = _context.Tokens.SingleOrDefault(u => u.Text == token);

                        // Assigns the shared username member, which is also sent below as @UserID.
                        username = tok.UserName;
                    }
                    var user = _context.User.SingleOrDefault(u => u.UserName == username);
                    using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand Command = new SqlCommand("sp_REBDeleteBankAccount", connection))
                        {
                            ds = new DataSet("Data");
                            Command.CommandType = CommandType.StoredProcedure;
                            Command.Parameters.Clear();
                            Command.CommandTimeout = 600000000;
                            Command.Parameters.AddWithValue("@Company", user.Company);
                            // The account number is passed together with the caller's company; the
                            // procedure receives no other key for the account.
                            Command.Parameters.AddWithValue("@AccNumber", body.AccNumber);
                            Command.Parameters.AddWithValue("@UserID", username);
                            Command.Parameters.AddWithValue("@WorkStation", Environment.MachineName);
                            if (connection.State == ConnectionState.Closed)
                            {
                                connection.Open();
                            }
                            SQAdapter.SelectCommand = Command;
                            SQAdapter.Fill(ds, "Data");
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                // A ResponseCode of "1" means the deletion succeeded; any other
                                // code returns the procedure's ResponseDesc text with "200".
                                if (ds.Tables["Data"].Rows[0]["ResponseCode"].ToString() == "1")
                                {
                                    response.ResponseCode = "1";
                                    response.ResponseDesc = SuccessMessage;

                                }
                                else
                                {
                                    response.ResponseCode = "200";
                                    response.ResponseDesc = ds.Tables["Data"].Rows[0]["ResponseDesc"].ToString();
                                }

                            }
                            else
                            {
                                // No rows means the procedure reported nothing, so the generic
                                // "Error" is returned.
                                response.ResponseCode = "200";
                                response.ResponseDesc = "Error";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
                // The error is logged after the response fields are set, and the same response
                // object is returned below.
                this.LogError("DeleteBankAccount", ex.Message);
            }
            return response;
        }
    }
}
