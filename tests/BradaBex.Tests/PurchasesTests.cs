/*
 * Tests purchase receipts and the dashboard. AddLine saves one line of an order to its buffer,
 * keyed by order number, and Receive turns that whole buffer into a purchase receipt, which
 * LoadPurchasesList then shows. NewOrder gives every test its own order number, so buffers never
 * mix. Dashboard and chart tests read a figure before acting and compare it afterwards, because
 * the server keeps every earlier run's postings and only the change can be checked.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;
using static BradaBex.Tests.Api;

namespace BradaBex.Tests
{
    // Purchases: the order buffer, the purchase receipt it becomes (stock into the branch) and the list of
    // receipts; the dashboard figures (GetDashboard) and the monthly sales chart (DashboardSalesChart) that follow
    // the purchases and sales saved. Runs as br2store (branch BR2), so that its sales cart is its own.
    public class PurchasesTests
    {
        /// <summary>
        /// Soap and Sugar are each given both as item code and as part number, and the buffer takes
        /// either one.
        /// </summary>
        const string User = "br2store", Branch = "BR2", Supplier = "SUP001";
        const string Soap = "ITM00003", SoapPart = "6001000000035", Sugar = "ITM00001", SugarPart = "6001000000011";
        // A day no other test posts sales to; the sales test checks the change its own sale makes there.
        const string SaleDay = "2011-03-15";
        /// <summary>
        /// UTC+3, read once for the class; Today and the expected InvoiceDate both come from it.
        /// </summary>
        static readonly DateTime Now = DateTime.UtcNow.AddHours(3);
        static readonly string Today = Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// Shared by every instance, so two orders made in the same tick still differ.
        /// </summary>
        static int orders;

        /// <summary>
        /// xUnit makes one instance per test, so each test logs in as br2store afresh.
        /// </summary>
        readonly string token = LoginTests.Token(User, LoginTests.AdminPassword);

        /// <summary>
        /// The tick count plus a counter that counts across the whole run; Interlocked keeps the
        /// counter exact even if instances build orders at once.
        /// </summary>
        static string NewOrder() => $"PO{DateTime.UtcNow.Ticks}-{Interlocked.Increment(ref orders)}";

        JsonNode Post(string path, object body) => Api.Post(path, body, token);

        static void Refused(JsonNode reply, string message)
        {
            Assert.Equal("200", (string)reply["ResponseCode"]);
            Assert.Equal(message, (string)reply["ResponseDesc"]);
        }

        /// <summary>
        /// Amount is always sent as 0; the line's figures come from quantity, unit cost, discounts
        /// and the VAT flags.
        /// </summary>
        JsonNode AddLine(string order, string item, double quantity, decimal unitCost, string discountType = "", double discount = 0,
                         decimal spotDiscount = 0, bool sixteen = false, bool fourteen = false, string supplier = Supplier, string branch = Branch) =>
            Post("SavePurchaseReceiptBuffer", new
            {
                Branch = branch, OrderNo = order, ItemCode = item, Quantity = quantity, Amount = 0m, TransDate = Today, Supplier = supplier,
                UnitCost = unitCost, DiscountType = discountType, Discount = discount, SpotDiscount = spotDiscount,
                SixteenVATPerc = sixteen, FourteenVATPer = fourteen, ZeroVATPer = false
            });

        /// <summary>
        /// This GET answers the array itself, not a string in ResponseDesc.
        /// </summary>
        JsonArray Buffer(string order) => Api.Get("LoadPurchaseReceiptBuffer/" + order, token).AsArray();

        /// <summary>
        /// Single throws if the part is missing or listed twice, so it also checks one line per
        /// item.
        /// </summary>
        static JsonNode Line(JsonArray lines, string part) => lines.Single(l => (string)l["PartNumber"] == part);

        JsonNode Receive(string order, bool isCash = false) =>
            Post("SavePurchaseReceipt", new { Branch, OrderNo = order, TransDate = Today, IsCash = isCash, DateDone = Today });

        /// <summary>
        /// Rows of today's BR2 receipts whose InvoiceNo is the order number.
        /// </summary>
        JsonNode[] Purchases(string order) =>
            Post("LoadPurchasesList", new { Branch, FromDate = Today, ToDate = Today }).AsArray().Where(l => (string)l["InvoiceNo"] == order).ToArray();

        JsonNode Dashboard(string frequency, string date, string company = "001") =>
            Post("GetDashboard", new { Company = company, Frequency = frequency, TransDate = date, UserName = User });

        /// <summary>
        /// Dashboard figures come as strings and are parsed with the invariant culture.
        /// </summary>
        static decimal Figure(JsonNode dashboard, string name)
        {
            Ok(dashboard);
            return decimal.Parse((string)dashboard[name], CultureInfo.InvariantCulture);
        }

        JsonNode Chart(long year, string branch = Branch, bool allBranches = false, string company = "001") =>
            Post("DashboardSalesChart", new { Company = company, Branch = branch, AllBranches = allBranches, Year = year, UserName = User });

        // This year's and last year's figures of a month of the chart.
        static (decimal This, decimal Prev) Month(JsonNode chart, string month)
        {
            // Single throws unless the month name appears exactly once in the chart.
            var series = chart["dashboardSalesChartList"].AsArray().Single(m => (string)m["name"] == month)["series"].AsArray();
            return ((decimal)series[0]["value"], (decimal)series[1]["value"]);
        }

        [Fact]
        public void BufferLinesCarryTheirCostDiscountAndVat()
        {
            string order = NewOrder();
            Ok(AddLine(order, Soap, 10, 90m, "Percentage", 10, spotDiscount: 5m, sixteen: true));
            Ok(AddLine(order, SugarPart, 4, 120m, "Amount", 20, fourteen: true));

            var lines = Buffer(order);
            Assert.Equal(2, lines.Count);
            var soap = Line(lines, SoapPart);
            Assert.Equal("Bar Soap 800g", (string)soap["ItemDescription"]);
            Assert.Equal(order, (string)soap["OrderNo"]);
            // Soap: 10 × 90 = 900; 10% takes 90 and the spot discount 5, leaving net 805; 16% VAT
            // on that is 128.80, total 933.80.
            Assert.Equal(new[] { 900m, 90m, 805m, 128.80m, 933.80m },
                new[] { "ExtendedCost", "DiscountAmount", "NetCost", "TotalTax", "TotalCost" }.Select(c => (decimal)soap[c]).ToArray());
            var sugar = Line(lines, SugarPart);
            // Sugar: 4 × 120 = 480; an Amount discount of 20 leaves 460; 14% VAT is 64.40, total
            // 524.40.
            Assert.Equal(new[] { 480m, 20m, 460m, 64.40m, 524.40m },
                new[] { "ExtendedCost", "DiscountAmount", "NetCost", "TotalTax", "TotalCost" }.Select(c => (decimal)sugar[c]).ToArray());

            // The same item again replaces its line; with no VAT flag the item's own rate (16%) applies.
            Ok(AddLine(order, Soap, 12, 90m));
            soap = Line(Buffer(order), SoapPart);
            Assert.Equal(12, (double)soap["Quantity"]);
            // 12 × 90 = 1080 with no discount; 16% gives 172.80, total 1252.80.
            Assert.Equal((1080m, 172.80m, 1252.80m), ((decimal)soap["NetCost"], (decimal)soap["TotalTax"], (decimal)soap["TotalCost"]));
        }

        [Fact]
        public void DeletingALineLeavesTheRestOfTheOrder()
        {
            string order = NewOrder();
            Ok(AddLine(order, Soap, 2, 90m));
            Ok(AddLine(order, Sugar, 3, 120m));

            // A line is deleted by part number and UOM; deleting it again is refused as not on the
            // order.
            Ok(Post("DeletePurchaseReceiptBuffer", new { OrderNo = order, ItemCode = SugarPart, UOM = "PCS" }));
            Assert.Equal(new[] { SoapPart }, Buffer(order).Select(l => (string)l["PartNumber"]).ToArray());
            Refused(Post("DeletePurchaseReceiptBuffer", new { OrderNo = order, ItemCode = SugarPart, UOM = "PCS" }),
                $"Item {SugarPart} is not on order {order}");
        }

        [Fact]
        public void ReceivingTheOrderMakesAPurchaseReceiptTheListShows()
        {
            string order = NewOrder();
            Ok(AddLine(order, Soap, 10, 90m, "Percentage", 10, spotDiscount: 5m, sixteen: true));
            Ok(AddLine(order, Sugar, 4, 120m));
            Ok(Receive(order));

            // Receiving empties the order's buffer.
            Assert.Empty(Buffer(order));
            var lines = Purchases(order);
            // The list shows Sugar before Soap, not in the order the lines were added.
            Assert.Equal(new[] { Sugar, Soap }, lines.Select(l => (string)l["ItemCode"]).ToArray());
            var soap = lines[1];
            Assert.Equal("Demo Distributors Ltd", (string)soap["Supplier"]);
            Assert.Equal("Approved", (string)soap["ApprovalStatus"]);
            // The invariant culture gives English month abbreviations, e.g. 15-Mar-2011.
            Assert.Equal(Now.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture), (string)soap["InvoiceDate"]);
            Assert.Equal((SoapPart, "Bar Soap 800g", "PCS"), ((string)soap["PartNumber"], (string)soap["ItemDescription"], (string)soap["UOM"]));
            Assert.Equal(10, (double)soap["Quantity"]);
            // The list's Discount is the amount taken (10% of 900 = 90), SpotDiscount stands
            // apart, and Tax is 16% of the net 805.
            Assert.Equal(new[] { 90m, 900m, 90m, 5m, 805m, 128.80m },
                new[] { "UnitCost", "ExtendedCost", "Discount", "SpotDiscount", "NetCost", "Tax" }.Select(c => (decimal)soap[c]).ToArray());

            // A received order takes no more lines and is not received twice.
            Refused(Receive(order), $"Order {order} has already been received");
            Refused(AddLine(order, Soap, 1, 90m), $"Order {order} has already been received");
        }

        [Fact]
        public void ReceivedStockRaisesTheInventoryValueByItsUnitCost()
        {
            var price = Post("GetItemBasePricePerPriceBandMainwarehouse", new { Branch, PartNumber = Soap });
            // The line is costed at this same unit cost, so the stock value should rise by exactly
            // quantity × cost.
            decimal unitCost = (decimal)price["UnitCost"];
            Assert.True(unitCost > 0);

            // The inventory value is the whole company's: another session's posting between the two readings moves it
            // too, so a reading is taken again (with a new order) when that happens.
            for (int attempt = 1; ; attempt++)
            {
                decimal before = Figure(Dashboard("Weekly", Today), "InventoryValue");
                string order = NewOrder();
                Ok(AddLine(order, Soap, 7, unitCost));
                Ok(Receive(order, isCash: true));
                decimal rise = Figure(Dashboard("Weekly", Today), "InventoryValue") - before;
                // Stops on an exact rise; on the third try the assertion runs anyway and fails
                // showing both figures. E.g. a cost of 90 needs a rise of 630.
                if (rise == 7 * unitCost || attempt == 3)
                {
                    Assert.Equal(7 * unitCost, rise);
                    break;
                }
            }
        }

        [Fact]
        public void ASaleShowsInTheDayFiguresAndTheBranchsMonthlyChart()
        {
            string order = NewOrder();
            Ok(AddLine(order, Soap, 5, 90m));
            Ok(Receive(order));

            // Readings before the sale: the sale day, the day after (whose SalesPrev covers the
            // sale day), the month, both years' charts and the all-branches chart.
            var day = Dashboard("Daily", SaleDay);
            var nextDay = Dashboard("Daily", "2011-03-16");
            var month = Dashboard("Monthly", "2011-03-31");
            var chart = Chart(2011);
            var nextYear = Chart(2012);
            var allBranches = Chart(2011, "", allBranches: true);

            // The result is not checked, since there may be nothing in the cart to delete.
            Post("DeleteSalesBuffer", new { PartNumber = SoapPart, UOM = "" }); // what an interrupted run may have left in the cart
            // 2 × 120 = 240, paid in full in cash, so every figure below should rise by 240.
            Ok(Post("AddSalesBuffer", new { Branch, PartNumber = SoapPart, Customer = "", Quantity = 2, SellingPrice = 120m, TransDate = SaleDay, SpotDiscount = 0m }));
            var sale = Post("AddSales", new
            {
                Branch, Customer = "", RefNo = "PurchasesTests", TransDate = SaleDay, PaidAmount = 240m, PaymentMode = "CASH", BankAccount = "",
                IsCreditSale = false, SpotDiscount = 0m, CashAmount = 240m, InvoiceDueDate = SaleDay, DateDone = SaleDay
            });
            Ok(sale);

            Assert.Equal(Figure(day, "Sales") + 240m, Figure(Dashboard("Daily", SaleDay), "Sales"));
            // The day after's SalesPrev takes in the sale, so SalesPrev reads the day before the
            // given date.
            Assert.Equal(Figure(nextDay, "SalesPrev") + 240m, Figure(Dashboard("Daily", "2011-03-16"), "SalesPrev"));
            Assert.Equal(Figure(month, "Sales") + 240m, Figure(Dashboard("Monthly", "2011-03-31"), "Sales"));

            var after = Chart(2011);
            Ok(after);
            Assert.Equal("Monthly sales 2011 and 2010 - Second Branch", (string)after["Header"]);
            Assert.Equal(new[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sept", "Oct", "Nov", "Dec" },
                after["dashboardSalesChartList"].AsArray().Select(m => (string)m["name"]).ToArray());
            Assert.Equal("Sales for Year 2011", (string)after["dashboardSalesChartList"][2]["series"][0]["name"]);
            Assert.Equal(Month(chart, "Mar").This + 240m, Month(after, "Mar").This);
            // April's pair is unchanged: the sale counts only in its own month.
            Assert.Equal(Month(chart, "Apr"), Month(after, "Apr"));
            // In the 2012 chart, the 2011 sale shows in the previous-year series.
            Assert.Equal(Month(nextYear, "Mar").Prev + 240m, Month(Chart(2012), "Mar").Prev);
            // The all-branches chart takes in BR2's sale as well.
            Assert.Equal(Month(allBranches, "Mar").This + 240m, Month(Chart(2011, "", allBranches: true), "Mar").This);
            // The chart reply also carries a dashboardWeeklySales block with its own ResponseCode.
            Assert.Equal("1", (string)after["dashboardWeeklySales"]["ResponseCode"]);
        }

        [Fact]
        public void TheBufferRefusesWhatItChecks()
        {
            string order = NewOrder();
            // Each check is refused with its own message, and none of them leaves a line in the
            // buffer.
            Refused(AddLine("", Soap, 1, 90m), "Order number is required");
            Refused(AddLine(order, Soap, 1, 90m, branch: "XX"), "Unknown branch XX");
            Refused(AddLine(order, Soap, 1, 90m, supplier: ""), "Supplier is required");
            Refused(AddLine(order, Soap, 1, 90m, supplier: "SUP999"), "Unknown supplier SUP999");
            Refused(AddLine(order, "NOPE", 1, 90m), "Item NOPE not found");
            Refused(AddLine(order, Soap, 0, 90m), "Quantity must be greater than zero");
            // 1 × 90 = 90, while the discounts come to 80 + 20 = 100, more than the line.
            Refused(AddLine(order, Soap, 1, 90m, "Amount", 80, spotDiscount: 20m), "Discounts exceed the cost of the line");
            Assert.Empty(Buffer(order));
            Refused(Receive(order), $"There are no items on order {order}");
        }

        [Fact]
        public void TheDashboardAnswersNothingForAnotherCompanyAnUnknownBranchOrNoToken()
        {
            // Another company's figures are refused, and so are calls made without a token.
            Refused(Dashboard("Daily", SaleDay, "XYZ"), "UnAuthorized");
            Refused(Chart(2011, Branch, company: "XYZ"), "UnAuthorized");
            Refused(Api.Post("GetDashboard", new { Company = "001", Frequency = "Daily", TransDate = SaleDay, UserName = User }), "UnAuthorized");
            Refused(Api.Post("DashboardSalesChart", new { Company = "001", Branch, AllBranches = false, Year = 2011, UserName = User }), "UnAuthorized");
            // An unknown branch is not refused: the reply has neither a ResponseCode nor a chart
            // list.
            var chart = Chart(2011, "XX");
            Assert.Null((string)chart["ResponseCode"]);
            Assert.Null(chart["dashboardSalesChartList"]);
            // With AllBranches set, the unknown branch is passed over and the header reads All
            // branches.
            var all = Chart(2011, "XX", allBranches: true);
            Ok(all);
            Assert.Equal("Monthly sales 2011 and 2010 - All branches", (string)all["Header"]);
        }
    }
}
