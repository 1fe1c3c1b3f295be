/*
 * Drives the running API's company endpoints over HTTP as the admin user: it adds and deletes bank
 * accounts and checks them against the point-of-sale dropdown, rewrites branch BR2's document
 * header, and uploads a logo and then inspects the file written to disk. Every call carries one
 * shared admin token, and the replies are checked with the Api helpers Ok and Fails. The bank
 * account test deletes the account it adds, and the header test puts BR2 back to fixed values at
 * the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;
using static BradaBex.Tests.Api;

namespace BradaBex.Tests
{
    // The company's bank accounts, a branch's document header and the company logo (a multipart upload).
    public class CompanyTests
    {
        /// <summary>
        /// The login runs on first use, not when the class loads. With PublicationOnly a failed
        /// login is not cached, so a later test tries again; if two tests start together, each may
        /// log in, and one token is kept.
        /// </summary>
        static readonly Lazy<string> Admin = new Lazy<string>(() => LoginTests.Token(), LazyThreadSafetyMode.PublicationOnly);

        static JsonNode Post(string op, object body) => Api.Post(op, body, Admin.Value);

        /// <summary>
        /// The "bankaccounts" field holds JSON as a string, so it is parsed a second time to get
        /// the array. Each entry's "value" is the account number.
        /// </summary>
        static JsonArray BankAccounts() =>
            JsonNode.Parse((string)Ok(Api.Get("GetPOSDropdownValues", Admin.Value))["bankaccounts"]).AsArray();

        /// <summary>
        /// "companyheader" is also a JSON string. Single throws unless the branch has exactly one
        /// header row.
        /// </summary>
        static JsonNode Header(string branch) =>
            JsonNode.Parse((string)Ok(Api.Get("GetDropdownValuesPOSInvoiceDetails/" + branch, Admin.Value))["companyheader"]).AsArray().Single();

        /// <summary>
        /// Sends every header field, so one call sets BR2 completely. The defaults, KES with
        /// "General merchandise", are the values the header test restores at the end.
        /// </summary>
        static object Br2(string dealersIn, string currency = "KES") => new { Branch = "BR2", DealersIn = dealersIn,
            OfficeAddress = "P.O. Box 200-80100, Mombasa", TelNos = "0700000002", Email = "br2@bradabex.test", Currency = currency, CompanyName = "Bradabex Demo Ltd" };

        // POSTs the raw body with the given content type, as the front end's upload does.
        static JsonNode Upload(byte[] body, string contentType)
        {
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, Api.BaseUrl + "AddLogo") { Content = new ByteArrayContent(body) };
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                request.Headers.Add("Token", Admin.Value);
                // The body is parsed whatever the HTTP status, so a failed upload is still read as
                // JSON for Fails.
                return JsonNode.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Builds a one-part form body by hand: the opening boundary line, the part headers naming
        /// field "file", a blank line, the raw bytes, then CRLF and the closing boundary ending in
        /// "--". With boundary "----X", the lines start "------X".
        /// </summary>
        static byte[] Multipart(string boundary, string fileName, byte[] file) =>
            Encoding.ASCII.GetBytes($"--{boundary}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{fileName}\"\r\nContent-Type: image/png\r\n\r\n")
                .Concat(file).Concat(Encoding.ASCII.GetBytes($"\r\n--{boundary}--\r\n")).ToArray();

        [Fact]
        public void AddBankAccountAddsAnAccountThePointOfSaleOffers()
        {
            string number = "TST" + Suffix();
            Ok(Post("AddBankAccount", new { BankCode = "EQUITY", AccNumber = number, AccountName = "Till " + number }));
            var account = BankAccounts().Single(a => (string)a["value"] == number);
            Assert.Equal(("EQUITY", "Equity Bank", "Till " + number), ((string)account["BankCode"], (string)account["BankName"], (string)account["AccountName"]));

            // The same number is rejected whatever the other fields hold. The next case uses
            // number + "X", so only the unknown bank can cause its failure.
            Fails(Post("AddBankAccount", new { BankCode = "EQUITY", AccNumber = number, AccountName = "Again" }), "Bank account " + number + " already exists");
            Fails(Post("AddBankAccount", new { BankCode = "NOSUCH", AccNumber = number + "X", AccountName = "X" }), "Unknown bank NOSUCH");
            Fails(Post("AddBankAccount", new { BankCode = "KCB", AccountName = "No number" }), "Account number is required");
            // Removes the account so it does not build up in the dropdown across runs.
            Ok(Post("DeleteBankAccount", new { AccNumber = number }));
        }

        [Fact]
        public void DeleteBankAccountRemovesTheAccountOnce()
        {
            string number = "DEL" + Suffix();
            Ok(Post("AddBankAccount", new { BankCode = "KCB", AccNumber = number, AccountName = "To close" }));
            Ok(Post("DeleteBankAccount", new { AccNumber = number }));
            Assert.DoesNotContain(BankAccounts(), a => (string)a["value"] == number);
            // A second delete reports not found, so deletion happens only once.
            Fails(Post("DeleteBankAccount", new { AccNumber = number }), "Bank account " + number + " not found");
        }

        [Fact]
        public void UPDateBranchOtherInformationChangesTheBranchDocumentHeader()
        {
            string dealersIn = "Spare parts " + Suffix();
            Ok(Post("UPDateBranchOtherInformation", Br2(dealersIn, "USD")));
            var header = Header("BR2");
            Assert.Equal((dealersIn, "USD", "P.O. Box 200-80100, Mombasa"), ((string)header["DealersIn"], (string)header["Currency"], (string)header["OfficeAddress"]));
            // HQ keeps its own value, which shows the update touches only the named branch.
            Assert.NotEqual(dealersIn, (string)Header("HQ")["DealersIn"]);

            Fails(Post("UPDateBranchOtherInformation", new { Branch = "NOSUCH", DealersIn = "x" }), "Unknown branch NOSUCH");
            Fails(Post("UPDateBranchOtherInformation", Br2("x", "XXX")), "Unknown currency XXX");
            // Restores BR2 with the default currency, KES.
            Ok(Post("UPDateBranchOtherInformation", Br2("General merchandise")));
        }

        [Fact]
        public void AddLogoKeepsTheUploadedImageAsTheCompanyTiff()
        {
            // A 1x1 PNG.
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
            // A boundary made for this run is unlikely to appear inside the image bytes.
            string boundary = "----BradaBexTests" + Suffix();
            // The two-second margin allows for coarse file timestamps and small clock differences,
            // while still rejecting a logo left by an earlier run.
            DateTime before = DateTime.UtcNow.AddSeconds(-2);
            Ok(Upload(Multipart(boundary, "logo.png", png), "multipart/form-data; boundary=" + boundary));

            // The logo is stored for company 001 under this run's folder as a TIFF, whatever the
            // uploaded format.
            var logo = new FileInfo(Path.Combine(Outbox.Run, "Documents", "Logos", "001#logo.tiff"));
            Assert.True(logo.Exists, logo.FullName);
            Assert.True(logo.LastWriteTimeUtc >= before);
            string magic = Encoding.ASCII.GetString(File.ReadAllBytes(logo.FullName), 0, 4);
            // The first four bytes must be a TIFF signature: "II*\0" for little-endian or "MM\0*"
            // for big-endian.
            Assert.Contains(magic, new[] { "II*\0", "MM\0*" });
            // logourl must embed exactly the bytes of the stored file, not those of the uploaded
            // PNG.
            Assert.Equal("data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(logo.FullName)),
                (string)Api.Get("SMSEmailAndCompanyDetails/001", Admin.Value)["logourl"]);

            // A body that is not multipart is refused with the reply text "Failed".
            Fails(Upload(Encoding.ASCII.GetBytes("not a multipart body"), "application/octet-stream"), "Failed");
        }
    }
}
