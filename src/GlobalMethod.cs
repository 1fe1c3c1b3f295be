/*
 * Static helpers used across the service: a fixed time-zone id, six-digit codes, first names,
 * error and text logging beside the program, SMTP mail, TIFF conversion and HTML e-mail bodies.
 * Each Process method chooses the placeholder keys for one kind of message and hands them, with a
 * template file name, to Fill, which returns the finished HTML or the marker "2". LogError
 * receives the failures of SendEmail and Fill, so neither of them throws to its caller. The only
 * state is the two read-only values at the top.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using BradaBex.Models;

namespace BradaBex
{
    // Helpers shared by the service: time zone, codes, names, logging, mail and the e-mail templates.
    public static class GlobalMethod
    {
        /// <summary>
        /// DraranixTokenBuilder passes this as the target zone id when it converts the clock for
        /// token times.
        /// </summary>
        public const string timezone = "Africa/Nairobi";

        /// <summary>
        /// Resolved once from the application base directory; every template name given to Fill is
        /// a file name inside this folder.
        /// </summary>
        public static readonly string pathToEmailTemplates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EmailTemplates");

        // Six digits, never a leading zero (the code is kept as a long).
        public static long RandomNumberOnLogin()
        {
            // Four random bytes are read as an unsigned int (0 to 4,294,967,295). Taking % 900000
            // maps it to 0-899,999, and adding 100000 gives 100000-999999. For example, 1,234,567
            // % 900000 = 334,567, which gives the code 434,567.
            byte[] bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return 100000 + BitConverter.ToUInt32(bytes, 0) % 900000;
        }

        public static string GetFirstName(string fullName)
        {
            // Null, empty or blank input returns an empty string instead of throwing.
            if (string.IsNullOrWhiteSpace(fullName))
                return "";
            // Splits on spaces only and skips runs of them, so "  ab  cd " gives "ab"; a tab stays
            // inside the first part.
            return fullName.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0];
        }

        // As Service.LogError: a line in Error.yyyy-MM-dd.log beside the program and a row through Security.SaveError.
        public static void LogError(string function, string error)
        {
            try
            {
                error = "Error in " + function + ":\r\n" +
                        "Time: " + error;

                // The date in the file name comes from local DateTime.Now, so entries roll into a
                // new file at local midnight.
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Error.{0:yyyy-MM-dd}.log", DateTime.Now)), error + Environment.NewLine);

                // The database copy is written only if the file append succeeded, because both
                // steps share one try block.
                Security security = new Security()
                {
                    ErrorDescription = error,
                    ErrorModule = function
                };
                security.SaveError();
            }
            catch (Exception ex)
            {
                // Any failure is swallowed, so logging never throws into its caller.
                ex.Data.Clear();
            }
        }

        public static void WriteToFile(string text, string fileName)
        {
            // Nothing is caught here, so an I/O error goes back to the caller; ".txt" is added to
            // the name given.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName + ".txt"), text + Environment.NewLine);
        }

        // A failed send is logged, not thrown: the mail is a notification after the work is done.
        public static void SendEmail(EmailCredentialParameters cred, string subject, string body, string to, byte[] attachment, string attachmentName)
        {
            try
            {
                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(cred.Sender, cred.CompanyName);
                    // MailAddressCollection.Add also takes several addresses separated by commas.
                    // A malformed address throws, and the catch below logs it.
                    mail.To.Add(to);
                    mail.Subject = subject;
                    mail.Body = body;
                    mail.IsBodyHtml = true;
                    // UTF-8 bodies go out in base64, wrapped, so that long lines (an embedded logo) pass SMTP.
                    mail.BodyEncoding = System.Text.Encoding.UTF8;
                    // The attachment stream belongs to the message and is disposed with it when
                    // the using block ends.
                    if (attachment != null)
                        mail.Attachments.Add(new Attachment(new MemoryStream(attachment), attachmentName));

                    using (SmtpClient smtp = new SmtpClient(cred.ServerName, Convert.ToInt32(cred.Port)))
                    {
                        smtp.EnableSsl = false;
                        // Credentials are set only when a password is configured, and the user
                        // name falls back to Sender when it is empty. With no password, the client
                        // sends no credentials.
                        if (!string.IsNullOrEmpty(cred.Password))
                        {
                            smtp.UseDefaultCredentials = false;
                            smtp.Credentials = new NetworkCredential(string.IsNullOrEmpty(cred.UserName) ? cred.Sender : cred.UserName, cred.Password);
                        }
                        smtp.Send(mail);
                    }
                }
            }
            catch (Exception ex)
            {
                // The recipient is logged with the message, so a failed notification can be traced
                // to its address.
                LogError("SendEmail", to + ": " + ex.Message);
            }
        }

        public static byte[] ConvertImageToTiff(byte[] image)
        {
            // Any image format GDI+ can decode is re-encoded as TIFF. Bytes that are not an image
            // make Image.FromStream throw, and nothing here catches that.
            using (MemoryStream input = new MemoryStream(image))
            using (Image img = Image.FromStream(input))
            using (MemoryStream output = new MemoryStream())
            {
                img.Save(output, ImageFormat.Tiff);
                return output.ToArray();
            }
        }

        public static string ProcessVerificationCode(VerificationCodeParameters p, string template)
        {
            return Fill(template, null, "name", p.name, "code", p.code.ToString(), "companyname", p.companyname);
        }

        public static string ProcessUserRegistration(SendNotificationToUserOnRegistrationParameters p, string template)
        {
            return Fill(template, null, "name", p.name, "username", p.username, "password", p.password, "url", p.url,
                "companyname", p.companyname, "Email", p.Email, "MobileNo", p.MobileNo);
        }

        public static string ProcessnotificationToLeadsOnStepOne(SendNotificationToLeadOnStepOneParameters p, string template)
        {
            return Fill(template, null, "name", p.name, "username", p.username, "password", p.password, "url", p.url,
                "companyname", p.companyname, "Email", p.Email);
        }

        public static string ProcessInvoiceReviewNotification(SendInvoiceCycleNotificationParameters p, string template)
        {
            // Neither this body nor the petty-cash or stock-transfer bodies pass a companyname of
            // their own, so that placeholder comes from SMSEmailAndCompanyDetails. When those
            // details are null, {companyname} stays in the HTML unreplaced.
            return Fill(template, p.SMSEmailAndCompanyDetails, "name", p.name, "invoiceno", p.invoiceno, "invoicedate", p.invoicedate,
                "customername", p.customername, "idno", p.idno, "pinno", p.pinno,
                "transactionsConfirmationUrl", p.transactionsConfirmationUrl, "Email", p.Email);
        }

        public static string ProcessPettyCashAllocationToManagementNotification(SendPettyCashAllocationNotificationParameters p, string template)
        {
            // Management and requester messages use the same keys; only the template file differs.
            return PettyCash(p, template);
        }

        public static string ProcessPettyCashAllocationToRequesterNotification(SendPettyCashAllocationNotificationParameters p, string template)
        {
            return PettyCash(p, template);
        }

        public static string ProcessStockTransferNotification(SendStocksTransferNotificationParameters p, string template)
        {
            // All four stock-transfer messages share one set of keys, so any template may use any
            // of them. A key the template does not contain is simply not found.
            return StocksTransfer(p, template);
        }

        public static string ProcessStockTransferNotificationToManagement(SendStocksTransferNotificationParameters p, string template)
        {
            return StocksTransfer(p, template);
        }

        public static string ProcessStocksTransferNotificationToInitiatorOnApproval(SendStocksTransferNotificationParameters p, string template)
        {
            return StocksTransfer(p, template);
        }

        public static string ProcessStocksTransferNotificationToManagementOnApproval(SendStocksTransferNotificationParameters p, string template)
        {
            return StocksTransfer(p, template);
        }

        private static string PettyCash(SendPettyCashAllocationNotificationParameters p, string template)
        {
            return Fill(template, p.SMSEmailAndCompanyDetails, "name", p.name, "refno", p.refno, "branch", p.branch, "amount", p.amount,
                "date", p.date, "doneby", p.doneby, "transactionsConfirmationUrl", p.transactionsConfirmationUrl, "Email", p.Email);
        }

        private static string StocksTransfer(SendStocksTransferNotificationParameters p, string template)
        {
            // systemUrl is a key separate from url, which comes from the company details.
            return Fill(template, p.SMSEmailAndCompanyDetails, "name", p.name, "refno", p.refno, "from", p.from, "to", p.to,
                "date", p.date, "transferedby", p.transferedby, "status", p.status, "doneby", p.doneby, "reason", p.reason,
                "transactionsConfirmationUrl", p.transactionsConfirmationUrl, "systemUrl", p.systemUrl, "Email", p.Email);
        }

        // Reads the template from pathToEmailTemplates and puts each value (HTML-encoded) in place of {key},
        // with the company's details when given; "2" when it cannot.
        private static string Fill(string template, SMSEmailAndCompanyDetailsResponse company, params string[] pairs)
        {
            try
            {
                // A missing file or folder throws and ends in the catch below.
                string html = File.ReadAllText(Path.Combine(pathToEmailTemplates, template));
                // Company values are appended after the caller's. Each placeholder is consumed by
                // its first replacement, so a key the caller already supplied keeps the caller's
                // value.
                if (company != null)
                    pairs = pairs.Concat(new[] { "logourl", company.logourl, "url", company.url, "CompanyEmail", company.CompanyEmail,
                        "CompanyMobileNo", company.CompanyMobileNo, "companyname", company.companyname }).ToArray();
                // Pairs are read as a key followed by its value, so an odd count throws
                // IndexOutOfRange at the last key and yields "2". A null value becomes empty.
                // Encoding turns < into &lt;, so a value shows as text rather than markup.
                // Matching is case-sensitive, so {email} is not {Email}.
                for (int i = 0; i < pairs.Length; i += 2)
                    html = html.Replace("{" + pairs[i] + "}", WebUtility.HtmlEncode(pairs[i + 1] ?? ""));
                return html;
            }
            catch (Exception ex)
            {
                LogError("EmailTemplate " + template, ex.Message);
                // A caller that sends the result without checking it would mail the bare text 2.
                return "2";
            }
        }
    }
}
