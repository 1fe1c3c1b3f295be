/*
 * Registers sales leads, prices their quotes through stored procedures, and emails new leads a
 * generated login password. AddLeadsStepOne first checks that the email template exists, then runs
 * spSaveLeadsStepOne and splits its '?'-separated output into a status, a message and SMS and SMTP
 * settings. It stores MibeviaCryptoEngine.Encrypt of the new password on the matching Leads row,
 * then passes everything to SendNotificationToLeadOnEmailRegistration. CalculateLeadsQuote and
 * AddLeadsQuote send quote details to their procedures and copy responseCode and responseDesc from
 * the first result row; AddLeadsQuote finds the lead through the Token request header. All four
 * reuse the ds and SQAdapter fields of Service, and any exception comes back as code "200" with
 * its message.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Web;
using RestClient = RestSharp.RestClient;
using System.Web;
using System.IO;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using BradaBex.Models;

namespace BradaBex
{
    public partial class Service : IService
    {
        /// <summary>
        /// The result codes are "1" when the procedure accepted the lead and the email step raised
        /// no error, "201" when the procedure reports a status other than "1" or returns only one
        /// part, and "200" when the email step failed or any exception was thrown.
        /// </summary>
        public Response AddLeadsStepOne(AddLeadsStepOneParameters body)
        {
            Response res = new Response();
            // lst holds the procedure's output parameter split on '?'; every later branch reads it
            // by position.
            string[] lst = null;
            string password = "";
            try
            {
                // The template is checked before any database work, so a missing template fails
                // the request before the procedure saves the lead.
                string path = System.IO.Path.Combine(GlobalMethod.pathToEmailTemplates, "notificationToLeadsOnStepOne.html");
                if (!System.IO.File.Exists(path))
                {
                    throw new ArgumentException("Email template not found");
                }
                using (AppDbContext dbContext = new AppDbContext())
                {
                    using (SqlConnection sqlCon = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spSaveLeadsStepOne", sqlCon))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;

                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Username", body.Username);
                            cmd.Parameters.AddWithValue("@Country", body.Country);
                            cmd.Parameters.AddWithValue("@Email", body.Email);
                            cmd.Parameters.AddWithValue("@DateDone", Convert.ToDateTime(body.DateDone));
                            // The procedure reports its outcome only through this output
                            // parameter, not a result set, so ExecuteNonQuery is enough here.
                            cmd.Parameters.Add("@Response", SqlDbType.VarChar, 4000);
                            cmd.Parameters["@Response"].Direction = ParameterDirection.Output;
                            // The connection was just created, so it is always Closed at this
                            // point and the check simply opens it.
                            if (sqlCon.State == System.Data.ConnectionState.Closed)
                            {
                                sqlCon.Open();
                            }
                            cmd.ExecuteNonQuery();

                            // An output of "1?Saved?{sms json}?{smtp json}" yields lst[0] "1",
                            // lst[1] "Saved", lst[2] the SMS settings and lst[3] the SMTP
                            // settings. A success status with fewer than four parts throws on
                            // indexing and ends in the catch block as "200".
                            lst = cmd.Parameters["@Response"].Value.ToString().Split('?');
                            if (lst.Length > 1)
                            {
                                // Only the exact text "1" counts as success; any other first part
                                // takes the "201" branch below.
                                if (lst.ToList()[0] == "1")
                                {
                                    // Builds the password as "L", the random number, then "@s";
                                    // for example, 482913 gives "L482913@s".
                                    password = "L" + GlobalMethod.RandomNumberOnLogin().ToString() + "@s";
                                    res.ResponseCode = "1";
                                    res.ResponseDesc = lst.ToList()[1];
                                    // Both settings strings are parsed as dynamic JSON, so the
                                    // property names read below must match the JSON keys exactly,
                                    // with lower-case keys except CompanyName.
                                    dynamic smsServerSettings = JsonConvert.DeserializeObject(lst.ToList()[2]);
                                    dynamic smtpServerSettings = JsonConvert.DeserializeObject(lst.ToList()[3]);

                                    SMSSettingsParameters smsSettings = new SMSSettingsParameters()
                                    {
                                        SMSURL = smsServerSettings.smsurl,
                                        UserName = smsServerSettings.username,
                                        APIKey = smsServerSettings.apikey,
                                        SenderID = smsServerSettings.senderid
                                    };
                                    smtpServerParameters smtpServer = new smtpServerParameters()
                                    {
                                        ServerName = smtpServerSettings.servername,
                                        Sender = smtpServerSettings.sender,
                                        Port = smtpServerSettings.port,
                                        UserName = smtpServerSettings.username,
                                        Password = smtpServerSettings.password,
                                        Url = smtpServerSettings.url,
                                        CompanyName = smtpServerSettings.CompanyName
                                    };
                                    // username is set to the email because AuthentificationLeads
                                    // looks leads up by email, while name carries the display
                                    // Username.
                                    SendNotificationToLeadOnStepOneParameters parm = new SendNotificationToLeadOnStepOneParameters()
                                    {
                                        Email = body.Email,
                                        name = body.Username,
                                        username = body.Email,
                                        url = systemurl,
                                        password = password,
                                        companyname = companyname,
                                        SMSSettings = smsSettings,
                                        smtpServer = smtpServer
                                    };

                                    // SingleOrDefault throws when more than one Leads row has this
                                    // email. When no row exists, no password is stored but the
                                    // notification is still sent.
                                    Leads lead = dbContext.Leads.Where(u => u.Email == body.Email).SingleOrDefault();
                                    if (lead != null)
                                    {
                                        lead.Password = MibeviaCryptoEngine.Encrypt(password, true);
                                        dbContext.SaveChanges();
                                    }
                                    // The password is saved before sending, so it stays stored
                                    // even if the email fails.
                                    Response sent = SendNotificationToLeadOnEmailRegistration(parm);
                                    if (sent.ResponseCode != "1")
                                    {
                                        // A failed send replaces the success code "1" with "200"
                                        // and passes on the sender's description.
                                        res.ResponseCode = "200";
                                        res.ResponseDesc = sent.ResponseDesc;
                                    }
                                }
                                else
                                {
                                    // The second part of the output carries the procedure's reason
                                    // for refusing the lead.
                                    res.ResponseCode = "201";
                                    res.ResponseDesc = lst.ToList()[1];
                                }
                            }
                            else
                            {
                                res.ResponseCode = "201";
                                res.ResponseDesc = "Error in the request";
                            }

                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // The log key has the form email?username?AddLeadsStepOne.
                GlobalMethod.LogError(body.Email + "?" + body.Username + "?AddLeadsStepOne", exc.Message);
                res.ResponseCode = "200";
                res.ResponseDesc = exc.Message;
            }
            return res;
        }

        /// <summary>
        /// Sends the credentials email only when the SMTP settings carry a Sender. It returns "1"
        /// when no sender is set and when template processing returns "2"; only an exception
        /// produces "200".
        /// </summary>
        public Response SendNotificationToLeadOnEmailRegistration(SendNotificationToLeadOnStepOneParameters body)
        {
            Response res = new Response();
            try
            {
                if (body.smtpServer.Sender != null)
                {
                    // Uses the same template file that AddLeadsStepOne checks for before saving
                    // the lead.
                    var emailMessage = GlobalMethod.ProcessnotificationToLeadsOnStepOne(body, "notificationToLeadsOnStepOne.html");
                    if (emailMessage != "2")
                    {
                        EmailCredentialParameters em = new EmailCredentialParameters();
                        em.Sender = body.smtpServer.Sender;
                        em.ServerName = body.smtpServer.ServerName;
                        em.Port = body.smtpServer.Port;
                        em.Password = body.smtpServer.Password;
                        // A null CompanyName makes ToUpper throw, which ends in the catch block as
                        // "200".
                        em.CompanyName = body.smtpServer.CompanyName.ToUpper();
                        em.UserName = body.smtpServer.UserName;
                        // body.username holds the lead's email, so the subject ends with that
                        // email.
                        var subject = "System account credentials_" + body.username;
                        GlobalMethod.SendEmail(em, subject, emailMessage, body.Email, null, "");
                    }

                }
                res.ResponseCode = "1";
                res.ResponseDesc = SuccessMessage;
            }
            catch (Exception exc)
            {
                // Errors from this method are logged under the "SendOTP" label.
                GlobalMethod.LogError("SendOTP", exc.Message);
                res.ResponseCode = "200";
                res.ResponseDesc = exc.Message;
            }
            return res;
        }

        /// <summary>
        /// Runs spCalculateLeadsQuote and returns the codes from the first result row. An empty
        /// result leaves ResponseCode and ResponseDesc as a new Response has them.
        /// </summary>
        public Response CalculateLeadsQuote(CalculateLeadsQuoteParameters body)
        {
            Response res = new Response();
            try
            {
                using (SqlConnection sqlCon = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("spCalculateLeadsQuote", sqlCon))
                    {
                        ds = new DataSet("Data");
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Clear();
                        // Unlike AddLeadsQuote, the email comes from the request body, not from a
                        // Token header.
                        cmd.Parameters.AddWithValue("@CompanyType", body.CompanyType);
                        cmd.Parameters.AddWithValue("@Email", body.Email);
                        cmd.Parameters.AddWithValue("@BusinessType", body.BusinessType);
                        cmd.Parameters.AddWithValue("@OtherBusinessType", null); 
                        cmd.Parameters.AddWithValue("@County", body.County);
                        cmd.Parameters.AddWithValue("@OtherCounty", body.OtherCounty);
                        cmd.Parameters.AddWithValue("@Town", body.Town);
                        cmd.Parameters.AddWithValue("@NoOfUsers", body.NoOfUsers);
                        cmd.Parameters.AddWithValue("@HostingType", null);
                        cmd.Parameters.AddWithValue("@HostingPaymode", null);
                        // DateDone is parsed and then passed as text in the fixed yyyy-MM-dd
                        // HH:mm:ss form, not as a DateTime.
                        cmd.Parameters.AddWithValue("@DateDone", Convert.ToDateTime(body.DateDone).ToString("yyyy-MM-dd HH:mm:ss"));
                        if (sqlCon.State == System.Data.ConnectionState.Closed)
                        {
                            sqlCon.Open();
                        }
                        // SQAdapter is a shared field of Service; Fill uses the already open
                        // connection, and the using block closes it.
                        SQAdapter.SelectCommand = cmd;
                        SQAdapter.Fill(ds, "Data");


                        // The procedure's columns are read by the lower-case names responseCode
                        // and responseDesc.
                        if (ds.Tables["Data"].Rows.Count > 0)
                        {
                            res.ResponseCode = ds.Tables["Data"].Rows[0]["responseCode"].ToString();
                            res.ResponseDesc = ds.Tables["Data"].Rows[0]["responseDesc"].ToString();
                        }
                       
                    }
                }
            }
            catch (Exception exc)
            {
                GlobalMethod.LogError(body.Email + "?CalculateLeadsQuote", exc.Message);
                res.ResponseCode = "200";
                res.ResponseDesc = exc.Message;
                return res;
            }
            return res;
        }

        /// <summary>
        /// Saves a full quote for the lead identified by the Token header; the body supplies only
        /// the quote details.
        /// </summary>
        public Response AddLeadsQuote(AddLeadsQuoteParameters body)
        {
          
            string Email = "";
            string LeadsID = "";
            Response res = new Response();
            try
            {
                using (AppDbContext dbContext = new AppDbContext())
                {
                    // When the Token header is missing, Email stays empty, and the Leads lookup
                    // below finds no match.
                    string userToken = WebOperationContext.Current.IncomingRequest.Headers["Token"];
                    if (userToken != null)
                    {
                        // An unknown token leaves token null, so reading Email throws and the
                        // request returns "200".
                        TokenLeads token = dbContext.TokenLeads.Where(u => u.Text == userToken).SingleOrDefault();
                        Email = token.Email;
                    }
                    // Matches the email ignoring case. When no lead matches, SingleOrDefault
                    // returns null, reading LeadsID throws, and the log key starts with an empty
                    // id.
                    LeadsID = dbContext.Leads.Where(u => u.Email.ToLower() == Email.ToLower()).SingleOrDefault().LeadsID.ToString();

                    using (SqlConnection sqlCon = new SqlConnection(ConfigurationManager.ConnectionStrings["conStr"].ConnectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("spSaveLeadsQuote", sqlCon))
                        {
                            ds = new DataSet("Data");
                            cmd.CommandType = CommandType.StoredProcedure;

                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@CompanyType", body.CompanyType);
                            cmd.Parameters.AddWithValue("@Email", Email);
                            cmd.Parameters.AddWithValue("@BusinessType", body.BusinessType);
                            cmd.Parameters.AddWithValue("@OtherBusinessType", body.OtherBusinessType);
                            cmd.Parameters.AddWithValue("@County", body.County);
                            cmd.Parameters.AddWithValue("@OtherCounty", body.OtherCounty);
                            cmd.Parameters.AddWithValue("@Town", body.Town);
                            cmd.Parameters.AddWithValue("@NoOfBranches", body.NoOfBranches);
                            cmd.Parameters.AddWithValue("@NoOfUsers", body.NoOfUsers);
                            cmd.Parameters.AddWithValue("@InstallationAmountPerUser", body.InstallationAmountPerUser);
                            cmd.Parameters.AddWithValue("@TransportFee", body.TransportFee);
                            cmd.Parameters.AddWithValue("@AccomodationFeePerNight", body.AccomodationFeePerNight);
                            cmd.Parameters.AddWithValue("@HostingType", body.HostingType);
                            cmd.Parameters.AddWithValue("@HostingPaymode", body.HostingPaymode);
                            // CurrencyRate is always sent as 140, whatever the body holds.
                            cmd.Parameters.AddWithValue("@CurrencyRate", 140);
                            // Same text date format as CalculateLeadsQuote.
                            cmd.Parameters.AddWithValue("@DateDone", Convert.ToDateTime(body.DateDone).ToString("yyyy-MM-dd HH:mm:ss"));
                            if (sqlCon.State == System.Data.ConnectionState.Closed)
                            {
                                sqlCon.Open();
                            }
                            SQAdapter.SelectCommand = cmd;
                            SQAdapter.Fill(ds, "Data");


                            if (ds.Tables["Data"].Rows.Count > 0)
                            {
                                res.ResponseCode = ds.Tables["Data"].Rows[0]["responseCode"].ToString();
                                res.ResponseDesc = ds.Tables["Data"].Rows[0]["responseDesc"].ToString();
                            }

                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // LeadsID is only set once the lead lookup succeeds, so earlier failures log an
                // empty id.
                GlobalMethod.LogError(LeadsID + "?AddLeadsQuote", exc.Message);
                res.ResponseCode = "200";
                res.ResponseDesc = exc.Message;
                return res;
            }
            return res;
        }

    }
}
