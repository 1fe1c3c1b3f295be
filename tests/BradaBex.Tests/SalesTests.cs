/*
 * Exercises the point-of-sale API end to end over HTTP as the seeded admin user, with a few calls
 * made as other users or with no token. Small helpers wrap the calls: AddToCart fills the shared
 * sales buffer, Checkout turns the whole buffer into one sale, and Sales reads a receipt's lines
 * back through LoadSales. Because the buffer is shared, tests that need an empty cart clear their
 * item first. Sales a test no longer needs are removed with DeleteSales so stock and receipts stay
 * predictable. The PDF printouts are checked by inflating their content streams and searching the
 * text.
 */
using System;
using System.Globalization;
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
    // Point of sale: the cart (sales buffer), sales and their receipt numbers, cycle sales and their review notice,
    // customers, returns, the POS settings and the printouts. admin sells in HQ from the seeded stock; each test sells
    // a unit or two and takes back (DeleteSales, returns) what it does not need to keep.
    public class SalesTests
    {
        const string Sugar = "ITM00001", SugarPart = "6001000000011", Soap = "ITM00003", SoapPart = "6001000000035";
        const string CyclePart = "MC150-0001", ReviewerMobile = "254722000002";
        /// <summary>
        /// The token is fetched once and shared by all tests. PublicationOnly means racing threads
        /// may each log in but only one token is kept, and a failed login is not cached, so the
        /// next access tries again.
        /// </summary>
        static readonly Lazy<string> Admin = new Lazy<string>(() => LoginTests.Token(), LazyThreadSafetyMode.PublicationOnly);

        static string Today => DateTime.Today.ToString("yyyy-MM-dd");
        /// <summary>
        /// Every call goes out as admin unless a token is passed, which is how the other-company
        /// checks run.
        /// </summary>
        static JsonNode Post(string op, object body, string token = null) => Api.Post(op, body, token ?? Admin.Value);

        /// <summary>
        /// The buffer lists every line in the cart, so filtering by part number keeps each test to
        /// its own item.
        /// </summary>
        static JsonNode[] Cart(string part) =>
            Rows(Api.Get("GetSalesMntBuffer", Admin.Value)).Where(r => (string)r["PartNumber"] == part).ToArray();

        static JsonNode AddToCart(string part, double qty, decimal price, string customer = "", decimal discount = 0m) =>
            Post("AddSalesBuffer", new { Branch = "HQ", PartNumber = part, Customer = customer, Quantity = qty, SellingPrice = price,
                TransDate = Today, SpotDiscount = discount });

        /// <summary>
        /// Without an argument this is a cash, non-credit sale with nothing paid in HQ. A body
        /// passed in replaces this one whole, so callers must give every field they need.
        /// </summary>
        static JsonNode Checkout(object sale = null) =>
            Post("AddSales", sale ?? new { Branch = "HQ", Customer = "", RefNo = "SalesTests", TransDate = Today, PaidAmount = 0m,
                PaymentMode = "CASH", BankAccount = "", IsCreditSale = false, CashAmount = 0m, InvoiceDueDate = "", DateDone = Today });

        // Sells qty of one item in HQ and answers the receipt number.
        static string Sell(string part, double qty, decimal price, string customer = "", decimal discount = 0m)
        {
            Ok(AddToCart(part, qty, price, customer, discount));
            // Checkout sells everything in the cart, so any line another test left there also
            // lands on this receipt.
            var sale = Ok(Checkout());
            // The seeded items sold here are plain sales; only the cycle part gives a cycle
            // invoice.
            Assert.False((bool)sale["IsCycleSale"]);
            return (string)sale["DocNo"];
        }

        /// <summary>
        /// LoadSales covers the whole branch for today, so the result is narrowed to the one
        /// receipt. An empty array means that branch has no line for it.
        /// </summary>
        static JsonNode[] Sales(string receipt, string branch = "HQ") =>
            Post("LoadSales", new { Branch = branch, FromDate = Today, ToDate = Today }).AsArray()
                .Where(l => (string)l["ReceiptNo"] == receipt).ToArray();

        static JsonNode Settings(string branch) => Ok(Api.Get("GetDropdownValuesPOSInvoiceDetails/" + branch, Admin.Value));

        /// <summary>
        /// These reply fields carry JSON as a string, so the value is parsed a second time to get
        /// the array.
        /// </summary>
        static JsonArray Array(JsonNode reply, string name) => JsonNode.Parse((string)reply[name]).AsArray();

        // The text of a PDF the report stand-in rendered (its content streams, inflated).
        static string PdfText(JsonNode reply)
        {
            byte[] pdf = Convert.FromBase64String((string)Ok(reply)["ResponseDesc"]);
            // Latin1 maps every byte to one char and back, so the binary stream bodies survive the
            // regex and the re-encoding.
            string raw = Encoding.Latin1.GetString(pdf);
            Assert.StartsWith("%PDF", raw);
            var text = new StringBuilder();
            // The lazy, single-line match takes each stream body by itself. Each body is inflated
            // as zlib data, so a stream that is not zlib-compressed would throw.
            foreach (Match m in Regex.Matches(raw, @"stream\r?\n(.*?)\r?\nendstream", RegexOptions.Singleline))
                using (var z = new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(m.Groups[1].Value)), CompressionMode.Decompress))
                    text.Append(new StreamReader(z, Encoding.Latin1).ReadToEnd());
            return text.ToString();
        }

        // A new customer; answers its number (GetCustomers lists it by name).
        static string NewCustomer(string name)
        {
            // The mobile number is built from the clock, down to hundredths of a second, and the
            // other fields from Suffix, so repeated runs do not hit the duplicate-mobile rule.
            Ok(Post("AddCustomer", new { CustomerName = name, MobileNo = "07" + DateTime.Now.ToString("HHmmssff"), Email = "c" + Suffix() + "@customer.test",
                PinNo = "A" + Suffix(), IDNo = "9" + Suffix(), PhysicalAddress = "Thika Road", County = "Kiambu", CustomerType = "Individual" }));
            // Single throws if two customers share the name, so callers must pass a unique name.
            return (string)Rows(Api.Get("GetCustomers", Admin.Value)).Single(c => (string)c["CustomerName"] == name)["CustomerNo"];
        }

        [Fact]
        public void PosDropdownsListTheCompanyBankAccounts()
        {
            var reply = Ok(Api.Get("GetPOSDropdownValues", Admin.Value));
            // Single also proves the account is listed only once.
            var account = Array(reply, "bankaccounts").Single(a => (string)a["value"] == "1100223344");
            Assert.Equal("KCB", (string)account["BankCode"]);
            Assert.Contains("1100223344", (string)account["label"]);
        }

        [Fact]
        public void InvoiceSettingsShowTheBranchHeaderAndTheCodeLists()
        {
            var br2 = Settings("BR2");
            var header = Array(br2, "companyheader").Single();
            // BR2 is used so the header is shown to follow the branch asked for, not the caller's
            // home branch HQ.
            Assert.Equal(("BR2", "Second Branch"), ((string)header["Branch"], (string)header["BranchName"]));
            Assert.Contains(Array(br2, "currencies"), c => (string)c["value"] == "KES");
            Assert.Contains(Array(br2, "counties"), c => (string)c["value"] == "Nairobi");
            Assert.Contains(Array(br2, "banks"), b => (string)b["AccNumber"] == "1100223344");

            // An unknown branch fails as a whole; no partial header comes back.
            var unknown = Api.Get("GetDropdownValuesPOSInvoiceDetails/NOSUCH", Admin.Value);
            Fails(unknown, "Unknown branch NOSUCH");
            Assert.Null(unknown["companyheader"]);
        }

        [Fact]
        public void PosConfigurationsSaveTheInvoiceConditionsFooterAndThemeColour()
        {
            string s = Suffix();
            // Condition4 is sent but is expected to be dropped.
            Ok(Post("AddPOSConfigurations", new { Condition1 = "No refunds " + s, Condition2 = "Pay in 7 days " + s, Condition3 = "VAT incl " + s,
                Condition4 = "never saved", InvoiceFooter = "Karibu " + s, ReportsThemeColor = "#10" + s.Substring(0, 4) }));

            var settings = Settings("HQ");
            // Conditions are keyed by VisibleIndex. The three conditions take 1 to 3, the footer
            // takes 5, and index 4 stays empty.
            var conditions = Array(settings, "invoiceConditions").ToDictionary(c => (int)c["VisibleIndex"], c => (string)c["Condition"]);
            Assert.Equal(new[] { "No refunds " + s, "Pay in 7 days " + s, "VAT incl " + s, "Karibu " + s },
                new[] { 1, 2, 3, 5 }.Select(i => conditions[i]));
            Assert.False(conditions.ContainsKey(4));
            Assert.Equal("#10" + s.Substring(0, 4), (string)Array(settings, "reportsThemeColors").Single()["ReportsThemeColor"]);

            // Puts the seeded texts and colour back so later tests and printouts see the defaults.
            Ok(Post("AddPOSConfigurations", new { Condition1 = "Goods once sold are not returnable", Condition2 = "Payment is due within 30 days",
                Condition3 = "Prices include VAT", InvoiceFooter = "Thank you for your business.", ReportsThemeColor = "#1F4E79" }));
        }

        [Fact]
        public void TheCartAddsTheSameItemUpAndTellsItsTotals()
        {
            // This clears any leftover soap line; its result is not checked, because the line may
            // not be there.
            Post("DeleteSalesBuffer", new { PartNumber = SoapPart, UOM = "" });
            Ok(AddToCart(SoapPart, 1, 120m));
            Ok(AddToCart(Soap, 2, 116m, discount: 8m));   // by item code too; the last price and discount hold

            var line = Cart(SoapPart).Single();
            Assert.Equal((Soap, "Bar Soap 800g", "PCS", "HQ"), ((string)line["ItemCode"], (string)line["Item"], (string)line["UOM"], (string)line["Branch"]));
            Assert.Equal(3.0, (double)line["Qty"]);
            // The quantities merge to 3 at the last price of 116, so gross is 3 × 116 = 348. Less
            // the discount of 8, the total is 340. Tax is the share inside that total: 340 × 16 /
            // 116 = 46.896, which rounds to 46.90.
            Assert.Equal((348m, 8m, 340m, 46.90m), ((decimal)line["GrossPrice"], (decimal)line["SpotDiscount"], (decimal)line["Total"], (decimal)line["Tax"]));

            Ok(Post("DeleteSalesBuffer", new { PartNumber = SoapPart, UOM = "PCS" }));
        }

        [Fact]
        public void TheCartRefusesUnknownItemsBranchesCustomersAndMoreThanTheStock()
        {
            Fails(AddToCart("NO-SUCH-PART", 1, 10m), "Item NO-SUCH-PART not found");
            Fails(Post("AddSalesBuffer", new { Branch = "NOSUCH", PartNumber = SoapPart, Quantity = 1, SellingPrice = 120m, TransDate = Today }), "Unknown branch NOSUCH");
            Fails(AddToCart(SoapPart, 1, 120m, customer: "C99999"), "Customer C99999 not found");
            Fails(AddToCart(SoapPart, 0, 120m), "Quantity must be greater than zero");
            // A million units is far above the seeded stock, so the stock check is what refuses
            // it.
            Fails(AddToCart(SoapPart, 1000000, 120m), "Insufficient stock of Bar Soap 800g in branch HQ");
            // A date that does not parse is refused; no particular message is required.
            Fails(Post("AddSalesBuffer", new { Branch = "HQ", PartNumber = SoapPart, Quantity = 1, SellingPrice = 120m, TransDate = "not a date" }), "");
            // None of the refused adds may leave a line behind.
            Assert.Empty(Cart(SoapPart));
        }

        [Fact]
        public void DeleteSalesBufferTakesTheLineOutOfTheCart()
        {
            Ok(AddToCart(SugarPart, 1, 150m));
            Ok(Post("DeleteSalesBuffer", new { PartNumber = SugarPart, UOM = "PCS" }));
            Assert.Empty(Cart(SugarPart));
            // Deleting a line that is already gone is an error, not a silent no-op.
            Fails(Post("DeleteSalesBuffer", new { PartNumber = SugarPart, UOM = "PCS" }), "Item " + SugarPart + " is not in the cart");
        }

        [Fact]
        public void AddSalesTurnsTheCartIntoASaleWithANewReceiptNumber()
        {
            // The sugar line is 2 × 150 − 10 = 290 and the soap line is 120, so 410 pays the sale
            // in full through the bank account.
            Ok(AddToCart(SugarPart, 2, 150m, "C00001", discount: 10m));
            Ok(AddToCart(SoapPart, 1, 120m));
            var sale = Ok(Checkout(new { Branch = "HQ", Customer = "C00001", RefNo = "SalesTests", TransDate = Today, PaidAmount = 410m,
                PaymentMode = "BANK", BankAccount = "1100223344", IsCreditSale = false, CashAmount = 0m, InvoiceDueDate = "", DateDone = Today }));
            string receipt = (string)sale["DocNo"];
            // Receipt numbers are RCT followed by exactly six digits.
            Assert.Matches("^RCT[0-9]{6}$", receipt);
            Assert.False((bool)sale["IsCycleSale"]);
            // Checkout empties the cart.
            Assert.Empty(Cart(SugarPart));

            var lines = Sales(receipt);
            var sugar = lines.Single(l => (string)l["ItemCode"] == Sugar);
            Assert.Equal(("C00001", "Jane Wanjiku", "admin"), ((string)sugar["Customer"], (string)sugar["CustomerName"], (string)sugar["Staff"]));
            // Quantity is read as float, which holds 2 exactly.
            Assert.Equal((2f, 290m, 10m), ((float)sugar["Quantity"], (decimal)sugar["TotalSale"], (decimal)sugar["SpotDiscount"]));
            Assert.Equal(120m, (decimal)lines.Single(l => (string)l["ItemCode"] == Soap)["TotalSale"]);
            Ok(Post("DeleteSales", new { Branch = "HQ", OrderNo = receipt }));
        }

        [Fact]
        public void AddSalesRefusesAnEmptyCartAnUnknownBranchOrAccountAndCreditWithoutACustomer()
        {
            // Clears the soap line so the first checkout really meets an empty cart.
            Post("DeleteSalesBuffer", new { PartNumber = SoapPart, UOM = "" });
            Fails(Checkout(new { Branch = "HQ", TransDate = Today, PaymentMode = "CASH", DateDone = Today }), "There are no items in the cart");

            Ok(AddToCart(SoapPart, 1, 120m));
            Fails(Checkout(new { Branch = "NOSUCH", TransDate = Today, DateDone = Today }), "Unknown branch NOSUCH");
            Fails(Checkout(new { Branch = "HQ", TransDate = Today, BankAccount = "000", DateDone = Today }), "Unknown bank account 000");
            Fails(Checkout(new { Branch = "HQ", TransDate = Today, IsCreditSale = true, DateDone = Today }), "A credit sale needs a customer");
            // The refused checkouts left the cart as it was, so the single soap line is still
            // there.
            Assert.Single(Cart(SoapPart));
            Ok(Post("DeleteSalesBuffer", new { PartNumber = SoapPart, UOM = "" }));
        }

        [Fact]
        public void LoadSalesListsTheLinesOfTheBranchInThePeriod()
        {
            string receipt = Sell(SoapPart, 1, 120m);
            var line = Sales(receipt).Single();
            Assert.Equal((Soap, "Bar Soap 800g", "Household", "Soaps"), ((string)line["ItemCode"], (string)line["ItemDescription"], (string)line["ItemCategory"], (string)line["Category"]));
            // A tax-inclusive 120 splits as 120 × 16 / 116 = 16.55 tax and 120 − 16.55 = 103.45
            // net.
            Assert.Equal((120m, 16.55m, 103.45m), ((decimal)line["TotalSale"], (decimal)line["Tax"], (decimal)line["TotalLessTax"]));
            Assert.Equal("Cash Customer", (string)line["CustomerName"]);
            // A fresh sale with no returns may still be deleted.
            Assert.True((bool)line["DeleteSales"]);
            // Dates come back as day, English month abbreviation and year, whatever the server's
            // culture is.
            Assert.Equal(DateTime.Today.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture), (string)line["TransDate"]);

            // The same receipt is not visible when listing BR2.
            Assert.Empty(Sales(receipt, "BR2"));
            // A period that does not parse gives a null reply rather than an error body.
            Assert.Null(Post("LoadSales", new { Branch = "HQ", FromDate = "not a date", ToDate = Today }));
            Ok(Post("DeleteSales", new { Branch = "HQ", OrderNo = receipt }));
        }

        [Fact]
        public void DeleteSalesReversesTheReceiptAndItsNumberIsNotGivenAgain()
        {
            string receipt = Sell(SugarPart, 1, 150m);
            // The delete is scoped by branch, so the right receipt under the wrong branch counts
            // as not found.
            Fails(Post("DeleteSales", new { Branch = "BR2", OrderNo = receipt }), "Sale receipt " + receipt + " not found");
            Ok(Post("DeleteSales", new { Branch = "HQ", OrderNo = receipt }));
            Assert.Empty(Sales(receipt));
            Fails(Post("DeleteSales", new { Branch = "HQ", OrderNo = receipt }), "not found");

            string next = Sell(SugarPart, 1, 150m);
            // Receipts have a fixed width, so ordinal order is numeric order. A later receipt
            // above the deleted one shows the number was not handed out again.
            Assert.True(string.CompareOrdinal(next, receipt) > 0, next + " after " + receipt);
            Ok(Post("DeleteSales", new { Branch = "HQ", OrderNo = next }));
        }

        [Fact]
        public void CustomersAreAddedListedAndUpdated()
        {
            string name = "Peter Otieno " + Suffix();
            string no = NewCustomer(name);
            // Customer numbers are C followed by five digits.
            Assert.Matches("^C[0-9]{5}$", no);

            var listed = Rows(Api.Get("GetCustomers", Admin.Value)).Single(c => (string)c["CustomerNo"] == no);
            string mobile = (string)listed["MobileNo"];
            Assert.Equal(("Kiambu", "Individual"), ((string)listed["County"], (string)listed["CustomerType"]));
            // Mobile numbers must be unique even when the name differs.
            Fails(Post("AddCustomer", new { CustomerName = "Other " + name, MobileNo = mobile }), "A customer with mobile number " + mobile + " already exists");
            Fails(Post("AddCustomer", new { MobileNo = "0700" }), "Customer name is required");

            Ok(Post("UPDateCustomer", new { CustomerNo = no, CustomerName = name + " Jr", MobileNo = mobile, Email = "pj@customer.test",
                PhysicalAddress = "Kisumu CBD", County = "Kisumu" }));
            var updated = Rows(Api.Get("GetCustomers", Admin.Value)).Single(c => (string)c["CustomerNo"] == no);
            Assert.Equal((name + " Jr", "pj@customer.test", "Kisumu CBD", "Kisumu"),
                ((string)updated["CustomerName"], (string)updated["Email"], (string)updated["PhysicalAddress"], (string)updated["County"]));

            Fails(Post("UPDateCustomer", new { CustomerNo = "C99999", CustomerName = "X" }), "Customer C99999 not found");
            // Updating a customer to a mobile number another customer holds is refused.
            Fails(Post("UPDateCustomer", new { CustomerNo = no, CustomerName = name, MobileNo = "0711000001" }), "Another customer has mobile number 0711000001");
        }

        [Fact]
        public void ReturnsComeOffWhatTheReceiptCanStillReturn()
        {
            string customer = NewCustomer("Returns " + Suffix());
            // A fresh customer is used so that GetSaleReceiptNos lists only this test's receipt.
            string receipt = Sell(SugarPart, 2, 150m, customer, discount: 10m);
            JsonNode Line() => Rows(Post("GetSaleReceiptNos", P(new { CustomerNo = customer }))).Single(r => (string)r["ReceiptNo"] == receipt);
            object Return(string qty) => P(new { Branch = "HQ", RefNo = receipt, TransDate = Today, ItemCode = Sugar, Quantity = qty, UOM = "PCS", DateDone = Today });
            // Two sold with nothing returned yet, so both can still be returned.
            Assert.Equal((2m, 2m), ((decimal)Line()["Quantity"], (decimal)Line()["ReturnableQty"]));

            Ok(Post("AddSaleReturns", Return("1")));
            Assert.Equal(1m, (decimal)Line()["ReturnableQty"]);
            var returned = Rows(Post("GetReturnedSales", P(new { Branch = "HQ", DateFrom = Today, DateTo = Today }))).Single(r => (string)r["ReceiptNo"] == receipt);
            // The return is valued at the net line price: (2 × 150 − 10) / 2 = 145 per unit.
            Assert.Equal((customer, Sugar, 1m, 145m), ((string)returned["Customer"], (string)returned["ItemCode"], (decimal)returned["Quantity"], (decimal)returned["Amount"]));

            // Only one unit is left to return, so two are refused; the message shows the amount
            // with two decimals.
            Fails(Post("AddSaleReturns", Return("2")), "Only 1.00 of item " + Sugar + " on receipt " + receipt + " can be returned");
            Fails(Post("AddSaleReturns", Return("-1")), "Quantity must be a number greater than zero");
            Fails(Post("AddSaleReturns", P(new { Branch = "HQ", RefNo = "RCT999999", TransDate = Today, ItemCode = Sugar, Quantity = "1", UOM = "PCS", DateDone = Today })), "Sale receipt RCT999999 not found");
            Fails(Post("AddSaleReturns", P(new { Branch = "HQ", RefNo = receipt, TransDate = Today, ItemCode = Sugar, UOM = "PCS", DateDone = Today })), "Object reference");
            // Once a receipt has returns it can no longer be deleted, so this sale stays in the
            // data after the test.
            Fails(Post("DeleteSales", new { Branch = "HQ", OrderNo = receipt }), "has returns and cannot be deleted");

            Ok(Post("AddSaleReturns", Return("1")));
            // The second return uses up what was left, so nothing more can be returned.
            Assert.Equal(0m, (decimal)Line()["ReturnableQty"]);
            // Returns are listed by branch, so BR2 does not show this one.
            Assert.DoesNotContain(Rows(Post("GetReturnedSales", P(new { Branch = "BR2", DateFrom = Today, DateTo = Today }))), r => (string)r["ReceiptNo"] == receipt);
            Fails(Post("GetSaleReceiptNos", P(new { })), "Object reference");
        }

        [Fact]
        public void ReceiptInvoiceDeliveryNoteAndPreviewArePrintedForTheSale()
        {
            string receipt = Sell(SoapPart, 1, 120m, "C00001");
            var doc = new { Branch = "HQ", ReceiptNo = receipt };
            // Each printout must name its kind and the receipt it was printed for.
            foreach (var (op, kind) in new[] { ("PrintSalesReceipt", "Sales Receipt"), ("PrintSalesInvoice", "Sales Invoice"), ("PrintDeliveryNote", "Delivery Note") })
            {
                string text = PdfText(Post(op, doc));
                Assert.Contains(kind, text);
                Assert.Contains("DocNo: " + receipt, text);
            }

            // The preview is built from the body alone, with no saved sale behind it.
            string preview = PdfText(Post("PrintSalesInvoicePreview", new { Company = "999", Branch = "HQ", InvoiceDate = Today, CustomerNo = "C00001",
                CustomerEmail = "jane.wanjiku@customer.test", County = "Nairobi", Condition1 = "Pay now", InvoiceFooter = "Asante", InvoiceDueDate = Today }));
            Assert.Contains("Company: 001", preview);   // the caller's company, not the body's
            Assert.Contains("UserID: admin", preview);
            Assert.Contains("Condition1: Pay now", preview);

            Fails(Api.Post("PrintSalesInvoice", doc), "Object reference");   // no Token: no user, no company details
            Ok(Post("DeleteSales", new { Branch = "HQ", OrderNo = receipt }));
        }

        [Fact]
        public void ACycleSaleIsSentForReviewAndPrintsItsInvoiceAndAgreement()
        {
            // Clears any cycle line left in the cart so this sale holds one motorcycle only.
            Post("DeleteSalesBuffer", new { PartNumber = CyclePart, UOM = "" });
            Ok(AddToCart(CyclePart, 1, 125000m, "C00001"));
            // A unique registration ties the SMS checked below to this run. The chassis and engine
            // numbers are built from it as well.
            string reg = "KM" + Suffix();
            var sale = Ok(Checkout(new { Branch = "HQ", Customer = "C00001", RefNo = "", TransDate = Today, PaidAmount = 50000m, PaymentMode = "CASH",
                BankAccount = "", IsCreditSale = true, CashAmount = 50000m, InvoiceDueDate = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"),
                MYear = 2024, Make = "Bajaj", ChasisNo = "CH" + reg, RegistrationNo = reg, Color = "Red", EngineNo = "EN" + reg, Model = "Boxer",
                CycleCustomer = "John Kamau", CycleCustomerID = "30000001", CycleCustomerPinNo = "A111", CycleCustomerTelNo = "0722111222",
                PhysicalAddress = "Thika", LogBkTranferFee = 1500m, ServiceFee = 500m, Financier = "", DateDone = Today }));
            string invoice = (string)sale["DocNo"];
            // The cycle part makes the checkout a cycle sale, so its DocNo is the invoice to
            // review.
            Assert.True((bool)sale["IsCycleSale"]);

            // The approvers of "Invoice Reviewal" other than the seller (manager) get the invoice by mail, and an SMS.
            Ok(Post("SendInvoiceCycleNotification", new { Branch = "HQ", ReceiptNo = invoice }));
            // Last takes the newest mail with this subject in case the outbox holds earlier ones.
            string mail = Outbox.Mail("Invoice Review_" + invoice).Last();
            Assert.Contains("To: manager@bradabex.test", mail);
            Assert.Contains("Invoice <b>" + invoice + "</b>", mail);
            Assert.Contains("for customer John Kamau (ID No. 30000001, PIN A111)", mail);
            Assert.Contains("filename=InvoiceNo_" + invoice + ".pdf", mail);
            // The SMS shows the reviewer's address masked and points them to their mail.
            Assert.Contains(Outbox.Sms(ReviewerMobile), m => (string)m["message"] == "Invoice No " + invoice + " of motorcycle registration number "
                + reg + " is awating your approval. Please access email m****r@bradabex.test to proceed.");

            var doc = new { Branch = "HQ", ReceiptNo = invoice };
            // The cycle invoice and its sales agreement each print with the invoice number.
            foreach (var (op, kind) in new[] { ("PrintSalesInvoiceCycles", "Sales Invoice"), ("PrintSalesAgreementCycles", "Sales Agreement") })
            {
                string text = PdfText(Post(op, doc));
                Assert.Contains(kind, text);
                Assert.Contains("DocNo: " + invoice, text);
            }

            // Another company's user finds no such invoice; a user whose company has no other approver is refused.
            Fails(Post("SendInvoiceCycleNotification", doc, LoginTests.Token("other")), "Invoice records do not exist");
            Fails(Post("SendInvoiceCycleNotification", doc, LoginTests.Token("otherapprover")), "Approver for the Process Invoice Reviewal is not set.");

            // Without its Cycles row (the sale deleted, or a plain sale) there is nothing to review.
            Ok(Post("DeleteSales", new { Branch = "HQ", OrderNo = invoice }));
            // After the delete, the notice has no invoice to find.
            Fails(Post("SendInvoiceCycleNotification", doc), "Invoice records do not exist");
        }
    }
}
