/*
 * Exercises petty cash through the API as the admin, using one shared session token. Table unpacks
 * the JSON array a reply carries as a string in ResponseDesc. Balance reads a branch's balance up
 * to a date. PostExpenses clears the caller's buffer, adds lines, posts them as one document and
 * finds its reference through GetPettyCash. Most tests read the balance or the outbox first and
 * assert the change, because earlier runs leave their postings and mails on the same server; Fresh
 * stamps descriptions and remarks so each test can pick out its own.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;
using static BradaBex.Tests.Api;

namespace BradaBex.Tests
{
    // Petty cash: expense accounts, the caller's entry buffer, the expense documents it becomes, allocations with
    // their notifications, consolidations, and the branch balance that follows all of them.
    public class PettyCashTests
    {
        /// <summary>
        /// HQ is the branch postings go to by default; the two mobiles are where allocation
        /// notifications send their texts.
        /// </summary>
        const string Branch = "HQ", RequesterMobile = "254712345678", ManagerMobile = "254722000002";
        /// <summary>
        /// Dates are taken at UTC+3 whatever the machine's zone, formatted yyyy-MM-dd as the API
        /// takes and returns them.
        /// </summary>
        static readonly string Today = DateTime.UtcNow.AddHours(3).ToString("yyyy-MM-dd");
        static readonly string Yesterday = DateTime.UtcNow.AddHours(3).AddDays(-1).ToString("yyyy-MM-dd");

        // One log-in for the class, as the front end keeps its token for the session.
        static readonly Lazy<string> Session = new Lazy<string>(() => LoginTests.Token());
        /// <summary>
        /// xUnit makes a new instance for every test; the static Lazy logs in on first use only,
        /// and every later instance reads the same token.
        /// </summary>
        readonly string token = Session.Value;

        /// <summary>
        /// Appends the tick count, so a description from this run differs from any left by earlier
        /// runs.
        /// </summary>
        static string Fresh(string text) => text + " " + DateTime.UtcNow.Ticks;

        JsonNode Get(string path) => Api.Get(path, token);

        JsonNode Post(string path, object body) => Api.Post(path, body, token);

        /// <summary>
        /// The API refuses with ResponseCode 200 and a message, so a refusal is checked by both,
        /// with the message compared exactly.
        /// </summary>
        static void Refused(JsonNode reply, string message)
        {
            Assert.Equal("200", (string)reply["ResponseCode"]);
            Assert.Equal(message, (string)reply["ResponseDesc"]);
        }

        /// <summary>
        /// Lists come back as a JSON array serialized into the ResponseDesc string, so it is parsed
        /// a second time.
        /// </summary>
        static JsonArray Table(JsonNode reply)
        {
            Ok(reply);
            return JsonNode.Parse((string)reply["ResponseDesc"]).AsArray();
        }

        /// <summary>
        /// The figure arrives as a string and is parsed with the invariant culture, so a dot
        /// decimal reads the same on any machine.
        /// </summary>
        decimal Balance(string date = null, string branch = Branch)
        {
            var reply = Post("GetPettyCashBalance", new { Branch = branch, DateTo = date ?? Today });
            Ok(reply);
            return decimal.Parse((string)reply["ResponseDesc"], CultureInfo.InvariantCulture);
        }

        JsonArray Buffer() => Table(Get("GetPettyCashBuffer"));

        /// <summary>
        /// A buffer line is named by its account, so each line is deleted through its account code.
        /// </summary>
        void ClearBuffer()
        {
            foreach (var line in Buffer())
                Ok(Get("DeletePettyCashBuffer/" + (string)line["Account"]));
        }

        /// <summary>
        /// A document shows as one row per account line, and each row carries the document's RefNo.
        /// </summary>
        JsonNode[] Expenses(string description) =>
            Table(Post("GetPettyCash", new { DateFrom = Today, DateTo = Today })).Where(l => (string)l["Descriptions"] == description).ToArray();

        // Fills the caller's buffer with the given lines and posts it; answers the new document's RefNo.
        string PostExpenses(string description, params (string Account, decimal Amount)[] lines)
        {
            // Clears first, so lines left by another test don't join this document.
            ClearBuffer();
            foreach (var line in lines)
                Ok(Post("AddPettyCashBuffer", new { Account = line.Account, Amount = line.Amount }));
            Ok(Post("AddPettyCash", new { Branch, TransDate = Today, Descriptions = description }));
            return (string)Expenses(description).First()["RefNo"];
        }

        string Allocate(decimal amount, string branch = Branch)
        {
            var reply = Post("AddPettyCashAllocation", new { Branch = branch, TransDate = Today, Amount = amount });
            Ok(reply);
            return (string)reply["ResponseDesc"];
        }

        /// <summary>
        /// Consolidation calls take their fields as one JSON string inside Paragm1, not as
        /// top-level properties.
        /// </summary>
        JsonNode Consolidation(object parameters) => Post("AddPettyCashConsolidation", new { Paragm1 = JsonSerializer.Serialize(parameters) });

        [Fact]
        public void ExpenseAccountsListTheCompanysAccounts()
        {
            var accounts = Table(Get("GetExpenseAccounts"));
            // Compared in order, so a change in the list's order fails here as well.
            Assert.Equal(new[] { "6001", "6002", "6003", "6004", "6005" }, accounts.Select(a => (string)a["AccountCode"]).ToArray());
            Assert.Equal("Transport", (string)accounts[1]["AccountName"]);
        }

        [Fact]
        public void BufferLinesAreListedWithTheirAccountNames()
        {
            ClearBuffer();
            Ok(Post("AddPettyCashBuffer", new { Account = "6001", Amount = 120.50m }));
            Ok(Post("AddPettyCashBuffer", new { Account = "6004", Amount = 80m }));

            var lines = Buffer();
            // Lines come back in the order they were added, with the account's name joined in.
            Assert.Equal(new[] { "6001", "6004" }, lines.Select(l => (string)l["Account"]).ToArray());
            Assert.Equal("Office Supplies", (string)lines[0]["AccountName"]);
            Assert.Equal(120.50m, (decimal)lines[0]["Amount"]);
            ClearBuffer();
        }

        [Fact]
        public void DeletingABufferLineLeavesTheOthers()
        {
            ClearBuffer();
            Ok(Post("AddPettyCashBuffer", new { Account = "6002", Amount = 300m }));
            Ok(Post("AddPettyCashBuffer", new { Account = "6003", Amount = 45m }));

            Ok(Get("DeletePettyCashBuffer/6002"));
            Assert.Equal(new[] { "6003" }, Buffer().Select(l => (string)l["Account"]).ToArray());
            ClearBuffer();
        }

        [Fact]
        public void PostingTheBufferMakesOneExpenseDocumentEmptiesTheBufferAndLowersTheBalance()
        {
            decimal before = Balance();
            string description = Fresh("Stationery and fares");
            string refNo = PostExpenses(description, ("6001", 150.50m), ("6002", 250m));

            // Expense references are PC followed by six digits.
            Assert.Matches(@"^PC\d{6}$", refNo);
            Assert.Empty(Buffer());
            var lines = Expenses(description);
            Assert.Equal(new[] { "6001", "6002" }, lines.Select(l => (string)l["Account"]).ToArray());
            Assert.All(lines, l => Assert.Equal(refNo, (string)l["RefNo"]));
            // TotalAmount is the whole document's total on every row: 150.50 + 250 = 400.50.
            Assert.All(lines, l => Assert.Equal(400.50m, (decimal)l["TotalAmount"]));
            Assert.Equal(Branch, (string)lines[0]["Branch"]);
            Assert.Equal("admin", (string)lines[0]["DoneBy"]);
            Assert.Equal(before - 400.50m, Balance());
        }

        [Fact]
        public void DeletingAnExpenseDocumentTakesItOffTheListAndGivesTheMoneyBack()
        {
            decimal before = Balance();
            string description = Fresh("Courier");
            string refNo = PostExpenses(description, ("6005", 75m));
            Assert.Equal(before - 75m, Balance());

            // Deleting by RefNo removes every row of the document and puts the 75 back into the
            // balance.
            Ok(Get("DeletePettyCash/" + refNo));
            Assert.Empty(Expenses(description));
            Assert.Equal(before, Balance());
        }

        [Fact]
        public void AnAllocationAnswersItsReferenceIsListedAndRaisesTheBalance()
        {
            decimal before = Balance();
            string refNo = Allocate(2500m);

            // Allocation references take the PCA prefix, and the list shows who posted them by
            // full name.
            Assert.Matches(@"^PCA\d{6}$", refNo);
            var allocation = Table(Get("GetPettyCashAllocation")).Single(a => (string)a["RefNo"] == refNo);
            Assert.Equal(Branch, (string)allocation["Branch"]);
            Assert.Equal(Today, (string)allocation["TransDate"]);
            Assert.Equal(2500m, (decimal)allocation["Amount"]);
            Assert.Equal("System Administrator", (string)allocation["DoneByName"]);
            Assert.Equal(before + 2500m, Balance());
        }

        /// <summary>
        /// Counts texts to a mobile that contain the words; since the log keeps every earlier text,
        /// callers compare counts before and after.
        /// </summary>
        static int Texts(string mobile, string words) => Outbox.Sms(mobile).Count(m => ((string)m["message"]).Contains(words));

        [Fact]
        public void TheAllocationNotificationReachesTheRequesterAndManagementWithThePettyCashReport()
        {
            string refNo = Allocate(5000m);
            string toRequesterText = "your petty cash request of reference no. " + refNo + " has been notified";
            string toManagerText = "Petty cash request of reference no. " + refNo + " of HQ branch";
            // Counts are read before notifying, so the assertions need exactly one new mail and
            // one new text of each kind.
            int requesterMails = Outbox.Mail("Pettycash_request_" + refNo).Length, managementMails = Outbox.Mail("HQ_Pettycash_request_" + refNo).Length;
            int requesterTexts = Texts(RequesterMobile, toRequesterText), managerTexts = Texts(ManagerMobile, toManagerText);

            Ok(Post("SendPettyCashAllocationNotification", new { ReferenceNo = refNo }));

            var toRequester = Outbox.Mail("Pettycash_request_" + refNo);
            Assert.Equal(requesterMails + 1, toRequester.Length);
            Assert.Contains("To: admin@bradabex.test", toRequester.Last());
            // The 5000 shows with a thousands separator and two decimals after KES.
            Assert.Contains("Your petty cash request <b>" + refNo + "</b> of HQ branch for KES.5,000.00", toRequester.Last());
            Assert.Equal(requesterTexts + 1, Texts(RequesterMobile, toRequesterText));
            Assert.Equal(managerTexts + 1, Texts(ManagerMobile, toManagerText));

            var toManagement = Outbox.Mail("HQ_Pettycash_request_" + refNo);
            Assert.Equal(managementMails + 1, toManagement.Length);
            Assert.Contains("To: manager@bradabex.test", toManagement.Last());
            Assert.Contains("Petty cash request <b>" + refNo + "</b> of HQ branch for KES.5,000.00", toManagement.Last());
            // Management's mail also carries the request as a PDF named after the reference.
            Assert.Contains("PettyCashRequest#" + refNo + ".pdf", toManagement.Last());
            Assert.Contains("JVBERi0", toManagement.Last()); // the attachment: "%PDF-" in base64
        }

        [Fact]
        public void AConsolidationSetsTheBalanceToTheCountedCashUntilItIsDeleted()
        {
            decimal before = Balance();
            string remarks = Fresh("Cash count");
            // CurrentBal is sent as formatted text; "1,234.50" reads as 1234.50, and the balance
            // becomes that figure whatever it was before.
            Ok(Consolidation(new { Branch, CurrentBal = "1,234.50", TransDate = Today, Remarks = remarks }));
            Assert.Equal(1234.50m, Balance());

            var doc = Table(Get("GetPettyCashConsolidation")).Single(c => (string)c["Remarks"] == remarks);
            Assert.Matches(@"^PCC\d{6}$", (string)doc["DocNo"]);
            // The document keeps the balance it replaced, and Difference is counted minus before;
            // e.g. a balance of 1000.00 before gives 234.50.
            Assert.Equal(before, (decimal)doc["Balance"]);
            Assert.Equal(1234.50m - before, (decimal)doc["Difference"]);

            // Postings after the count add to the counted figure: 1234.50 + 100 = 1334.50.
            Allocate(100m);
            Assert.Equal(1334.50m, Balance());

            // Once the consolidation is deleted, the balance follows the postings again: before
            // plus the 100 allocated since.
            Ok(Post("DeletePettyCashConsolidation", new { Paragm1 = JsonSerializer.Serialize(new { DocNo = (string)doc["DocNo"] }) }));
            Assert.DoesNotContain(Table(Get("GetPettyCashConsolidation")), c => (string)c["Remarks"] == remarks);
            Assert.Equal(before + 100m, Balance());
        }

        [Fact]
        public void TheBalanceIsPerBranchAndCountsOnlyPostingsUpToItsDate()
        {
            // Three readings taken before any posting: HQ today, HQ yesterday and BR2 today.
            decimal hqToday = Balance(), hqYesterday = Balance(Yesterday), br2Today = Balance(Today, "BR2");
            Allocate(640m, "BR2");
            Assert.Equal(br2Today + 640m, Balance(Today, "BR2"));
            Assert.Equal(hqToday, Balance());

            Allocate(360m);
            Assert.Equal(hqToday + 360m, Balance());
            // The allocation is dated today, so yesterday's balance stays as it was.
            Assert.Equal(hqYesterday, Balance(Yesterday));
        }

        [Fact]
        public void TheBufferTakesKnownAccountsAndPositiveAmountsAndKeepsOneLineAnAccount()
        {
            ClearBuffer();
            // Unknown accounts and zero amounts are refused and add nothing to the buffer.
            Refused(Post("AddPettyCashBuffer", new { Account = "9999", Amount = 10m }), "Unknown expense account");
            Refused(Post("AddPettyCashBuffer", new { Account = "6003", Amount = 0m }), "Amount must be greater than zero");
            Assert.Empty(Buffer());

            Ok(Post("AddPettyCashBuffer", new { Account = "6003", Amount = 40m }));
            Ok(Post("AddPettyCashBuffer", new { Account = "6003", Amount = 55m }));
            // A second amount for the same account replaces the first, so the line holds 55, not
            // 40 + 55 = 95.
            Assert.Equal(55m, (decimal)Assert.Single(Buffer())["Amount"]);

            Ok(Get("DeletePettyCashBuffer/6003"));
            // Deleting a line that is already gone is refused with its own message.
            Refused(Get("DeletePettyCashBuffer/6003"), "Account not found in the buffer");
        }

        [Fact]
        public void PostingsRefuseUnknownBranchesBadDatesAndNothingToPost()
        {
            ClearBuffer();
            Refused(Post("AddPettyCash", new { Branch, TransDate = Today, Descriptions = "nothing" }), "No petty cash entries in the buffer");
            Ok(Post("AddPettyCashBuffer", new { Account = "6001", Amount = 10m }));
            Refused(Post("AddPettyCash", new { Branch = "XX", TransDate = Today, Descriptions = "x" }), "Unknown branch");
            Refused(Post("AddPettyCash", new { Branch, TransDate = "15/13/2026", Descriptions = "x" }), "Invalid transaction date");
            // The refused postings leave the buffer's line in place.
            Assert.Single(Buffer());
            ClearBuffer();

            Refused(Post("AddPettyCashAllocation", new { Branch = "XX", TransDate = Today, Amount = 10m }), "Unknown branch");
            Refused(Post("AddPettyCashAllocation", new { Branch, TransDate = "tomorrow", Amount = 10m }), "Invalid transaction date");
            Refused(Post("AddPettyCashAllocation", new { Branch, TransDate = Today, Amount = 0m }), "Amount must be greater than zero");

            Refused(Consolidation(new { Branch = "XX", CurrentBal = "1", TransDate = Today, Remarks = "x" }), "Unknown branch");
            Refused(Consolidation(new { Branch, CurrentBal = "abc", TransDate = Today, Remarks = "x" }), "Invalid current balance");
            // A consolidation with no Remarks is refused too; only the code is checked.
            Assert.Equal("200", (string)Consolidation(new { Branch, CurrentBal = "1", TransDate = Today })["ResponseCode"]);

            // A DateTo that can't be read as a date makes the balance call refuse.
            Assert.Equal("200", (string)Post("GetPettyCashBalance", new { Branch, DateTo = "not a date" })["ResponseCode"]);
        }

        [Fact]
        public void UnknownReferencesAreReported()
        {
            Refused(Get("DeletePettyCash/PC999999"), "Petty cash reference not found");
            Refused(Post("DeletePettyCashConsolidation", new { Paragm1 = "{\"DocNo\":\"PCC999999\"}" }), "Consolidation not found");
            // With no DocNo in Paragm1, the delete is refused.
            Assert.Equal("200", (string)Post("DeletePettyCashConsolidation", new { Paragm1 = "{}" })["ResponseCode"]);
            // An unknown allocation reference is refused with this exact message.
            Refused(Post("SendPettyCashAllocationNotification", new { ReferenceNo = "PCA999999" }), "No active users  in the transfer branch.");
        }
    }
}
