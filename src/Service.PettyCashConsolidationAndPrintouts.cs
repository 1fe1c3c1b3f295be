/*
 * Exposes the petty cash and printout service operations of the Service class. Each operation
 * reads the "Token" request header, looks up the matching Token row and then the User row to learn
 * the caller's company. The petty cash operations then run a stored procedure over the "conStr"
 * connection, filling the class-level ds DataSet through the class-level SQAdapter. The print
 * operations instead forward the company and request fields to BradaBex.sharedapi.Service and
 * return its report bytes as Base64 text. Every result travels in a Response, with ResponseCode
 * "1" for success and "200" for any failure, and the failure's message goes in ResponseDesc.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel.Configuration;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Services;
using iTextSharp.text;
using iTextSharp.text.pdf;
using BradaBex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace BradaBex
{
    public partial class Service : IService
    {
        #region POS SYSTEM 




        /// <summary>
        /// Returns the petty cash balance for one branch up to a given date. It sends the caller's
        /// company, body.Branch and body.DateTo to spGetPettyCashBalance, and puts the first cell
        /// of the first row, as text, in ResponseDesc. The value is not parsed here, so whatever
        /// the procedure returns reaches the client unchanged.
        /// </summary>
        public Response GetPettyCashBalance(PettyCashBalanceParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    // The caller's identity comes only from the "Token" header. When the header is
                    // absent, username stays "" and the user lookup below searches for an empty
                    // user name.
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        // SingleOrDefault returns null when no token row matches and throws when
                        // more than one matches. Either way the catch block turns the outcome into
                        // a "200" response.
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    // The user's Company is used for the stored procedure's @Company, so a caller
                    // can only query the company their token maps to. If no user matches, reading
                    // u.Company throws and the request ends as a "200".
                    User u = context.User.Where(e => e.UserName == username).SingleOrDefault();
                    using (SqlConnection SQLConn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand CMD = new SqlCommand("spGetPettyCashBalance", SQLConn))
                        {
                            // ds is a class member rather than a local, so each call replaces it
                            // with a fresh DataSet named "Data" before filling. The table read
                            // back below is the one Fill names "Data".
                            ds = new DataSet("Data");
                            CMD.CommandType = CommandType.StoredProcedure;
                            CMD.Parameters.Clear();
                            CMD.Parameters.AddWithValue("@Company", u.Company);
                            CMD.Parameters.AddWithValue("@Branch", body.Branch);
                            // Convert.ToDateTime parses with the server's current culture. Text it
                            // cannot parse raises a FormatException, which the catch reports as
                            // code "200".
                            CMD.Parameters.AddWithValue("@ToDate",Convert.ToDateTime(body.DateTo));
                            CMD.CommandTimeout = 600000000;
                            // The connection is opened here, so Fill leaves it open afterwards
                            // instead of closing it. The enclosing using block is what closes it.
                            if (SQLConn.State == ConnectionState.Closed)
                            { SQLConn.Open(); }
                            SQAdapter.SelectCommand = CMD;
                            SQAdapter.Fill(ds, "Data");
                            response.ResponseCode = "1";
                            // This reads row 0, column 0. If the procedure returns no rows, the
                            // indexer throws and the caller gets code "200" with the exception
                            // message instead of a balance.
                            response.ResponseDesc = ds.Tables["Data"].Rows[0][0].ToString();
                        }
                    }

                    
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the operation name with only the exception message;
                // the stack trace is not passed on.
                LogError("GetPettyCashBalance", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Saves a petty cash consolidation from a JSON object sent as text in body.Paragm1. The
        /// object must carry Branch, CurrentBal, TransDate and Remarks. It returns code "1" with
        /// SuccessMessage only when spSavePettyCashConsolidation answers "1" in its first cell.
        /// </summary>
        public Response AddPettyCashConsolidation(GeneralParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                // A malformed or non-object Paragm1 makes JObject.Parse throw, and the catch block
                // reports it as code "200".
                JObject parametersJSON = JObject.Parse(body.Paragm1);
                // JObject.Parse never returns null, so this check does not catch empty input. An
                // empty string already fails in the Parse call above, and comes back as a "200".
                if (parametersJSON == null)
                {
                    throw new System.ArgumentException("Empty parameters");
                }
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User u = context.User.Where(e => e.UserName == username).SingleOrDefault();
                    using (SqlConnection SQLConn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand CMD = new SqlCommand("spSavePettyCashConsolidation", SQLConn))
                        {
                            ds = new DataSet("Data");
                            CMD.CommandType = CommandType.StoredProcedure;
                            CMD.Parameters.Clear();
                            CMD.Parameters.AddWithValue("@Company", u.Company);
                            // A missing key makes the JObject indexer return null, so ToString
                            // throws, and the request fails with code "200" before the procedure
                            // runs. This applies to each of the four keys.
                            CMD.Parameters.AddWithValue("@Branch", parametersJSON["Branch"].ToString());
                            // CurrentBal is sent as a string, not a number, so any numeric
                            // conversion happens inside the stored procedure.
                            CMD.Parameters.AddWithValue("@CurrentBal", parametersJSON["CurrentBal"].ToString());
                            // TransDate is parsed twice: once from JSON to text, then by
                            // Convert.ToDateTime using the server culture.
                            CMD.Parameters.AddWithValue("@TransDate", Convert.ToDateTime(parametersJSON["TransDate"].ToString()));
                            CMD.Parameters.AddWithValue("@Remarks", parametersJSON["Remarks"].ToString());                            
                            // UserID is the name resolved from the token, not a value from the
                            // request body, so the audit user cannot be chosen by the caller.
                            CMD.Parameters.AddWithValue("@UserID", username);
                            // Environment.MachineName is the name of the machine running this
                            // service, not the client's workstation.
                            CMD.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (SQLConn.State == ConnectionState.Closed)
                            { SQLConn.Open(); }
                            SQAdapter.SelectCommand = CMD;
                            SQAdapter.Fill(ds, "Data");
                            // The procedure reports its outcome as the first cell of its result.
                            // "1" means saved, any other text is shown to the caller as the error,
                            // and an empty result becomes the generic "Error".
                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                if (ds.Tables["Data"].Rows[0][0].ToString() == "1")
                                {
                                    response.ResponseCode = "1";
                                    response.ResponseDesc = SuccessMessage;
                                }
                                else
                                {
                                    // For example, if the first cell held a validation message,
                                    // the response would be code "200" with that same message as
                                    // ResponseDesc.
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
                LogError("AddPettyCashConsolidation", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            // The activity log entry is written after the try/catch, so it is recorded whether the
            // save succeeded or failed.
            string activityName = "Adding Petty Cash Consolidation";
            AddActivityLogByNameOnly(activityName);
            return response;
        }
        /// <summary>
        /// Deletes a petty cash consolidation identified by the "DocNo" key in the JSON held in
        /// body.Paragm1. It follows the same token, user and result rules as
        /// AddPettyCashConsolidation, but calls spDeletePettyCashConsolidation.
        /// </summary>
        public Response DeletePettyCashConsolidation(GeneralParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                JObject parametersJSON = JObject.Parse(body.Paragm1);
                if (parametersJSON == null)
                {
                    throw new System.ArgumentException("Empty parameters");
                }
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User u = context.User.Where(e => e.UserName == username).SingleOrDefault();
                    using (SqlConnection SQLConn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand CMD = new SqlCommand("spDeletePettyCashConsolidation", SQLConn))
                        {
                            ds = new DataSet("Data");
                            CMD.CommandType = CommandType.StoredProcedure;
                            CMD.Parameters.Clear();
                            CMD.Parameters.AddWithValue("@Company", u.Company);
                            // DocNo is passed as text. A missing "DocNo" key throws on ToString
                            // and ends the request as code "200".
                            CMD.Parameters.AddWithValue("@DocNo", parametersJSON["DocNo"].ToString());
                            CMD.Parameters.AddWithValue("@UserID", username);
                            CMD.Parameters.AddWithValue("@WorkStation", Environment.MachineName);

                            if (SQLConn.State == ConnectionState.Closed)
                            { SQLConn.Open(); }
                            SQAdapter.SelectCommand = CMD;
                            SQAdapter.Fill(ds, "Data");
                            // "1" in the first cell means deleted. Other text is returned as the
                            // error, and no rows gives "Error".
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
            catch (Exception ex)
            {
                LogError("Delete PettyCashConsolidation", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            // As with the add operation, this log call sits outside the try/catch and runs for
            // failed deletes too.
            string activityName = "Delete Petty Cash Consolidation";
            AddActivityLogByNameOnly(activityName);
            return response;
        }

        /// <summary>
        /// Lists petty cash consolidations for the caller's company and user. It takes no body;
        /// company and user both come from the token.
        /// </summary>
        public Response GetPettyCashConsolidation()
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User u = context.User.Where(e => e.UserName == username).SingleOrDefault();
                    using (SqlConnection SQLConn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand CMD = new SqlCommand("spGetPettyCashConsolidation", SQLConn))
                        {
                            ds = new DataSet("Data");
                            CMD.CommandType = CommandType.StoredProcedure;
                            CMD.Parameters.Clear();
                            CMD.Parameters.AddWithValue("@Company", u.Company);
                            CMD.Parameters.AddWithValue("@UserID", username);
                            CMD.CommandTimeout = 600000000;
                            if (SQLConn.State == ConnectionState.Closed)
                            { SQLConn.Open(); }
                            SQAdapter.SelectCommand = CMD;
                            SQAdapter.Fill(ds, "Data");
                            response.ResponseCode = "1";
                            // JsonConvert serialises a DataTable as a JSON array with one object
                            // per row, keyed by column name. An empty table therefore gives "[]"
                            // with code "1", not a failure.
                            response.ResponseDesc = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables["Data"]);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                LogError("GetPettyCashConsolidation", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Fetches a sales receipt document from the shared API and returns it Base64-encoded.
        /// Unlike the other print operations here, it does not call SMSEmailAndCompanyDetails
        /// first.
        /// </summary>
        public Response PrintSalesReceipt(SalesReceiptParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User user= context.User.Where(e => e.UserName == username).SingleOrDefault();
                    // Company comes from the token's user, while Branch and DocNo come from the
                    // request. body.ReceiptNo is sent as DocNo.
                    BradaBex.sharedapi.SalesReceiptParametersInSharedAPI SalesReceiptParametersInSharedAPI = new BradaBex.sharedapi.SalesReceiptParametersInSharedAPI()
                    {
                        Company=user.Company,
                        Branch=body.Branch,
                        DocNo=body.ReceiptNo
                    };
                    BradaBex.sharedapi.Service SharedAPIService = new BradaBex.sharedapi.Service();
                    // The shared API reports success with its own ResponseCode "1". Any other code
                    // is passed through as a "200" with the shared API's description.
                    BradaBex.sharedapi.ReportResponseInSharedAPI reportResponseInSharedAPI = SharedAPIService.PrintSalesReceipt(SalesReceiptParametersInSharedAPI);
                    if (reportResponseInSharedAPI.ResponseCode == "1")
                    {
                        response.ResponseCode = "1";
                        // The report bytes are sent as Base64 text in ResponseDesc, so the client
                        // must decode them. Each 3 bytes become 4 characters: a 3000-byte file
                        // gives a 4000-character string.
                        response.ResponseDesc = Convert.ToBase64String(reportResponseInSharedAPI.byteArray);
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = reportResponseInSharedAPI.ResponseDesc;
                    }
                        
                }
            }
            catch (Exception ex)
            {
                LogError("PrintSalesReceipt", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Fetches a sales invoice from the shared API. Before requesting it, it checks that the
        /// company's SMS, email and company details can be loaded.
        /// </summary>
        public Response PrintSalesInvoice(SalesReceiptParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User user = context.User.Where(e => e.UserName == username).SingleOrDefault();


                    // This call acts as a gate. A ResponseCode other than "1" is rethrown as an
                    // ArgumentException, so the catch returns that description with code "200" and
                    // no report is requested.
                    SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetailsResponse = SMSEmailAndCompanyDetails(user.Company);
                    if (SMSEmailAndCompanyDetailsResponse.Response.ResponseCode != "1")
                    {
                        throw new System.ArgumentException(SMSEmailAndCompanyDetailsResponse.Response.ResponseDesc);
                    }

                    BradaBex.sharedapi.SalesReceiptParametersInSharedAPI SalesReceiptParametersInSharedAPI = new BradaBex.sharedapi.SalesReceiptParametersInSharedAPI()
                    {
                        Company = user.Company,
                        Branch = body.Branch,
                        DocNo = body.ReceiptNo
                    };
                    BradaBex.sharedapi.Service SharedAPIService = new BradaBex.sharedapi.Service();
                    // The request object has the same shape as the receipt's; only the shared API
                    // method differs.
                    BradaBex.sharedapi.ReportResponseInSharedAPI reportResponseInSharedAPI = SharedAPIService.PrintSalesInvoice(SalesReceiptParametersInSharedAPI);
                    if (reportResponseInSharedAPI.ResponseCode == "1")
                    {
                        response.ResponseCode = "1";
                        response.ResponseDesc = Convert.ToBase64String(reportResponseInSharedAPI.byteArray);
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = reportResponseInSharedAPI.ResponseDesc;
                    }

                }
            }
            catch (Exception ex)
            {
                LogError("PrintSalesInvoice", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Fetches a delivery note from the shared API for body.ReceiptNo. It first passes the same
        /// company details check as the invoice operation.
        /// </summary>
        public Response PrintDeliveryNote(SalesReceiptParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User user = context.User.Where(e => e.UserName == username).SingleOrDefault();
                    SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetailsResponse = SMSEmailAndCompanyDetails(user.Company);
                    if (SMSEmailAndCompanyDetailsResponse.Response.ResponseCode != "1")
                    {
                        throw new System.ArgumentException(SMSEmailAndCompanyDetailsResponse.Response.ResponseDesc);
                    }
                    BradaBex.sharedapi.SalesReceiptParametersInSharedAPI SalesReceiptParametersInSharedAPI = new BradaBex.sharedapi.SalesReceiptParametersInSharedAPI()
                    {
                        Company = user.Company,
                        Branch = body.Branch,
                        DocNo = body.ReceiptNo
                    };
                    BradaBex.sharedapi.Service SharedAPIService = new BradaBex.sharedapi.Service();
                    // On success the report bytes are Base64-encoded into ResponseDesc, as in the
                    // other print operations.
                    BradaBex.sharedapi.ReportResponseInSharedAPI reportResponseInSharedAPI = SharedAPIService.PrintDeliveryNote(SalesReceiptParametersInSharedAPI);
                    if (reportResponseInSharedAPI.ResponseCode == "1")
                    {
                        response.ResponseCode = "1";
                        response.ResponseDesc = Convert.ToBase64String(reportResponseInSharedAPI.byteArray);
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = reportResponseInSharedAPI.ResponseDesc;
                    }

                }
            }
            catch (Exception ex)
            {
                LogError("PrintDeliveryNote", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Builds an invoice preview from the invoice data supplied in the request rather than from
        /// a saved document number. It returns the rendered report as Base64.
        /// </summary>
        public Response PrintSalesInvoicePreview(SalesInvoicePreviewParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User user = context.User.Where(e => e.UserName == username).SingleOrDefault();
                    // The preview is only requested once the company details load with
                    // ResponseCode "1"; otherwise that description comes back with code "200".
                    SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetailsResponse = SMSEmailAndCompanyDetails(user.Company);
                    if (SMSEmailAndCompanyDetailsResponse.Response.ResponseCode != "1")
                    {
                        throw new System.ArgumentException(SMSEmailAndCompanyDetailsResponse.Response.ResponseDesc);
                    }



                        // Every field except Company and UserID is copied straight from the
                        // request body. Company comes from the token's user and UserID is the
                        // token's user name, so neither can be set by the caller.
                        BradaBex.sharedapi.SalesInvoicePreviewParametersInSharedAPI SalesInvoicePreviewParametersInSharedAPI = new BradaBex.sharedapi.SalesInvoicePreviewParametersInSharedAPI()
                        {
                            Company = user.Company,
                            Branch = body.Branch,
                            InvoiceDate = body.InvoiceDate,
                            CustomerNo = body.CustomerNo,
                            CustomerEmail = body.CustomerEmail,
                            CustomerTelNo = body.CustomerTelNo,
                            CustomerAddress = body.CustomerAddress,
                            County=body.County,
                            Condition1 = body.Condition1,
                            Condition2 = body.Condition2,
                            Condition3 = body.Condition3,
                            InvoiceFooter = body.InvoiceFooter,
                            InvoiceDueDate = body.InvoiceDueDate,
                            SpotDiscount = body.SpotDiscount,                            
                            UserID = username,
                            ReportsThemeColor=body.ReportsThemeColor
                        };           
                    BradaBex.sharedapi.Service SharedAPIService = new BradaBex.sharedapi.Service();
                    // Any error the shared API reports is passed to the client as code "200" with
                    // the shared API's own description.
                    BradaBex.sharedapi.ReportResponseInSharedAPI reportResponseInSharedAPI = SharedAPIService.PrintSalesInvoicePreview(SalesInvoicePreviewParametersInSharedAPI);
                    if (reportResponseInSharedAPI.ResponseCode == "1")
                    {
                        response.ResponseCode = "1";
                        response.ResponseDesc = Convert.ToBase64String(reportResponseInSharedAPI.byteArray);
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = reportResponseInSharedAPI.ResponseDesc;
                    }

                }
            }
            catch (Exception ex)
            {
                LogError("PrintSalesInvoicePreview", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Fetches the sales invoice cycles report for body.ReceiptNo. It runs the same company
        /// details check before calling the shared API.
        /// </summary>
        public Response PrintSalesInvoiceCycles(SalesReceiptParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User user = context.User.Where(e => e.UserName == username).SingleOrDefault();
                    SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetailsResponse = SMSEmailAndCompanyDetails(user.Company);
                    if (SMSEmailAndCompanyDetailsResponse.Response.ResponseCode != "1")
                    {
                        throw new System.ArgumentException(SMSEmailAndCompanyDetailsResponse.Response.ResponseDesc);
                    }
                    BradaBex.sharedapi.SalesReceiptParametersInSharedAPI SalesReceiptParametersInSharedAPI = new BradaBex.sharedapi.SalesReceiptParametersInSharedAPI()
                    {
                        Company = user.Company,
                        Branch = body.Branch,
                        DocNo = body.ReceiptNo
                    };
                    BradaBex.sharedapi.Service SharedAPIService = new BradaBex.sharedapi.Service();
                    // Only the shared API method differs from PrintSalesInvoice; the request
                    // fields and the result handling are the same.
                    BradaBex.sharedapi.ReportResponseInSharedAPI reportResponseInSharedAPI = SharedAPIService.PrintSalesInvoiceCycles(SalesReceiptParametersInSharedAPI);
                    if (reportResponseInSharedAPI.ResponseCode == "1")
                    {
                        response.ResponseCode = "1";
                        response.ResponseDesc = Convert.ToBase64String(reportResponseInSharedAPI.byteArray);
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = reportResponseInSharedAPI.ResponseDesc;
                    }

                }
            }
            catch (Exception ex)
            {
                LogError("PrintSalesInvoiceCycles", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Fetches the sales agreement cycles report for body.ReceiptNo. The company details check
        /// and the Base64 result handling match the other print operations.
        /// </summary>
        public Response PrintSalesAgreementCycles(SalesReceiptParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User user = context.User.Where(e => e.UserName == username).SingleOrDefault();
                    SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetailsResponse = SMSEmailAndCompanyDetails(user.Company);
                    if (SMSEmailAndCompanyDetailsResponse.Response.ResponseCode != "1")
                    {
                        throw new System.ArgumentException(SMSEmailAndCompanyDetailsResponse.Response.ResponseDesc);
                    }
                    BradaBex.sharedapi.SalesReceiptParametersInSharedAPI SalesReceiptParametersInSharedAPI = new BradaBex.sharedapi.SalesReceiptParametersInSharedAPI()
                    {
                        Company = user.Company,
                        Branch = body.Branch,
                        DocNo = body.ReceiptNo
                    };
                    BradaBex.sharedapi.Service SharedAPIService = new BradaBex.sharedapi.Service();
                    // A ResponseCode other than "1" from the shared API returns its description
                    // with code "200" and leaves the report out.
                    BradaBex.sharedapi.ReportResponseInSharedAPI reportResponseInSharedAPI = SharedAPIService.PrintSalesAgreementCycles(SalesReceiptParametersInSharedAPI);
                    if (reportResponseInSharedAPI.ResponseCode == "1")
                    {
                        response.ResponseCode = "1";
                        response.ResponseDesc = Convert.ToBase64String(reportResponseInSharedAPI.byteArray);
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = reportResponseInSharedAPI.ResponseDesc;
                    }

                }
            }
            catch (Exception ex)
            {
                LogError("PrintSalesAgreementCycles", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Fetches the retail stock balance report for one branch over a date range. The range's
        /// opening and closing figures are produced by the shared API, not computed here.
        /// </summary>
        public Response PrintStockBalanceRetailWithOpeningAndClosing(PrintStockBalanceRetailWithOpeningAndClosingParameters body)
        {
            Response response = new Response();
            string username = "";
            try
            {
                using (AppDbContext context = new AppDbContext())
                {
                    string tok = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (tok != null)
                    {
                        Token t = context.Tokens.Where(u => u.Text == tok).SingleOrDefault();
                        username = t.UserName;
                    }
                    User user = context.User.Where(e => e.UserName == username).SingleOrDefault();
                    SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetailsResponse = SMSEmailAndCompanyDetails(user.Company);
                    if (SMSEmailAndCompanyDetailsResponse.Response.ResponseCode != "1")
                    {
                        throw new System.ArgumentException(SMSEmailAndCompanyDetailsResponse.Response.ResponseDesc);
                    }
                    // FromDate and ToDate are forwarded as received, without parsing. Date
                    // validation is therefore left to the shared API, whose failure comes back as
                    // a "200".
                    BradaBex.sharedapi.BranchFromDateAndToDateParametersInSharedAPI BranchFromDateAndToDateParametersInSharedAPI = new BradaBex.sharedapi.BranchFromDateAndToDateParametersInSharedAPI()
                    {
                        Company = user.Company,
                        Branch = body.Branch,
                        FromDate = body.FromDate,
                        ToDate = body.ToDate
                    };

                    BradaBex.sharedapi.Service SharedAPIService = new BradaBex.sharedapi.Service();
                    BradaBex.sharedapi.ReportResponseInSharedAPI reportResponseInSharedAPI = SharedAPIService.PrintStockBalanceRetailWithOpeningAndClosing(BranchFromDateAndToDateParametersInSharedAPI);
                    if (reportResponseInSharedAPI.ResponseCode == "1")
                    { 
                        response.ResponseCode = "1";
                        // The stock balance report is returned in the same Base64 form as the
                        // document printouts.
                        response.ResponseDesc = Convert.ToBase64String(reportResponseInSharedAPI.byteArray);
                    }
                    else
                    {
                        response.ResponseCode = "200";
                        response.ResponseDesc = reportResponseInSharedAPI.ResponseDesc;
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the operation name, and the caller receives code "200"
                // with the exception message.
                LogError("PrintStockBalanceRetailWithOpeningAndClosing", ex.Message);

                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
        #endregion
    }
}
