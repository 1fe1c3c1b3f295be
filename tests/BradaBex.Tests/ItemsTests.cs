/*
 * Drives the item endpoints over HTTP with one shared log-in token and checks that what one call
 * saves, imports, re-prices, deactivates or deletes is what the later list, dropdown and price
 * look-up calls answer. Each test builds its own data through NewCategory, NewItem and Import,
 * using Fresh codes so tests never collide on the same category or part number. Prices are read
 * back two ways: PriceRow reads the branch price list row and Price reads one item's price bands.
 * AssertOk and AssertRefused pin the two answer shapes the service uses: code "1" for success, and
 * code "200" with a reason text for a refusal.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace BradaBex.Tests
{
    // Items, categories, item master and prices: what one job saves, imports or re-prices is what the lists,
    // dropdowns and price look-ups answer next. Every test makes its own categories and items with fresh codes.
    public class ItemsTests
    {
        /// <summary>
        /// Logs in once, on first use, and every test in the class then shares that one token.
        /// </summary>
        static readonly Lazy<string> Login = new Lazy<string>(() => LoginTests.Token());
        static string Token => Login.Value;
        /// <summary>
        /// Shared by all calls to Fresh; it only ever grows, so no two codes made in one run end
        /// the same.
        /// </summary>
        static int counter;

        /// <summary>
        /// Builds the prefix, then 13 digits of UTC month to millisecond, then the next counter
        /// value. Interlocked keeps the increment atomic, so two calls in the same millisecond
        /// still get different codes.
        /// </summary>
        static string Fresh(string prefix) => prefix + DateTime.UtcNow.ToString("MMddHHmmssfff") + Interlocked.Increment(ref counter);

        static JsonNode Get(string path) => Api.Get(path, Token);
        static JsonNode Post(string path, object body) => Api.Post(path, body, Token);

        /// <summary>
        /// Passes the whole JSON answer as the failure message, so a failed test shows what the
        /// service said.
        /// </summary>
        static void AssertOk(JsonNode response) => Assert.True((string)response["ResponseCode"] == "1", response.ToJsonString());

        /// <summary>
        /// A refusal is ResponseCode "200" with a reason; only a substring of the reason is
        /// matched, so the wording around it may vary.
        /// </summary>
        static void AssertRefused(JsonNode response, string message)
        {
            Assert.Equal("200", (string)response["ResponseCode"]);
            Assert.Contains(message, (string)response["ResponseDesc"]);
        }

        // A new category with one sub-category.
        static (string Category, string SubCategory) NewCategory()
        {
            string category = Fresh("Cat"), sub = Fresh("Sub");
            // The category name goes in the URL path, so the fresh codes are kept to plain letters
            // and digits.
            AssertOk(Get("SaveItemCategories/" + category));
            AssertOk(Post("SaveItemSubCategories", new { Category = category, SubCategory = sub }));
            return (category, sub);
        }

        // One spreadsheet row of AddItemImportOnlyJson (every value is text).
        static object Row(string part, string category, string sub, string cost, string retail, string wholesale = "0", string qty = "0",
                          string supplier = "SUP001", string vat = "16", string description = null) =>
            new { PartNumber = part, ItemDescription = description ?? "Item " + part, Company = supplier, Category = category, SubCategory = sub,
                  UOM = "PCS", BP = cost, RetailPrice = retail, WSalePrice = wholesale, Qnty = qty, VATPerc = vat, VATInclusive = "Yes" };

        static JsonNode Import(string branch, params object[] rows) => Post("AddItemImportOnlyJson", new { Branch = branch, list = rows });

        // A new item (imported, with prices at HQ); answers its part number.
        static string NewItem(string cost = "80", string retail = "100", string wholesale = "95", string qty = "10")
        {
            var (category, sub) = NewCategory();
            string part = Fresh("PN");
            AssertOk(Import("HQ", Row(part, category, sub, cost, retail, wholesale, qty)));
            return part;
        }

        /// <summary>
        /// The request wraps its filter as JSON text inside Paragm1, and the answer's ResponseDesc
        /// is itself JSON text. It is parsed a second time to get the array of rows.
        /// </summary>
        static JsonArray PriceList(string branch)
        {
            var response = Post("GetItemsPricesForAdjustmentWholeSalers", new { Paragm1 = "{\"Branch\":\"" + branch + "\"}" });
            AssertOk(response);
            return JsonNode.Parse((string)response["ResponseDesc"]).AsArray();
        }

        /// <summary>
        /// Answers null when the branch list has no row for the part, which the delete and
        /// deactivation tests rely on.
        /// </summary>
        static JsonNode PriceRow(string branch, string part) => PriceList(branch).FirstOrDefault(r => (string)r["PartNumber"] == part);

        /// <summary>
        /// The item code is only learnt from the HQ price list. It throws if the part has no row
        /// there, so it must be called while the item is still listed.
        /// </summary>
        static string ItemCode(string part) => (string)PriceRow("HQ", part)["ItemCode"];

        static JsonNode Price(string branch, string part) =>
            Post("GetItemBasePricePerPriceBandMainwarehouse", new { Branch = branch, PartNumber = part });

        /// <summary>
        /// True when any element of the array has this field equal to value; used to check presence
        /// or absence after saves and deletes.
        /// </summary>
        static bool Lists(JsonNode list, string field, string value) => list.AsArray().Any(x => (string)x[field] == value);

        /// <summary>
        /// The body for SaveItem. Unlike an import row, UnitCost is a decimal and the taxable and
        /// VAT-inclusive flags are always true.
        /// </summary>
        static object Item(string part, string sub, string description = null, decimal cost = 80.5m, string retail = "100", string supplier = "SUP001") =>
            new { ItemDescription = description ?? "Item " + part, SubCategory = sub, UOM = "PCS", UnitCost = cost, RetailPrice = retail,
                  IsTaxable = true, PartNumber = part, SalesVATInclusive = true, Supplier = supplier };

        [Fact]
        public void SaveItemCategoriesAddsACategoryThatSelectAllItemCategoriesLists()
        {
            string category = Fresh("Cat");
            AssertOk(Get("SaveItemCategories/" + category));
            var all = Get("SelectAllItemCategories").AsArray();
            // The category is expected under company "001", the company the shared log-in belongs
            // to.
            Assert.Contains(all, c => (string)c["Category"] == category && (string)c["Company"] == "001");
        }

        [Fact]
        public void LoadItemCategoriesAnswersEachCategoryAsValueAndLabel()
        {
            string category = Fresh("Cat");
            AssertOk(Get("SaveItemCategories/" + category));
            var list = Get("LoadItemCategories");
            Assert.Contains(list.AsArray(), c => (string)c["value"] == category && (string)c["label"] == category);
        }

        [Fact]
        public void DeleteItemCategoriesRemovesTheCategoryFromTheList()
        {
            string category = Fresh("Cat");
            AssertOk(Get("SaveItemCategories/" + category));
            AssertOk(Get("DeleteItemCategories/" + category));
            Assert.False(Lists(Get("SelectAllItemCategories"), "Category", category));
        }

        [Fact]
        public void SaveItemSubCategoriesAddsASubCategoryUnderItsCategory()
        {
            var (category, sub) = NewCategory();
            var all = Get("SelectAllItemSubCategories").AsArray();
            Assert.Contains(all, s => (string)s["SubCategory"] == sub && (string)s["Category"] == category && (string)s["Company"] == "001");
        }

        [Fact]
        public void LoadItemSubCategoriesAnswersTheSubCategoriesOfOneCategory()
        {
            var (category, sub) = NewCategory();
            var list = Get("LoadItemSubCategories/" + category).AsArray();
            // The category is new and has exactly one sub-category, so the list must hold that one
            // entry. A category that does not exist answers an empty array rather than a refusal.
            Assert.Equal(sub, (string)Assert.Single(list)["value"]);
            Assert.Empty(Get("LoadItemSubCategories/" + Fresh("NoCat")).AsArray());
        }

        [Fact]
        public void DeleteItemSubCategoriesRemovesTheSubCategory()
        {
            var (category, sub) = NewCategory();
            AssertOk(Post("DeleteItemSubCategories", new { Category = category, SubCategory = sub }));
            Assert.False(Lists(Get("SelectAllItemSubCategories"), "SubCategory", sub));
            // The category can only be deleted once its sub-category is gone; the refusal for a
            // category in use is tested further down.
            AssertOk(Get("DeleteItemCategories/" + category));
        }

        [Fact]
        public void LoadSupplierCodesListsASupplierAnImportCreated()
        {
            var (category, sub) = NewCategory();
            string supplier = Fresh("Supplier ");
            // A supplier name the service has not seen is created by the import. The test then
            // finds it by label and only checks the prefix of the code it was given.
            AssertOk(Import("HQ", Row(Fresh("PN"), category, sub, "10", "12", supplier: supplier)));
            var found = Get("LoadSupplierCodes").AsArray().Single(s => (string)s["label"] == supplier);
            Assert.StartsWith("SUP", (string)found["value"]);
        }

        [Fact]
        public void LoadSetCodesPerCategoryAnswersTheCodesOfOneCategory()
        {
            // Relies on the seeded set codes: UOM must hold PCS and BANK must hold KCB, while an
            // unknown category answers an empty array.
            var uoms = Get("LoadSetCodesPerCategory/UOM").AsArray();
            Assert.Contains(uoms, u => (string)u["value"] == "PCS" && (string)u["label"] == "Pieces");
            Assert.Contains(Get("LoadSetCodesPerCategory/BANK").AsArray(), b => (string)b["value"] == "KCB");
            Assert.Empty(Get("LoadSetCodesPerCategory/" + Fresh("NONE")).AsArray());
        }

        [Fact]
        public void LoadStoreBranchesAnswersTheCompanysBranchesMainWarehouseFirst()
        {
            var branches = Get("LoadStoreBranches").AsArray();
            // Index 0 must be HQ, the main warehouse, before any other branch.
            Assert.Equal("HQ", (string)branches[0]["value"]);
            Assert.Equal("Head Office", (string)branches[0]["label"]);
            Assert.Contains(branches, b => (string)b["value"] == "BR2" && (string)b["label"] == "Second Branch");
        }

        [Fact]
        public void LoadItemCodesListsAnItemWithItsCategorySupplierAndCost()
        {
            var (category, sub) = NewCategory();
            string part = Fresh("PN");
            AssertOk(Import("HQ", Row(part, category, sub, "42.50", "60", description: "Blue pen " + part)));
            var item = Get("LoadItemCodes").AsArray().Single(i => (string)i["PartNumber"] == part);
            Assert.StartsWith("ITM", (string)item["value"]);
            // The label joins the part number and the description with " - ".
            Assert.Equal(part + " - Blue pen " + part, (string)item["label"]);
            Assert.Equal(category, (string)item["Category"]);
            Assert.Equal("Demo Distributors Ltd", (string)item["Company"]);
            // The import cost "42.50" text comes back as the decimal 42.5.
            Assert.Equal(42.5m, (decimal)item["UnitCost"]);
        }

        [Fact]
        public void GetItemMasterDropdownsAnswersCategoriesSuppliersAndUnits()
        {
            string category = Fresh("Cat");
            AssertOk(Get("SaveItemCategories/" + category));
            var dropdowns = Get("GetItemMasterDropdowns");
            AssertOk(dropdowns);
            // Each dropdown arrives as JSON text inside the answer, so it is parsed before
            // searching; the key is spelled "itemcategores" in the answer.
            Assert.True(Lists(JsonNode.Parse((string)dropdowns["itemcategores"]), "value", category));
            Assert.True(Lists(JsonNode.Parse((string)dropdowns["suppliers"]), "value", "SUP001"));
            Assert.True(Lists(JsonNode.Parse((string)dropdowns["uoms"]), "value", "PCS"));
        }

        [Fact]
        public void SaveItemCreatesAnItemThePriceLookUpFindsByPartNumber()
        {
            var (_, sub) = NewCategory();
            string part = Fresh("PN");
            AssertOk(Post("SaveItem", Item(part, sub, retail: "116")));
            var price = Price("HQ", part);
            Assert.Equal("Item " + part, (string)price["ItemDescription"]);
            Assert.Equal("PCS", (string)price["UOM"]);
            // With VAT inside a retail price of 116 and a 16 percent rate, 116 splits into a base
            // price of 100 and tax of 16.
            Assert.Equal(116m, (decimal)price["CurrentSP"]);
            Assert.Equal(16m, (decimal)price["Tax"]);          // VAT inside the retail price
            Assert.Equal(100m, (decimal)price["BasePrice"]);
            Assert.Equal(80.5m, (decimal)price["UnitCost"]);
        }

        [Fact]
        public void UPDateItemChangesTheItemAndItsPricesInOneBranch()
        {
            string part = NewItem();
            var (_, sub) = NewCategory();
            // Only BR2 is updated; the sub-category is moved to a second, fresh one so the change
            // can be seen in the price list row.
            AssertOk(Post("UPDateItem", new { Branch = "BR2", ItemCode = ItemCode(part), ItemDescription = "Renamed " + part, SubCategory = sub,
                UOM = "BOX", UnitCost = 85m, RetailPrice = 110m, WSSellingPrice = 104m, MinQty = 12f, WSSellingPrice2 = 99m, MinQty2 = 48f,
                IsTaxable = true, Supplier = "SUP001", Reorderlevel = 5f, SalesVATInclusive = true }));
            var br2 = Price("BR2", part);
            Assert.Equal("Renamed " + part, (string)br2["ItemDescription"]);
            Assert.Equal("BOX", (string)br2["UOM"]);
            // The five values are compared as one tuple: retail price, first wholesale price and
            // its minimum quantity, and second wholesale price and its minimum quantity.
            Assert.Equal((110m, 104m, 12f, 99m, 48f), ((decimal)br2["CurrentSP"], (decimal)br2["WholeSalePrice"], (float)br2["MinDiscountQnty"],
                                                        (decimal)br2["WholeSale2"], (float)br2["MinQnty2"]));
            Assert.Equal(sub, (string)PriceRow("BR2", part)["ItemSubCategory"]);
            Assert.Equal(100m, (decimal)Price("HQ", part)["CurrentSP"]);   // HQ keeps its price
        }

        [Fact]
        public void DeleteItemRemovesAnItemWithoutTransactions()
        {
            string part = NewItem();
            AssertOk(Get("DeleteItem/" + ItemCode(part)));
            // After deletion the price list has no row and the look-up answers an object without a
            // part number.
            Assert.Null(PriceRow("HQ", part));
            Assert.Null((string)Price("HQ", part)["PartNumber"]);
        }

        [Fact]
        public void AddItemInActivationTakesTheItemOffTheListsOnce()
        {
            string part = NewItem();
            string code = ItemCode(part);
            AssertOk(Get("AddItemInActivation/" + code));
            Assert.Null(PriceRow("HQ", part));
            Assert.Null((string)Price("HQ", part)["PartNumber"]);
            // Deactivating the same item again is refused, so a second call has no effect.
            AssertRefused(Get("AddItemInActivation/" + code), "already inactive");
        }

        [Fact]
        public void AddItemImportOnlyJsonStagesEachRowAndSavesItWithItsPrices()
        {
            string category = Fresh("ImpCat"), sub = Fresh("ImpSub"), first = Fresh("PN"), second = Fresh("PN"), supplier = Fresh("Supplier ");
            // Imports two rows into BR2 with sub-categories that were never saved: the first
            // carries a thousands separator in its cost, and the second has VAT "0".
            AssertOk(Import("BR2", Row(first, category, sub, "1,200.50", "1500", "1400", "10", supplier),
                                   Row(second, category, sub, "50", "70", "65", "5", vat: "0")));
            var row = PriceRow("BR2", first);
            // "1,200.50" is read as 1200.5; the wholesale quantity column lands as MinQty.
            Assert.Equal((1200.5m, 1500m, 1400m, 10m), ((decimal)row["PacksCost"], (decimal)row["PacksSP"], (decimal)row["WSalePrice"], (decimal)row["MinQty"]));
            Assert.Equal((category, sub, supplier), ((string)row["Category"], (string)row["ItemSubCategory"], (string)row["Company"]));
            Assert.True((bool)row["Taxable"]);
            // The row with VAT "0" is stored as not taxable, while the default VAT "16" makes the
            // first row taxable.
            Assert.False((bool)PriceRow("BR2", second)["Taxable"]);
            // The import itself created the sub-category under its category.
            Assert.Contains(Get("SelectAllItemSubCategories").AsArray(), s => (string)s["SubCategory"] == sub && (string)s["Category"] == category);

            AssertOk(Import("BR2", Row(first, category, sub, "1250", "1550", description: "Re-imported")));   // a known part number is updated
            row = PriceRow("BR2", first);
            Assert.Equal(("Re-imported", 1550m), ((string)row["ItemDescription"], (decimal)row["PacksSP"]));
            // The re-import updated the existing row instead of adding a second one for the same
            // part number.
            Assert.Single(PriceList("BR2"), r => (string)r["PartNumber"] == first);
        }

        [Fact]
        public void GetItemBasePricePerPriceBandMainwarehouseAnswersTheBandsAndTax()
        {
            // Worked numbers: a retail price of 116 with 16 percent VAT included splits into a
            // base of 100 plus 16 tax. The cost of 58 splits the same way into 50 plus a buying
            // tax of 8.
            string part = NewItem(cost: "58", retail: "116", wholesale: "110", qty: "12");
            var price = Price("HQ", part);
            Assert.Equal((100m, 116m, 16m), ((decimal)price["BasePrice"], (decimal)price["ExtendedPrice"], (decimal)price["Tax"]));
            Assert.Equal((58m, 8m), ((decimal)price["UnitCost"], (decimal)price["BuyingTax"]));
            // Price band A starts at quantity 1, and band B starts at the wholesale minimum
            // quantity 12 with the wholesale price 110.
            Assert.Equal((1f, 12f, 110m), ((float)price["PriceBandAQty"], (float)price["PriceBandBQty"], (decimal)price["WholeSalePrice"]));
            Assert.Equal((true, true, false, 16f), ((bool)price["IsTaxable"], (bool)price["VATInclusive"], (bool)price["IsCycleSale"], (float)price["VATPerc"]));

            var unknown = Price("HQ", Fresh("NOPE"));          // no row: the code answers an empty object
            Assert.Null((string)unknown["PartNumber"]);
            Assert.Equal(0m, (decimal)unknown["CurrentSP"]);
            // The same request with a token the service does not know is refused with code "200".
            Assert.Equal("200", (string)Api.Post("GetItemBasePricePerPriceBandMainwarehouse", new { Branch = "HQ", PartNumber = part }, "no-such-token")["ResponseCode"]);
        }

        [Fact]
        public void GetItemsPricesForAdjustmentWholeSalersListsABranchWithTheMastersPricesUntilItHasItsOwn()
        {
            string part = NewItem(cost: "40", retail: "60", wholesale: "55", qty: "6");
            // The item was only imported at HQ, yet the BR2 list already shows it with the
            // master's cost, prices and minimum quantity.
            var row = PriceRow("BR2", part);
            Assert.Equal(("BR2", 40m, 60m, 55m, 6m), ((string)row["Branch"], (decimal)row["PacksCost"], (decimal)row["PacksSP"],
                                                     (decimal)row["WSalePrice"], (decimal)row["MinQty"]));

            // Without a Branch in Paragm1 the call is refused, and the test pins the text of that
            // refusal.
            AssertRefused(Post("GetItemsPricesForAdjustmentWholeSalers", new { Paragm1 = "{}" }), "Object reference");   // no Branch
        }

        [Fact]
        public void AddPriceAdjustmentsWholeSalersRepricesOneItemInOneBranch()
        {
            string part = NewItem();
            // The sub-category is sent empty and the date is today's, formatted as year-month-day.
            AssertOk(Post("AddPriceAdjustmentsWholeSalers", new { Branch = "BR2", ItemCode = ItemCode(part), PacksCost = 90m, PacksSP = 120m,
                Taxable = true, VATInclusive = true, WSalePrice = 115m, MinQty = 12f, WSalePrice2 = 105m, MinQty2 = 60f, ReorderLevel = 7f,
                ItemDescription = "Repriced " + part, ItemSubCategory = "", TransDate = DateTime.Today.ToString("yyyy-MM-dd") }));
            var br2 = Price("BR2", part);
            Assert.Equal((90m, 120m, 115m, 12f, 105m, 60f), ((decimal)br2["UnitCost"], (decimal)br2["CurrentSP"], (decimal)br2["WholeSalePrice"],
                (float)br2["MinDiscountQnty"], (decimal)br2["WholeSale2"], (float)br2["MinQnty2"]));
            Assert.Equal("Repriced " + part, (string)br2["ItemDescription"]);
            // The reorder level is read from the price list row because the price look-up does not
            // answer it.
            Assert.Equal(7m, (decimal)PriceRow("BR2", part)["ReorderLevel"]);
            // Only BR2 is re-priced; HQ keeps the retail price of 100 set by NewItem.
            Assert.Equal(100m, (decimal)Price("HQ", part)["CurrentSP"]);
        }

        [Fact]
        public void AddPriceAdjustmentsRetailJsonRepricesTheListedItemsByPartNumber()
        {
            string first = NewItem(), second = NewItem();
            // Identifies each line by its part number alone, with ItemCode left empty. Taxable
            // "No" is expected to turn tax off for the item.
            object Line(string part, string retail) => new { PartNumber = part, ItemDescription = "", Category = "", BP = "82", RetailPrice = retail,
                Taxable = "No", VATInclusive = "Yes", Qnty = 6, WSalePrice = 99m, Qnty2 = 24, WSalePrice2 = 97m, Company = "", ItemCode = "" };
            var response = Post("AddPriceAdjustmentsRetailJson", new { Branch = "HQ", TransDate = DateTime.Today.ToString("yyyy-MM-dd"),
                                                                      list = new[] { Line(first, "104"), Line(second, "130") } });
            // The answer counts the lines it adjusted: two lines give "2 item price(s) adjusted".
            Assert.Equal(("1", "2 item price(s) adjusted"), ((string)response["ResponseCode"], (string)response["ResponseDesc"]));
            var price = Price("HQ", first);
            Assert.Equal((82m, 104m, 99m, 6f, 97m, 24f), ((decimal)price["UnitCost"], (decimal)price["CurrentSP"], (decimal)price["WholeSalePrice"],
                (float)price["MinDiscountQnty"], (decimal)price["WholeSale2"], (float)price["MinQnty2"]));
            // Taxable "No" makes the item not taxable, so its tax comes back 0.
            Assert.Equal((false, 0m), ((bool)price["IsTaxable"], (decimal)price["Tax"]));
            Assert.Equal(130m, (decimal)Price("HQ", second)["CurrentSP"]);
        }

        [Fact]
        public void CategoryJobsRefuseDuplicatesUnknownNamesAndCategoriesInUse()
        {
            var (category, sub) = NewCategory();
            AssertRefused(Get("SaveItemCategories/" + category), "already exists");
            AssertRefused(Post("SaveItemSubCategories", new { Category = category, SubCategory = sub }), "already exists");
            AssertRefused(Post("SaveItemSubCategories", new { Category = Fresh("NoCat"), SubCategory = Fresh("Sub") }), "Unknown category");
            AssertRefused(Get("DeleteItemCategories/" + Fresh("NoCat")), "Unknown category");
            // The category still has its sub-category, so deleting it is refused.
            AssertRefused(Get("DeleteItemCategories/" + category), "has sub-categories or items");
            AssertRefused(Post("DeleteItemSubCategories", new { Category = category, SubCategory = Fresh("Sub") }), "Unknown sub-category");

            // An item must exist under the sub-category before its delete is refused for "has
            // items"; the order of these two steps matters.
            AssertOk(Import("HQ", Row(Fresh("PN"), category, sub, "1", "2")));
            AssertRefused(Post("DeleteItemSubCategories", new { Category = category, SubCategory = sub }), "has items");
        }

        [Fact]
        public void ItemJobsRefuseUnknownCodesDuplicatesAndItemsWithStock()
        {
            string part = NewItem();
            var (_, sub) = NewCategory();
            // Refused because the part number already belongs to the item NewItem made.
            AssertRefused(Post("SaveItem", Item(part, sub)), "already exists");
            AssertRefused(Post("SaveItem", Item(Fresh("PN"), Fresh("NoSub"))), "Unknown sub-category");
            AssertRefused(Post("SaveItem", Item(Fresh("PN"), sub, supplier: Fresh("NoSupplier"))), "Unknown supplier");
            AssertRefused(Post("UPDateItem", new { Branch = "HQ", ItemCode = Fresh("NOPE") }), "Unknown item");
            AssertRefused(Post("UPDateItem", new { Branch = "NOPE", ItemCode = ItemCode(part) }), "Unknown branch");
            AssertRefused(Get("DeleteItem/" + Fresh("NOPE")), "Unknown item");
            // Relies on the seeded item ITM00001, which has opening stock at HQ.
            AssertRefused(Get("DeleteItem/ITM00001"), "has stock transactions");   // opening stock at HQ
            AssertRefused(Get("AddItemInActivation/" + Fresh("NOPE")), "Unknown item");
            AssertRefused(Post("AddPriceAdjustmentsWholeSalers", new { Branch = "BR2", ItemCode = Fresh("NOPE"), TransDate = "2026-01-01" }), "Unknown item");

            AssertRefused(Post("AddPriceAdjustmentsRetailJson", new { Branch = "HQ", TransDate = "2026-01-01",
                list = new[] { new { PartNumber = Fresh("NOPE"), BP = "1", RetailPrice = "2", ItemCode = "" } } }), "Unknown item");
            // An empty list is not refused with a code here; only its description is checked.
            var empty = Post("AddPriceAdjustmentsRetailJson", new { Branch = "HQ", TransDate = "2026-01-01", list = new object[0] });
            Assert.Equal("There are no items to adjust", (string)empty["ResponseDesc"]);
        }

        [Fact]
        public void ImportSkipsRowsTheBufferRefusesAndStopsAtAnUnknownBranch()
        {
            var (category, sub) = NewCategory();
            var (otherCategory, _) = NewCategory();
            string badPrice = Fresh("PN"), wrongCategory = Fresh("PN");
            // Neither row is accepted: the first has a cost "abc" that is not a number, and the
            // second names a sub-category that belongs to the first category, not to
            // otherCategory.
            var skipped = Import("HQ", Row(badPrice, category, sub, "abc", "10"), Row(wrongCategory, otherCategory, sub, "1", "2"));
            // When no row is accepted the answer has no ResponseCode at all, and neither part
            // number reaches the price list.
            Assert.Null((string)skipped["ResponseCode"]);       // no row accepted: the code answers an empty response
            Assert.Null(PriceRow("HQ", badPrice));
            Assert.Null(PriceRow("HQ", wrongCategory));

            // An unknown branch refuses the whole import instead of skipping rows.
            AssertRefused(Import("NOPE", Row(Fresh("PN"), category, sub, "1", "2")), "Unknown branch");
        }

        [Fact]
        public void WithAnUnknownTokenListsAnswerNullAndSavesAreRefused()
        {
            // With an unknown token, list calls answer null, while save and dropdown calls answer
            // a refusal with code "200".
            Assert.Null(Api.Get("LoadItemCodes", "not-a-token"));
            Assert.Null(Api.Get("SelectAllItemCategories", "not-a-token"));
            Assert.Equal("200", (string)Api.Get("SaveItemCategories/" + Fresh("Cat"), "not-a-token")["ResponseCode"]);
            Assert.Equal("200", (string)Api.Get("GetItemMasterDropdowns", "not-a-token")["ResponseCode"]);
        }
    }
}
