/*
 * Declares every HTTP operation of Service and how WCF maps it: route, verb, JSON in and out, and
 * the .NET type that each body and reply binds to. WCF checks these attributes when the host
 * opens. A template variable that does not match its parameter, or a GET that also expects a body,
 * stops the service from starting. Most replies use the shared Response type; the others return
 * their own response types, bare lists, plain strings or nothing, and clients must parse each one
 * accordingly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using BradaBex.Models;

namespace BradaBex
{
    // The web contract of Service: one complex parameter is a POST with a bare JSON body, no parameter a GET,
    // one string a path variable; the caller names itself with the Token request header.
    [ServiceContract]
    public interface IService
    {
        /// <summary>
        /// Clients should send Content-Type application/json, because WCF picks the body reader
        /// from that header. GeneralParameters is the body of many operations here, including
        /// InActivateUserAccount, ResetPassword and the petty-cash consolidation calls, and its
        /// shape alone does not show which members each one reads.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ActivateUserAccount", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response ActivateUserAccount(GeneralParameters body);

        /// <summary>
        /// Models.Response and Models.AddBankAccountParameters are written with their namespace;
        /// the JSON on the wire is the same however the type is named in code.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddBankAccount", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Models.Response AddBankAccount(Models.AddBankAccountParameters body);

        /// <summary>
        /// With a bare body, the JSON object itself is the AddCustomerParameters value. Members
        /// absent from the JSON arrive with their default values, and unknown fields are ignored,
        /// so a misspelt field is silently lost.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddCustomer", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddCustomer(AddCustomerParameters body);

        /// <summary>
        /// The whole import arrives in one request body, so its size is bounded by the binding's
        /// maximum received message size.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddItemImportOnlyJson", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddItemImportOnlyJson(AddItemImportOnlyJsonList body);

        /// <summary>
        /// The item code is one path segment that WCF URL-decodes before the call. A literal '/' in
        /// the code would split it into two segments, and the route would not match.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "AddItemInActivation/{ItemCode}", ResponseFormat = WebMessageFormat.Json)]
        Response AddItemInActivation(String ItemCode);

        /// <summary>
        /// AddLeadsQuote and CalculateLeadsQuote take different body types, so the same JSON shape
        /// cannot be posted to both.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddLeadsQuote", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddLeadsQuote(AddLeadsQuoteParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddLeadsStepOne", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddLeadsStepOne(AddLeadsStepOneParameters body);

        /// <summary>
        /// The body arrives unparsed as a Stream, holding whatever bytes the client sends. A
        /// non-JSON content type such as application/octet-stream keeps WCF from trying to read it
        /// as a JSON message.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddLogo", ResponseFormat = WebMessageFormat.Json)]
        Response AddLogo(Stream body);

        /// <summary>
        /// The parameter is named request rather than body; with a bare body the name never appears
        /// on the wire, so the JSON shape is unaffected.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddMPesaPaymentUsingOTP", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddMPesaPaymentUsingOTP(MPesaPaymentUsingOTPParameters request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddPOSConfigurations", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddPOSConfigurations(AddPOSConfigurationsParameters body);

        /// <summary>
        /// The petty-cash operations split by verb. Adds and filtered reads post a body, the plain
        /// lists (GetPettyCashAllocation, GetPettyCashBuffer, GetPettyCashConsolidation) are GETs
        /// without filters, and DeletePettyCash and DeletePettyCashBuffer take their key in the
        /// path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddPettyCash", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddPettyCash(AddPettyCashParameters body);

        /// <summary>
        /// Allocation notifications are a separate call, SendPettyCashAllocationNotification, with
        /// their own body type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddPettyCashAllocation", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddPettyCashAllocation(AddPettyCashAllocationParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddPettyCashBuffer", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddPettyCashBuffer(AddPettyCashBufferParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddPettyCashConsolidation", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddPettyCashConsolidation(GeneralParameters body);

        /// <summary>
        /// Retail adjustments arrive as a SavePriceAdjustmentsRetailList. The wholesale call below
        /// takes a single SavePriceAdjustmentRetailParameters, so the two expect different JSON
        /// shapes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddPriceAdjustmentsRetailJson", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddPriceAdjustmentsRetailJson(SavePriceAdjustmentsRetailList body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddPriceAdjustmentsWholeSalers", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddPriceAdjustmentsWholeSalers(SavePriceAdjustmentRetailParameters body);

        /// <summary>
        /// GetReturnedSales takes the same GeneralParameters body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddSaleReturns", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddSaleReturns(GeneralParameters body);

        /// <summary>
        /// Unlike most writes, this replies with SalesResponse, so clients must read that shape
        /// rather than Response.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddSales", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Models.SalesResponse AddSales(Models.SaveSalesParameters body);

        /// <summary>
        /// The sales buffer has its own add, list (GetSalesMntBuffer) and delete
        /// (DeleteSalesBuffer) operations. The list is a GET without input, and the other two take
        /// separate body types.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddSalesBuffer", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Models.Response AddSalesBuffer(Models.SaveSalesBufferParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddStocksAdjustmentRetailExceljson", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddStocksAdjustmentRetailExceljson(AddStocksAdjustmentRetailExcelList body);

        /// <summary>
        /// Stock transfers use several operations: a buffer (SaveStockTransferBuffer,
        /// GetStockTransferBuffer, DeleteStockTransferBuffer), a main save (SaveStockTransferMain),
        /// receiving here, two listings (GetStockTransfers, GetStockTransfersPerItem), a printed
        /// note and two notification calls.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddStocksTransferReceivingJson", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AddStocksTransferReceivingJson(GeneralParameters body);

        /// <summary>
        /// Returns a bare string, which the JSON formatter writes as a quoted JSON string, so a
        /// client must parse the reply rather than use the raw text. It takes the Credentials type
        /// that DraranixCredentialsValidator and DraranixTokenBuilder work on.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Authenticate", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        string Authenticate(Credentials creds);

        /// <summary>
        /// Authentification, AuthentificationLeads, AuthentificationTemp and
        /// AuthentificationVersion1 all take AuthentificationParameters and reply with Response;
        /// only the route tells them apart here.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Authentification", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response Authentification(AuthentificationParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AuthentificationLeads", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AuthentificationLeads(AuthentificationParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AuthentificationTemp", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AuthentificationTemp(AuthentificationParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AuthentificationVersion1", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response AuthentificationVersion1(AuthentificationParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "CalculateLeadsQuote", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response CalculateLeadsQuote(CalculateLeadsQuoteParameters body);

        /// <summary>
        /// Takes a posted ConfirmationURLParameters body, whereas PaymentConfirmation and
        /// PaymentValidation are GETs with no input at all.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ConfirmationURL", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response ConfirmationURL(ConfirmationURLParameters body);

        /// <summary>
        /// Replies with dashboardSalesResponse, and GetDashboard with DashboardList, each with its
        /// own shape.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DashboardSalesChart", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        dashboardSalesResponse DashboardSalesChart(DashboardSalesChartParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DecriptData", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response DecriptData(GeneralParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeleteBankAccount", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response DeleteBankAccount(DeleteBankAccountParameters body);

        /// <summary>
        /// Item deletion, category save and deletion, and AddItemInActivation carry their key in
        /// the GET path. The key is declared as a string, so it stays text however numeric it
        /// looks.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "DeleteItem/{ItemCode}", ResponseFormat = WebMessageFormat.Json)]
        Response DeleteItem(String ItemCode);

        /// <summary>
        /// The {Id} variable binds to the Id parameter by name, so renaming either one alone stops
        /// the host from opening.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "DeleteItemCategories/{Id}", ResponseFormat = WebMessageFormat.Json)]
        Response DeleteItemCategories(string Id);

        /// <summary>
        /// Subcategory save and delete both post ItemSubCategoriesParameters, unlike categories,
        /// which use a GET path id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeleteItemSubCategories", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response DeleteItemSubCategories(ItemSubCategoriesParameters body);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "DeletePettyCash/{RefNo}", ResponseFormat = WebMessageFormat.Json)]
        Response DeletePettyCash(string RefNo);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "DeletePettyCashBuffer/{Account}", ResponseFormat = WebMessageFormat.Json)]
        Response DeletePettyCashBuffer(string Account);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeletePettyCashConsolidation", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response DeletePettyCashConsolidation(GeneralParameters body);

        /// <summary>
        /// For the purchase receipt buffer, save and delete post bodies, while
        /// LoadPurchaseReceiptBuffer reads by path id and returns a bare list.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeletePurchaseReceiptBuffer", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response DeletePurchaseReceiptBuffer(DeletePurchaseReceiptBufferParameters body);

        /// <summary>
        /// Uses DeleteSalesParameters; the buffer delete below uses a different type, so the two
        /// bodies are not interchangeable.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeleteSales", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Models.Response DeleteSales(Models.DeleteSalesParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeleteSalesBuffer", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Models.Response DeleteSalesBuffer(Models.DeleteSalesBufferParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeleteStockTransferBuffer", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response DeleteStockTransferBuffer(DeleteStockTransferBufferParameters body);

        /// <summary>
        /// There are no parameters, so nothing in the request URL or body can filter the reply.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetCustomers", ResponseFormat = WebMessageFormat.Json)]
        Response GetCustomers();

        /// <summary>
        /// This read is done by POST because its DashboardParameters filter travels as a JSON body,
        /// which WCF accepts only on non-GET operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetDashboard", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        DashboardList GetDashboard(DashboardParameters body);

        /// <summary>
        /// WCF converts value from the query string to int before the call, so a non-numeric value
        /// is rejected before the method runs. The reply is a quoted JSON string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetData?value={value}", ResponseFormat = WebMessageFormat.Json)]
        string GetData(int value);

        /// <summary>
        /// The dropdown operations each return their own response type instead of Response:
        /// LeadsQuotationDropdownValuesResponse, POSInvoiceDetailsResponse,
        /// DropdownValuesStocksTransferList, ItemMasterDropdownsResponse and POSDropdownsResponse.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetDropdownValuesLeadsQuotation", ResponseFormat = WebMessageFormat.Json)]
        LeadsQuotationDropdownValuesResponse GetDropdownValuesLeadsQuotation();

        /// <summary>
        /// This is the only dropdown call scoped by a path segment, Branch.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetDropdownValuesPOSInvoiceDetails/{Branch}", ResponseFormat = WebMessageFormat.Json)]
        POSInvoiceDetailsResponse GetDropdownValuesPOSInvoiceDetails(string Branch);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetDropdownValuesStocksTransfer", ResponseFormat = WebMessageFormat.Json)]
        DropdownValuesStocksTransferList GetDropdownValuesStocksTransfer();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetExpenseAccounts", ResponseFormat = WebMessageFormat.Json)]
        Response GetExpenseAccounts();

        /// <summary>
        /// Both the parameter and the reply are dedicated Models types, unlike the shared Response
        /// used elsewhere.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetItemBasePricePerPriceBandMainwarehouse", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Models.ItemBasePricePerPriceBandMainwarehouseResponse GetItemBasePricePerPriceBandMainwarehouse(Models.ItemBasePricePerPriceBandMainwarehouseParameters body);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetItemMasterDropdowns", ResponseFormat = WebMessageFormat.Json)]
        ItemMasterDropdownsResponse GetItemMasterDropdowns();

        /// <summary>
        /// ItemsLedger takes ItemsLedgerParameters, while this variant takes GeneralParameters, so
        /// the two ledger requests are shaped differently.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetItemsLedgerPerItemAndAllBranches", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response GetItemsLedgerPerItemAndAllBranches(GeneralParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetItemsPricesForAdjustmentWholeSalers", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response GetItemsPricesForAdjustmentWholeSalers(GeneralParameters body);

        /// <summary>
        /// Like Authenticate, this takes Credentials and returns a quoted JSON string; the two
        /// differ here only by route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetJwt", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        string GetJwt(Credentials body);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetPOSDropdownValues", ResponseFormat = WebMessageFormat.Json)]
        POSDropdownsResponse GetPOSDropdownValues();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetPettyCash", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response GetPettyCash(PettyCashListParameters body);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetPettyCashAllocation", ResponseFormat = WebMessageFormat.Json)]
        Response GetPettyCashAllocation();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetPettyCashBalance", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response GetPettyCashBalance(PettyCashBalanceParameters body);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetPettyCashBuffer", ResponseFormat = WebMessageFormat.Json)]
        Response GetPettyCashBuffer();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetPettyCashConsolidation", ResponseFormat = WebMessageFormat.Json)]
        Response GetPettyCashConsolidation();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetReturnedSales", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response GetReturnedSales(GeneralParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetSaleReceiptNos", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response GetSaleReceiptNos(GeneralParameters body);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetSalesMntBuffer", ResponseFormat = WebMessageFormat.Json)]
        Models.Response GetSalesMntBuffer();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetStockTransferBuffer", ResponseFormat = WebMessageFormat.Json)]
        Response GetStockTransferBuffer();

        /// <summary>
        /// Listing by transfer and listing by item take different bodies, StockTransfersParameters
        /// and StockTransfersPerItemParameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetStockTransfers", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response GetStockTransfers(StockTransfersParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetStockTransfersPerItem", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response GetStockTransfersPerItem(StockTransfersPerItemParameters body);

        /// <summary>
        /// The user name is part of the request URL here, unlike the user operations that post a
        /// body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetUserDetails/{UserName}", ResponseFormat = WebMessageFormat.Json)]
        Response GetUserDetails(string UserName);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "InActivateUserAccount", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response InActivateUserAccount(GeneralParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ItemsLedger", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response ItemsLedger(ItemsLedgerParameters body);

        /// <summary>
        /// The Load and Select operations return bare lists, written as JSON arrays. An empty list
        /// becomes [], and there is no Response wrapper around it.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "LoadItemCategories", ResponseFormat = WebMessageFormat.Json)]
        List<ResponseList> LoadItemCategories();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "LoadItemCodes", ResponseFormat = WebMessageFormat.Json)]
        List<ItemCodesList> LoadItemCodes();

        /// <summary>
        /// Id is a string, so "01" and "1" reach the method as different values.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "LoadItemSubCategories/{Id}", ResponseFormat = WebMessageFormat.Json)]
        List<ResponseList> LoadItemSubCategories(string Id);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "LoadPurchaseReceiptBuffer/{Id}", ResponseFormat = WebMessageFormat.Json)]
        List<PurchasesBufferList> LoadPurchaseReceiptBuffer(string Id);

        /// <summary>
        /// A list read done by POST so that PurchasesListParameters can travel as a body; the reply
        /// is still a bare array.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LoadPurchasesList", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        List<PurchasesList> LoadPurchasesList(PurchasesListParameters body);

        /// <summary>
        /// LoadSales follows the same pattern, with a GetSalesParameters body and a SalesList
        /// array.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LoadSales", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        List<SalesList> LoadSales(GetSalesParameters body);

        /// <summary>
        /// LoadItemCategories, LoadItemSubCategories, LoadSecurityGroupsbyCode,
        /// LoadSetCodesPerCategory, LoadStoreBranches and LoadSupplierCodes all return
        /// List&lt;ResponseList&gt;, one shared item shape for lookups.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "LoadSecurityGroupsbyCode", ResponseFormat = WebMessageFormat.Json)]
        List<ResponseList> LoadSecurityGroupsbyCode();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "LoadSetCodesPerCategory/{Id}", ResponseFormat = WebMessageFormat.Json)]
        List<ResponseList> LoadSetCodesPerCategory(string Id);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "LoadStoreBranches", ResponseFormat = WebMessageFormat.Json)]
        List<ResponseList> LoadStoreBranches();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "LoadSupplierCodes", ResponseFormat = WebMessageFormat.Json)]
        List<ResponseList> LoadSupplierCodes();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "MenuList/{Id}", ResponseFormat = WebMessageFormat.Json)]
        List<MenuList> MenuList(string Id);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "PaymentConfirmation", ResponseFormat = WebMessageFormat.Json)]
        Response PaymentConfirmation();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "PaymentValidation", ResponseFormat = WebMessageFormat.Json)]
        Response PaymentValidation();

        /// <summary>
        /// Delivery note, sales agreement cycles, invoice, invoice cycles and receipt all post
        /// SalesReceiptParameters. The preview posts SalesInvoicePreviewParameters, and the stock
        /// prints take their own bodies.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "PrintDeliveryNote", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response PrintDeliveryNote(SalesReceiptParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "PrintSalesAgreementCycles", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response PrintSalesAgreementCycles(SalesReceiptParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "PrintSalesInvoice", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response PrintSalesInvoice(SalesReceiptParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "PrintSalesInvoiceCycles", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response PrintSalesInvoiceCycles(SalesReceiptParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "PrintSalesInvoicePreview", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response PrintSalesInvoicePreview(SalesInvoicePreviewParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "PrintSalesReceipt", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response PrintSalesReceipt(SalesReceiptParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "PrintStockBalanceRetailWithOpeningAndClosing", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response PrintStockBalanceRetailWithOpeningAndClosing(PrintStockBalanceRetailWithOpeningAndClosingParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "PrintStockTransferNote", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response PrintStockTransferNote(GeneralParameters body);

        /// <summary>
        /// ResendOTP takes no input, unlike SendOTP, which posts SendOTPPParameters; ResendOTPLeads
        /// and SendOTPLeads differ in the same way.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "ResendOTP", ResponseFormat = WebMessageFormat.Json)]
        Response ResendOTP();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "ResendOTPLeads", ResponseFormat = WebMessageFormat.Json)]
        Response ResendOTPLeads();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ResetPassword", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response ResetPassword(GeneralParameters body);

        /// <summary>
        /// The reply type is the SMSEmailAndCompanyDetailsResponse that GlobalMethod.Fill reads for
        /// logourl, url, CompanyEmail, CompanyMobileNo and companyname.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "SMSEmailAndCompanyDetails/{Company}", ResponseFormat = WebMessageFormat.Json)]
        SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetails(string Company);

        /// <summary>
        /// Items are created here and changed by UPDateItem, each with its own body type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SaveItem", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SaveItem(SaveItemParameters body);

        /// <summary>
        /// A save done by GET, taking its value from the path, so that value must fit in one URL
        /// segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "SaveItemCategories/{Id}", ResponseFormat = WebMessageFormat.Json)]
        Response SaveItemCategories(string Id);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SaveItemSubCategories", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SaveItemSubCategories(ItemSubCategoriesParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SavePurchaseReceipt", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SavePurchaseReceipt(SavePurchasesParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SavePurchaseReceiptBuffer", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SavePurchaseReceiptBuffer(SavePurchasesBufferParameters body);

        /// <summary>
        /// The bare body is a JSON array of smsDetailsList items, and with a void return the reply
        /// has no body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SaveSMSResponse", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        void SaveSMSResponse(List<smsDetailsList> body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SaveStockTransferBuffer", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SaveStockTransferBuffer(SaveStockTransferBufferParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SaveStockTransferMain", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SaveStockTransferMain(SaveStockTransferMainParameters body);

        /// <summary>
        /// SaveUser and SaveUserDetails take different bodies, SaveUserParameters and
        /// UserDetailsParameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SaveUser", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SaveUser(SaveUserParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SaveUserDetails", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SaveUserDetails(UserDetailsParameters body);

        /// <summary>
        /// LoadItemCategories returns ResponseList items, while this returns ItemCategoriesList
        /// items; the two subcategory operations differ in the same way.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "SelectAllItemCategories", ResponseFormat = WebMessageFormat.Json)]
        List<ItemCategoriesList> SelectAllItemCategories();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "SelectAllItemSubCategories", ResponseFormat = WebMessageFormat.Json)]
        List<ItemSubCategoriesList> SelectAllItemSubCategories();

        /// <summary>
        /// Takes the print body SalesReceiptParameters, while
        /// GlobalMethod.ProcessInvoiceReviewNotification fills its template from
        /// SendInvoiceCycleNotificationParameters, a different type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendInvoiceCycleNotification", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendInvoiceCycleNotification(SalesReceiptParameters body);

        /// <summary>
        /// The body type is the one GlobalMethod.ProcessnotificationToLeadsOnStepOne fills a
        /// template from. The user registration notification below posts GeneralParameters instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendNotificationToLeadOnEmailRegistration", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendNotificationToLeadOnEmailRegistration(SendNotificationToLeadOnStepOneParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendNotificationToUserOnRegistration", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendNotificationToUserOnRegistration(GeneralParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendOTP", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendOTP(SendOTPPParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendOTPLeads", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendOTPLeads(SendOTPPParameters body);

        /// <summary>
        /// SendOTPOnForgotPassword, ValidateOTPOnForgotPassword and ResetPassword all post
        /// GeneralParameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendOTPOnForgotPassword", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendOTPOnForgotPassword(GeneralParameters body);

        /// <summary>
        /// Posts PettyCashAllocationNotificationParameters, while GlobalMethod's petty-cash
        /// template fillers take SendPettyCashAllocationNotificationParameters, a different type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendPettyCashAllocationNotification", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendPettyCashAllocationNotification(PettyCashAllocationNotificationParameters body);

        /// <summary>
        /// SendSMS posts a SendSMSParameters body, SaveSMSResponse takes a list, and SentSMS is a
        /// void GET with no input.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendSMS", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendSMS(SendSMSParameters body);

        /// <summary>
        /// This call and the after-approval call share StockTransferNotificationParameters.
        /// GlobalMethod's four stock-transfer fillers take SendStocksTransferNotificationParameters
        /// instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendStocksTransferNotification", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendStocksTransferNotification(StockTransferNotificationParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SendStocksTransferNotificationAfterApproval", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response SendStocksTransferNotificationAfterApproval(BradaBex.Models.StockTransferNotificationParameters body);

        /// <summary>
        /// Returns nothing, so a client sees only the HTTP status.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "SentSMS", ResponseFormat = WebMessageFormat.Json)]
        void SentSMS();

        /// <summary>
        /// Takes no input and replies with a quoted JSON string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "Test", ResponseFormat = WebMessageFormat.Json)]
        string Test();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UPDateBranchOtherInformation", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response UPDateBranchOtherInformation(UPDateBranchOtherInformationParameters body);

        /// <summary>
        /// The body type is separate from AddCustomerParameters, so the add and update requests do
        /// not share a JSON shape.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UPDateCustomer", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response UPDateCustomer(UPDateCustomerParameters body);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UPDateItem", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response UPDateItem(UPDateItemParameters body);

        /// <summary>
        /// Returns a bare array of UsersList items, while GetUserDetails reads a single user by the
        /// name in its path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "UsersList", ResponseFormat = WebMessageFormat.Json)]
        List<UsersList> UsersList();

        /// <summary>
        /// Replies with ValidateOTPResponse, while ValidateOTPLeads replies with the general
        /// Response, even though both take ValidateOTPParameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ValidateOTP", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        ValidateOTPResponse ValidateOTP(ValidateOTPParameters request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ValidateOTPLeads", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response ValidateOTPLeads(ValidateOTPParameters request);

        /// <summary>
        /// Unlike the other two OTP validations, this one takes GeneralParameters instead of
        /// ValidateOTPParameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ValidateOTPOnForgotPassword", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Response ValidateOTPOnForgotPassword(GeneralParameters body);
    }
}
