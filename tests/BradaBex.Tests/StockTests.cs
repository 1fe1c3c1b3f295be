/*
 * Drives the stock endpoints over HTTP through small helpers that post as admin unless another
 * token is passed. NewItem saves an item with a unique part number, looks up the code the service
 * gave it and counts it into HQ with a stock take, so each test starts from a known balance that
 * no other test touches. Transfer empties admin's transfer list before it adds its one line and
 * saves, because a save takes every listed line. Receive then acts as the BR2 user on the
 * reference that the save answered. Balances are read back from today's per-item ledger of all
 * branches.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static BradaBex.Tests.Api;

namespace BradaBex.Tests
{
    // Stock transfers (list -> transfer -> notice -> receipt -> notice), the stock ledger and stock takes. admin (HQ) sends,
    // br2store (BR2) receives. A test that checks balances makes an item of its own and counts it into HQ with a stock take.
    public class StockTests
    {
        /// <summary>
        /// Mobiles the SMS outbox is searched by, for the BR2 store user and for admin.
        /// </summary>
        const string StoreMobile = "254722000004", AdminMobile = "254712345678";
        /// <summary>
        /// PublicationOnly does not cache an exception, so a failed log-in is tried again on the
        /// next use instead of failing every later test; threads that race may each log in, and the
        /// first result is kept.
        /// </summary>
        static readonly Lazy<string> Admin = new Lazy<string>(() => LoginTests.Token(), LazyThreadSafetyMode.PublicationOnly);
        static readonly Lazy<string> Store = new Lazy<string>(() => LoginTests.Token("br2store"), LazyThreadSafetyMode.PublicationOnly);
        /// <summary>
        /// Counter appended to part numbers; Interlocked keeps two items made in the same
        /// millisecond apart.
        /// </summary>
        static int seq;

        /// <summary>
        /// Local date as yyyy-MM-dd, moved by offset days, so Day(-1) is yesterday and Day(-7) a
        /// week back.
        /// </summary>
        static string Day(int offset = 0) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd");
        /// <summary>
        /// The null check reads Admin.Value only when no other token is given, so admin logs in
        /// only when needed.
        /// </summary>
        static JsonNode Post(string op, object body, string token = null) => Api.Post(op, body, token ?? Admin.Value);

        /// <summary>
        /// Single throws unless exactly one row carries that value, so a missing or repeated row
        /// fails the test.
        /// </summary>
        static JsonNode Row(JsonNode reply, string key, string value) => Rows(reply).Single(r => (string)r[key] == value);

        // A new item counted at `stock` pieces in HQ at the end of `countedOn` (today when not given).
        static (string Code, string Part) NewItem(decimal stock, string countedOn = null)
        {
            // A timestamp down to the millisecond plus the counter keeps part numbers apart across
            // runs and between parallel calls.
            string part = "STK" + DateTime.Now.ToString("yyMMddHHmmssfff") + Interlocked.Increment(ref seq);
            Ok(Post("SaveItem", new { ItemDescription = "Stock test " + part, SubCategory = "Sugar", UOM = "PCS", UnitCost = 10m,
                RetailPrice = "15", IsTaxable = false, PartNumber = part, SalesVATInclusive = true, Supplier = "SUP001" }));
            // The dropdown sends its items as a JSON string inside the reply, so they are parsed a
            // second time; the unique part number picks out the code the service assigned.
            var items = JsonNode.Parse((string)Api.Get("GetDropdownValuesStocksTransfer", Admin.Value)["items"]).AsArray();
            string code = (string)items.Single(i => (string)i["PartNumber"] == part)["value"];
            // Counting the new item at stock pieces sets its HQ balance to that figure, as
            // StockTakePostsTheVarianceAgainstTheSystemQuantity checks.
            Ok(StockTake("HQ", countedOn ?? Day(), (code, stock.ToString())));
            return (code, part);
        }

        /// <summary>
        /// A stock take of one branch over a single day. Only ItemCode and PhysicalQnty carry data,
        /// and the counts go as text so that tests can send bad ones such as "-1" or "many".
        /// </summary>
        static JsonNode StockTake(string branch, string date, params (string Code, string Qty)[] counts) =>
            Post("AddStocksAdjustmentRetailExceljson", new { Branch = branch, FromDate = date, ToDate = date,
                list = counts.Select(c => new { ItemCode = c.Code, PartNumber = "", ItemDescription = "", Company = "", PhysicalQnty = c.Qty }).ToArray() });

        /// <summary>
        /// The branch's balance for today, taken from the item's ledger of all branches; Row fails
        /// unless that branch has exactly one row.
        /// </summary>
        static decimal Balance(string code, string branch) =>
            (decimal)Row(Post("GetItemsLedgerPerItemAndAllBranches", P(new { ItemCode = code, DateFrom = Day(), DateTo = Day() })), "Branch", branch)["Balance"];

        /// <summary>
        /// Adds to admin's transfer list from HQ. The service sums repeated adds of an item into
        /// one line and refuses a total above HQ's balance.
        /// </summary>
        static JsonNode AddToList(string code, decimal qty) =>
            Post("SaveStockTransferBuffer", new { Branch = "HQ", ItemCode = code, Quantity = qty, TransDate = Day() });

        static JsonArray List() => Rows(Api.Get("GetStockTransferBuffer", Admin.Value));

        static void EmptyList()
        {
            // Removes each line by the item code and UOM it is listed with, until the list is
            // empty.
            foreach (var line in List())
                Ok(Post("DeleteStockTransferBuffer", new { ItemCode = (string)line["ItemCode"], UOM = (string)line["UOM"] }));
        }

        /// <summary>
        /// Saves admin's whole transfer list from HQ to shipTo. The reply's ResponseDesc holds the
        /// reference and the status joined by '?'.
        /// </summary>
        static JsonNode SaveTransfer(string shipTo = "BR2") =>
            Post("SaveStockTransferMain", new { Branch = "HQ", TransDate = Day(), ShipBy = "Van KBX 123A", ShipTo = shipTo, TransferType = "Internal" });

        // Transfers `qty` of the item from HQ to BR2 and answers the transfer's reference number.
        static string Transfer(string code, decimal qty)
        {
            // A save takes every listed line, so lines left over from an earlier test would travel
            // in this transfer too.
            EmptyList();
            Ok(AddToList(code, qty));
            // Keeps the part before '?': "ST000123?Pending" gives "ST000123".
            return ((string)Ok(SaveTransfer())["ResponseDesc"]).Split('?')[0];
        }

        /// <summary>
        /// Posted with the BR2 user's token, which is why ReceivedBy reads br2store. data gives a
        /// ReceivedQty per item; an empty string receives every line in full, as the ledger tests
        /// show with their QtyIn of 8 and 5.
        /// </summary>
        static JsonNode Receive(string reference, string status, object data, string comments = "") =>
            Post("AddStocksTransferReceivingJson", P(new { ReferenceNo = reference, Data = data, Comments = comments, ApprovalStatus = status,
                DateDone = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }), Store.Value);

        /// <summary>
        /// Transfers that touch branch between the two dates; the sending branch and the receiving
        /// branch both list the same transfer.
        /// </summary>
        static JsonNode Transfers(string branch, string from, string to) =>
            Post("GetStockTransfers", new { Branch = branch, DateFrom = from, DateTo = to });

        // The text of the (deflated) content streams of a PDF the report stand-in rendered.
        static string PdfText(string base64)
        {
            byte[] pdf = Convert.FromBase64String(base64);
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            var text = new StringBuilder();
            // Latin-1 maps every byte to exactly one char, so a match's Index is also its byte
            // offset in pdf. The optional \r accepts streams opened by CRLF as well as by LF
            // alone.
            foreach (Match m in Regex.Matches(Encoding.Latin1.GetString(pdf), "FlateDecode>>stream\r?\n"))
            {
                // The zlib data starts at the byte right after the marker, and the rest of the
                // file from there is handed to the decompressor.
                using var z = new ZLibStream(new MemoryStream(pdf, m.Index + m.Length, pdf.Length - m.Index - m.Length), CompressionMode.Decompress);
                // The texts of all the streams are joined in file order, so the asserts only need
                // the words to appear, not where they stand.
                text.Append(new StreamReader(z, Encoding.Latin1).ReadToEnd());
            }
            return text.ToString();
        }

        [Fact]
        public void DropdownGivesTheCompanyItemsAndUsers()
        {
            var a = NewItem(1);
            var reply = Ok(Api.Get("GetDropdownValuesStocksTransfer", Admin.Value));
            var item = JsonNode.Parse((string)reply["items"]).AsArray().Single(i => (string)i["value"] == a.Code);
            // The label is the part number, " - " and the description saved by NewItem.
            Assert.Equal(a.Part + " - Stock test " + a.Part, (string)item["label"]);
            Assert.Equal("PCS", (string)item["UOM"]);
            // Users also arrive as a JSON string of their own and carry the branch each user
            // belongs to.
            var users = JsonNode.Parse((string)reply["users"]).AsArray();
            Assert.Equal("BR2", (string)users.Single(u => (string)u["value"] == "br2store")["Branch"]);

            // Without a token the same call is answered with ResponseCode "200" instead of the
            // lists.
            Assert.Equal("200", (string)Api.Get("GetDropdownValuesStocksTransfer")["ResponseCode"]);
        }

        [Fact]
        public void ListedQuantitiesAddUpPerItem()
        {
            var a = NewItem(20);
            var b = NewItem(20);
            EmptyList();
            Ok(AddToList(a.Code, 5));
            // The second add names the item by its part number and still lands on a's line: 5 + 3
            // gives one line of 8, so the list holds 2 lines.
            Ok(AddToList(a.Part, 3));
            Ok(AddToList(b.Code, 1));

            var list = List();
            Assert.Equal(2, list.Count);
            var line = list.Single(l => (string)l["ItemCode"] == a.Code);
            Assert.Equal(8m, (decimal)line["Quantity"]);
            Assert.Equal(a.Part, (string)line["PartNumber"]);
            Assert.Equal("PCS", (string)line["UOM"]);
            // Balance still shows HQ's 20; listing takes nothing out of the branch until the
            // transfer is saved.
            Assert.Equal(20m, (decimal)line["Balance"]);
        }

        [Fact]
        public void DeletedLineLeavesTheList()
        {
            var a = NewItem(20);
            var b = NewItem(20);
            EmptyList();
            Ok(AddToList(a.Code, 2));
            Ok(AddToList(b.Code, 2));

            // Deleting a's line leaves only b's; deleting it a second time is refused.
            Ok(Post("DeleteStockTransferBuffer", new { ItemCode = a.Code, UOM = "PCS" }));
            Assert.Equal(b.Code, (string)List().Single()["ItemCode"]);
            Fails(Post("DeleteStockTransferBuffer", new { ItemCode = a.Code, UOM = "PCS" }), "is not in the transfer list");
        }

        [Fact]
        public void ListRefusesUnknownItemsAndBranchesAndMoreThanTheBranchHolds()
        {
            var a = NewItem(10);
            EmptyList();
            // Each refusal is checked by its message, and none of them adds a line, as the single
            // line of 6 at the end shows.
            Fails(AddToList("NO-SUCH-ITEM", 1), "Unknown item NO-SUCH-ITEM");
            Fails(Post("SaveStockTransferBuffer", new { Branch = "NOWHERE", ItemCode = a.Code, Quantity = 1, TransDate = Day() }), "Unknown branch NOWHERE");
            Fails(AddToList(a.Code, 0), "Quantity must be greater than zero");
            Ok(AddToList(a.Code, 6));
            // The check is on the listed total: 6 already listed plus 5 asked is 11 against a
            // balance of 10, both shown with two decimals. The refused add leaves the line at 6.
            Fails(AddToList(a.Code, 5), "Insufficient stock of " + a.Code + " in branch HQ: balance 10.00, requested 11.00");
            Assert.Equal(6m, (decimal)List().Single()["Quantity"]);
        }

        [Fact]
        public void SavedListBecomesAPendingTransferThatLeavesTheSendingBranch()
        {
            var a = NewItem(20);
            EmptyList();
            Ok(AddToList(a.Code, 8));
            // ResponseDesc splits at '?' into an ST number of six digits and the status Pending.
            string[] saved = ((string)Ok(SaveTransfer())["ResponseDesc"]).Split('?');
            Assert.Matches("^ST[0-9]{6}$", saved[0]);
            Assert.Equal("Pending", saved[1]);

            // Saving empties admin's list.
            Assert.Empty(List());
            var line = Row(Transfers("BR2", Day(), Day()), "ReferenceNo", saved[0]);
            Assert.Equal(a.Code, (string)line["ItemCode"]);
            Assert.Equal(8m, (decimal)line["Quantity"]);
            Assert.Equal("HQ", (string)line["BranchFromCode"]);
            Assert.Equal("Van KBX 123A", (string)line["ShipBy"]);
            Assert.Equal("Pending", (string)line["Status"]);
            // Stock leaves HQ when the transfer is saved, 20 - 8 = 12, while BR2 stays at 0 until
            // a receipt.
            Assert.Equal(12m, Balance(a.Code, "HQ"));
            Assert.Equal(0m, Balance(a.Code, "BR2"));
        }

        [Fact]
        public void TransferNeedsAnotherKnownBranchAListAndTheStockStillThere()
        {
            var a = NewItem(5);
            EmptyList();
            // With an empty list the save is refused before branches or stock are looked at.
            Fails(SaveTransfer(), "There are no items to transfer");
            Ok(AddToList(a.Code, 5));
            Fails(SaveTransfer("HQ"), "The receiving branch must differ from the sending branch");
            Fails(SaveTransfer("NOWHERE"), "Unknown receiving branch NOWHERE");

            // Recounting HQ at 2 after 5 were listed makes the save fail at the stock check. The
            // list keeps its line and the balance stays at 2, so nothing was posted.
            Ok(StockTake("HQ", Day(), (a.Code, "2")));
            Fails(SaveTransfer(), "Insufficient stock in branch HQ: " + a.Code + " (balance 2.00)");
            Assert.Single(List());
            Assert.Equal(2m, Balance(a.Code, "HQ"));
        }

        [Fact]
        public void NotificationMailsAndTextsTheReceivingBranchWithTheTransferNote()
        {
            // Sends 4 of a new item from HQ to BR2 and notifies BR2 about it.
            string reference = Transfer(NewItem(10).Code, 4);
            Ok(Post("SendStocksTransferNotification", new { ReferenceNo = reference }));

            // The store user gets the note as a PDF named after the reference, the manager gets a
            // copy, and the store mobile gets an SMS with the reference and the sending branch.
            var mails = Outbox.Mail("Head Office_Stocks_Transfer_" + reference);
            string store = mails.Single(m => m.Contains("To: br2store@bradabex.test"));
            Assert.Contains(reference, store);
            Assert.Contains("Second Branch", store);
            Assert.Contains("filename=StocksTransferNoteNo_" + reference + ".pdf", store);
            Assert.Contains(mails, m => m.Contains("To: manager@bradabex.test"));
            Assert.Contains(Outbox.Sms(StoreMobile), s => ((string)s["message"]).Contains("reference no. " + reference + " from Head Office"));

            // An unknown reference is refused with the message exactly as the service words it.
            Fails(Post("SendStocksTransferNotification", new { ReferenceNo = "ST-NONE" }), "No active users  in the transfer branch.");
        }

        [Fact]
        public void ApprovedReceiptEntersTheReceivedQuantityAndReturnsTheRest()
        {
            var a = NewItem(20);
            string reference = Transfer(a.Code, 8);
            // Approves 6 of the 8 sent, with a comment on the line.
            Ok(Receive(reference, "Approved", new[] { new { ItemCode = a.Code, ReceivedQty = 6, Comments = "two broken" } }));

            // HQ gets back the 2 that were not received, 20 - 8 + 2 = 14, and BR2 holds the 6
            // received.
            Assert.Equal(14m, Balance(a.Code, "HQ"));
            Assert.Equal(6m, Balance(a.Code, "BR2"));
            var line = Row(Transfers("HQ", Day(), Day()), "ReferenceNo", reference);
            // The transfer turns Active and its line Partially Received, because 6 is less than
            // the 8 sent.
            Assert.Equal("Active", (string)line["Status"]);
            Assert.Equal(6m, (decimal)line["ReceivedQty"]);
            Assert.Equal("Partially Received", (string)line["LineStatus"]);
            Assert.Equal("br2store", (string)line["ReceivedBy"]);

            // A second receipt of an approved transfer is refused.
            Fails(Receive(reference, "Approved", ""), "Transfer " + reference + " has already been approved");
        }

        [Fact]
        public void RejectedTransferGoesBackAndReceiptsAreChecked()
        {
            var a = NewItem(20);
            string reference = Transfer(a.Code, 8);
            // An unknown status, a received quantity above the 8 sent and an unknown reference are
            // all refused, and HQ stays at 20 - 8 = 12, so none of them posted anything.
            Fails(Receive(reference, "Maybe", ""), "Unknown approval status Maybe");
            Fails(Receive(reference, "Approved", new[] { new { ItemCode = a.Code, ReceivedQty = 9 } }), "Invalid received quantity for " + a.Code);
            Fails(Receive("ST-NONE", "Approved", ""), "Unknown transfer ST-NONE");
            Assert.Equal(12m, Balance(a.Code, "HQ"));

            // Rejecting returns all 8: HQ is back at 20 and BR2 at 0. The transfer shows as
            // returned, with the comment as its Reason.
            Ok(Receive(reference, "Rejected", "", "Wrong items sent"));
            Assert.Equal(20m, Balance(a.Code, "HQ"));
            Assert.Equal(0m, Balance(a.Code, "BR2"));
            var line = Row(Transfers("BR2", Day(), Day()), "ReferenceNo", reference);
            Assert.Equal("returned", (string)line["Status"]);
            Assert.Equal("Wrong items sent", (string)line["Reason"]);
            Assert.Equal("Rejected", (string)line["LineStatus"]);
            // After a return, a further receipt is refused.
            Fails(Receive(reference, "Approved", ""), "has already been returned");
        }

        [Fact]
        public void InitiatorAndApproversHearOfTheApprovalOrTheRejection()
        {
            string approved = Transfer(NewItem(10).Code, 3);
            Ok(Receive(approved, "Approved", ""));
            // Posted as the BR2 user after an approval. Admin, who sent the transfer, gets the
            // note as a PDF, the manager gets a copy, and admin's mobile gets an SMS.
            Ok(Post("SendStocksTransferNotificationAfterApproval", new { ReferenceNo = approved }, Store.Value));
            var mails = Outbox.Mail("Second Branch_StocksTransfer_Approved#" + approved);
            Assert.Contains(mails, m => m.Contains("To: admin@bradabex.test") && m.Contains("filename=StocksTransferNoteNo_" + approved + ".pdf"));
            Assert.Contains(mails, m => m.Contains("To: manager@bradabex.test"));
            Assert.Contains(Outbox.Sms(AdminMobile), s => ((string)s["message"]).Contains(approved + " from Head Office branch to Second Branch branch has been approved"));

            string rejected = Transfer(NewItem(10).Code, 3);
            // A rejection carries its comment into both the mail and admin's SMS.
            Ok(Receive(rejected, "Rejected", "", "Short of two"));
            Ok(Post("SendStocksTransferNotificationAfterApproval", new { ReferenceNo = rejected }, Store.Value));
            Assert.Contains(Outbox.Mail("Second Branch_StocksTransfer_Rejected#" + rejected), m => m.Contains("Short of two"));
            Assert.Contains(Outbox.Sms(AdminMobile), s => ((string)s["message"]).Contains(rejected + " from Head Office branch to Second Branch branch has been rejected with comments that: Short of two"));

            // Without a known reference the call is refused with the same message as the first
            // notice.
            Fails(Post("SendStocksTransferNotificationAfterApproval", new { ReferenceNo = "ST-NONE" }, Store.Value), "No active users  in the transfer branch.");
        }

        [Fact]
        public void TransfersAreListedPerBranchItemAndPeriod()
        {
            var a = NewItem(10);
            string reference = Transfer(a.Code, 2);

            // The same transfer counts as Out for HQ and as In for BR2, with the item looked up by
            // its part number.
            Assert.Equal("Out", (string)Row(Post("GetStockTransfersPerItem", new { Branch = "HQ", PartNumber = a.Part, DateFrom = Day(), DateTo = Day() }), "ReferenceNo", reference)["Direction"]);
            // Single holds because the item is new and only this transfer has moved it.
            var received = Rows(Post("GetStockTransfersPerItem", new { Branch = "BR2", PartNumber = a.Part, DateFrom = Day(), DateTo = Day() })).Single();
            Assert.Equal("In", (string)received["Direction"]);
            Assert.Equal(2m, (decimal)received["Quantity"]);
            // Last week's period holds nothing, so both lists filter by the transfer date.
            Assert.Empty(Rows(Post("GetStockTransfersPerItem", new { Branch = "HQ", PartNumber = a.Part, DateFrom = Day(-7), DateTo = Day(-1) })));
            Assert.DoesNotContain(Rows(Transfers("HQ", Day(-7), Day(-1))), r => (string)r["ReferenceNo"] == reference);
            // An unreadable DateFrom is answered with ResponseCode "200" instead of rows.
            Assert.Equal("200", (string)Post("GetStockTransfersPerItem", new { Branch = "HQ", PartNumber = a.Part, DateFrom = "someday", DateTo = Day() })["ResponseCode"]);
        }

        [Fact]
        public void TransferNoteIsPrintedForTheCallersBranch()
        {
            string reference = Transfer(NewItem(5).Code, 1);
            // The PDF comes as Base64 in ResponseDesc; it is printed for admin, so the note names
            // branch HQ.
            string text = PdfText((string)Ok(Post("PrintStockTransferNote", P(new { ReferenceNo = reference })))["ResponseDesc"]);
            Assert.Contains("Stock Transfer Note", text);
            Assert.Contains("DocNo: " + reference, text);
            Assert.Contains("Branch: HQ", text);

            // Sending Reference in place of ReferenceNo is answered with ResponseCode "200".
            Assert.Equal("200", (string)Post("PrintStockTransferNote", P(new { Reference = reference }))["ResponseCode"]);
        }

        [Fact]
        public void ItemsLedgerGivesOpeningMovementsAndClosingPerBranchOrForAll()
        {
            // Counted yesterday, so the 40 is today's opening figure and not a movement within
            // today.
            var a = NewItem(40, Day(-1));
            Ok(Receive(Transfer(a.Code, 8), "Approved", ""));
            JsonNode Ledger(string branch, bool all) =>
                Row(Post("ItemsLedger", new { Branch = branch, AllBranches = all, FromDate = Day(), ToDate = Day() }), "ItemCode", a.Code);

            var hq = Ledger("HQ", false);
            // HQ: opening 40, nothing in, 8 out, closing 32, and StockValue 320 = 32 × the unit
            // cost of 10.
            Assert.Equal(new[] { 40m, 0m, 8m, 32m, 320m }, new[] { "OpeningQnty", "QtyIn", "QtyOut", "SystemQnty", "StockValue" }.Select(k => (decimal)hq[k]));
            var br2 = Ledger("BR2", false);
            // BR2: 8 in and a closing of 8, with Value2 at 120 = 8 × the retail price of 15.
            Assert.Equal(new[] { 0m, 8m, 0m, 8m, 120m }, new[] { "OpeningQnty", "QtyIn", "QtyOut", "SystemQnty", "Value2" }.Select(k => (decimal)br2[k]));
            var all = Ledger("", true);
            // AllBranches with an empty branch gives one row marked ALL. Its 40 = 32 + 8, since a
            // transfer moves stock without changing the company's total.
            Assert.Equal("ALL", (string)all["Branch"]);
            Assert.Equal(40m, (decimal)all["SystemQnty"]);

            // An unreadable FromDate is answered with ResponseCode "200".
            Assert.Equal("200", (string)Post("ItemsLedger", new { Branch = "HQ", AllBranches = false, FromDate = "someday", ToDate = Day() })["ResponseCode"]);
        }

        [Fact]
        public void ItemLedgerOfAllBranchesShowsEachBranchBalance()
        {
            var a = NewItem(15, Day(-1));
            Ok(Receive(Transfer(a.Code, 5), "Approved", ""));

            // Looked up by part number here, while Balance passes the item code.
            var rows = Rows(Post("GetItemsLedgerPerItemAndAllBranches", P(new { ItemCode = a.Part, DateFrom = Day(), DateTo = Day() })));
            var hq = rows.Single(r => (string)r["Branch"] == "HQ");
            // HQ: opening 15, out 5, balance 15 - 5 = 10; BR2 holds the 5 received.
            Assert.Equal(new[] { 15m, 0m, 5m, 10m }, new[] { "OpeningQnty", "QtyIn", "QtyOut", "Balance" }.Select(k => (decimal)hq[k]));
            Assert.Equal(5m, (decimal)rows.Single(r => (string)r["Branch"] == "BR2")["Balance"]);

            // An unknown item gives no rows, and leaving out DateFrom is answered with
            // ResponseCode "200".
            Assert.Empty(Rows(Post("GetItemsLedgerPerItemAndAllBranches", P(new { ItemCode = "NO-SUCH-ITEM", DateFrom = Day(), DateTo = Day() }))));
            Assert.Equal("200", (string)Post("GetItemsLedgerPerItemAndAllBranches", P(new { ItemCode = a.Code, DateTo = Day() }))["ResponseCode"]);
        }

        [Fact]
        public void StockTakePostsTheVarianceAgainstTheSystemQuantity()
        {
            var a = NewItem(40);
            var b = NewItem(10);
            // The counts of 35 and 12 become the balances, a variance of -5 on a and +2 on b, and
            // the reply counts both items.
            var reply = Ok(StockTake("HQ", Day(), (a.Code, "35"), (b.Code, "12")));
            Assert.Contains("saved for 2 item(s)", (string)reply["ResponseDesc"]);
            // BR2 never received a, yet a count of 3 there sets its balance to 3.
            Ok(StockTake("BR2", Day(), (a.Code, "3")));

            Assert.Equal(35m, Balance(a.Code, "HQ"));
            Assert.Equal(12m, Balance(b.Code, "HQ"));
            Assert.Equal(3m, Balance(a.Code, "BR2"));
        }

        [Fact]
        public void StockTakeRefusesUnknownItemsAndBranchesBadCountsAndEmptyLists()
        {
            var a = NewItem(10);
            // One bad line refuses the whole take: a's valid count of 4 is not posted either, as
            // the final balance of 10 shows.
            Fails(StockTake("HQ", Day(), (a.Code, "4"), ("NO-SUCH-ITEM", "1")), "Unknown item NO-SUCH-ITEM");
            Fails(StockTake("HQ", Day(), (a.Code, "-1")), "Invalid physical quantity for " + a.Code);
            Fails(StockTake("HQ", Day(), (a.Code, "many")), "Invalid physical quantity for " + a.Code);
            Fails(StockTake("HQ", Day(), (a.Code, "4"), (a.Code, "5")), "Item " + a.Code + " is listed more than once");
            Fails(StockTake("NOWHERE", Day(), (a.Code, "4")), "Unknown branch NOWHERE");
            // An empty list and a list whose only count is blank are refused with different
            // messages.
            Fails(StockTake("HQ", Day()), "There are no items to adjust");
            Fails(StockTake("HQ", Day(), (a.Code, "")), "No physical quantities were given");
            Assert.Equal(10m, Balance(a.Code, "HQ"));
        }

        [Fact]
        public void StockBalanceReportIsPrintedForTheBranchAndPeriod()
        {
            // BR2's balance report over the last 30 days; the text names the report, the branch
            // and the start date.
            string text = PdfText((string)Ok(Post("PrintStockBalanceRetailWithOpeningAndClosing", new { Branch = "BR2", FromDate = Day(-30), ToDate = Day() }))["ResponseDesc"]);
            Assert.Contains("Stock Balance with Opening and Closing", text);
            Assert.Contains("Branch: BR2", text);
            Assert.Contains("FromDate: " + Day(-30), text);

            // Api.Post called directly sends no token and is answered with ResponseCode "200".
            Assert.Equal("200", (string)Api.Post("PrintStockBalanceRetailWithOpeningAndClosing", new { Branch = "BR2", FromDate = Day(-30), ToDate = Day() })["ResponseCode"]);
        }
    }
}
