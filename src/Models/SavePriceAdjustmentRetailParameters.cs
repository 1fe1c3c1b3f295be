/*
 * Declares the shapes a service sends and receives through data-contract serialization. Each class
 * is a flat set of auto-properties with no logic, and only members marked [DataMember] are read
 * from or written to the wire. Three list wrappers, SavePriceAdjustmentsRetailList,
 * AddItemImportOnlyJsonList and AddStocksAdjustmentRetailExcelList, pair a Branch, and sometimes
 * dates, with an array of row objects, so one call carries many rows. ReportResponse and
 * SalesResponse pair a ResponseCode and ResponseDesc with a payload. Every date here is a plain
 * string, so any format checking or parsing happens wherever these objects are consumed.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Web;


namespace BradaBex.Models
{
    /// <summary>
    /// Carries one item's price adjustment with typed values: money as decimal, flags as Boolean
    /// and quantities as float. A member missing from the incoming payload keeps its CLR default,
    /// so an omitted PacksSP or Tax arrives as 0 and an omitted Taxable as false. Neither can be
    /// told apart from an explicit zero or false.
    /// </summary>
    [DataContract]
    public class SavePriceAdjustmentRetailParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string ItemCode { get; set; }

        [DataMember]
        public decimal PacksCost { get; set; }

        [DataMember]
        public decimal PacksCostTax { get; set; }

        [DataMember]
        public decimal PacksSP { get; set; }

        [DataMember]
        public Boolean Taxable { get; set; }

        [DataMember]
        public Boolean VATInclusive { get; set; }

        [DataMember]
        public int LineNumber { get; set; }

        [DataMember]
        public decimal WSalePrice { get; set; }

        /// <summary>
        /// Quantity thresholds here are float, not decimal, so fractional values are binary
        /// approximations. For example, 0.1 is stored as about 0.100000001, which matters if these
        /// values are compared for equality or multiplied into decimal prices.
        /// </summary>
        [DataMember]
        public float MinQty { get; set; }

        [DataMember]
        public decimal Tax { get; set; }

        /// <summary>
        /// The second price and quantity pair sit beside WSalePrice and MinQty. Nothing in this
        /// class orders the two pairs or ties them together, so a rule such as MinQty2 exceeding
        /// MinQty is not enforced here.
        /// </summary>
        [DataMember]
        public decimal WSalePrice2 { get; set; }

        [DataMember]
        public float MinQty2 { get; set; }


        [DataMember]
        public float ReorderLevel { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        [DataMember]
        public string ItemSubCategory { get; set; }

        /// <summary>
        /// Kept as a string, so the serializer accepts any text here; an empty or malformed date
        /// only surfaces where it is parsed.
        /// </summary>
        [DataMember]
        public string TransDate { get; set; }

    }


    /// <summary>
    /// Row shape for a bulk price adjustment. Unlike the singular class above, prices and flags
    /// arrive as strings, while the Qnty fields are int and the wholesale prices decimal. A text
    /// value like "12.50" in RetailPrice or "true" in Taxable must be converted by whoever reads
    /// it, and an absent value arrives as null rather than 0 or false.
    /// </summary>
    [DataContract]
    public class SavePriceAdjustmentsRetailParameters
    {
        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string BP { get; set; }

        [DataMember]
        public string RetailPrice { get; set; }

        [DataMember]
        public string Taxable { get; set; }

        [DataMember]
        public string VATInclusive { get; set; }

        /// <summary>
        /// Qnty and Qnty2 are int, unlike the float MinQty fields of the singular class, so this
        /// row shape cannot represent fractional quantities.
        /// </summary>
        [DataMember]
        public int Qnty { get; set; }

        [DataMember]
        public decimal WSalePrice { get; set; }

        [DataMember]
        public int Qnty2 { get; set; }

        [DataMember]
        public decimal WSalePrice2 { get; set; }

        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string ItemCode { get; set; } 
    }

    /// <summary>
    /// Wraps one batch of bulk price rows; Branch and TransDate apply to the whole batch, and list
    /// holds the rows. If list is omitted from the payload it stays null rather than becoming an
    /// empty array, so code that iterates it needs a null check. A duplicate ItemCode among the
    /// rows is not rejected by this class.
    /// </summary>
    [DataContract]
    public class SavePriceAdjustmentsRetailList
    {
        [DataMember]
        public string Branch { get; set; }

        /// <summary>
        /// Data-contract member names default to the property name exactly, so this lowercase list
        /// is the key clients must send, and renaming the property changes the wire format.
        /// </summary>
        [DataMember]
        public SavePriceAdjustmentsRetailParameters[] list { get; set; }

        [DataMember]
        public string TransDate { get; set; }
    }

    /// <summary>
    /// Returned for report calls: ResponseCode and ResponseDesc describe the outcome and byteArray
    /// carries the bytes. byteArray stays null unless set, so a response can carry only the code
    /// and description.
    /// </summary>
    [DataContract]
    public class ReportResponse 
    {
        [DataMember]
        public string ResponseCode { get; set; }

        [DataMember]
        public string ResponseDesc { get; set; }

        [DataMember]
        public byte[] byteArray { get; set; }
    }

    /// <summary>
    /// Both bounds are strings, and nothing here checks that FromDate precedes ToDate.
    /// </summary>
    [DataContract]
    public class PrintStockBalanceRetailWithOpeningAndClosingParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string FromDate { get; set; }

        [DataMember]
        public string ToDate { get; set; }

    }

    /// <summary>
    /// Full values for one item, addressed by Branch and ItemCode. Every member is marked
    /// [DataMember], so a partial payload gets defaults for the rest, such as 0 for UnitCost and
    /// false for IsTaxable. This shape therefore cannot express "leave unchanged" for a value-typed
    /// field.
    /// </summary>
    [DataContract]
    public class UPDateItemParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string ItemCode { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        [DataMember]
        public string SubCategory { get; set; }

        [DataMember]
        public string UOM { get; set; }

        [DataMember]
        public decimal UnitCost { get; set; }

        [DataMember]
        public decimal RetailPrice { get; set; }

        [DataMember]
        public decimal WSSellingPrice2 { get; set; }

        [DataMember]
        public Boolean IsTaxable { get; set; }

        [DataMember]
        public decimal WSSellingPrice { get; set; }

        [DataMember]
        public string Supplier { get; set; }

        /// <summary>
        /// Reorderlevel is cased differently from ReorderLevel in
        /// SavePriceAdjustmentRetailParameters. Each class expects its own exact spelling as the
        /// member name on the wire.
        /// </summary>
        [DataMember]
        public float Reorderlevel { get; set; }

        [DataMember]
        public float MinQty { get; set; }

        [DataMember]
        public float MinQty2 { get; set; }

        [DataMember]
        public Boolean SalesVATInclusive { get; set; }

    }

    /// <summary>
    /// Row shape for an item import where every field is a string, including prices, quantity and
    /// VATPerc. A value like "16" in VATPerc or "1,200" in RetailPrice arrives unconverted, so
    /// numeric parsing and its failure cases belong to the code that reads these rows.
    /// </summary>
    [DataContract]
    public class AddItemImportOnlyJsonListParameters
    {
        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string SubCategory { get; set; }

        [DataMember]
        public string UOM { get; set; }

        [DataMember]
        public string BP { get; set; }

        [DataMember]
        public string RetailPrice { get; set; }

        [DataMember]
        public string WSalePrice { get; set; }

        [DataMember]
        public string Qnty { get; set; }

        [DataMember]
        public string VATPerc { get; set; }

        [DataMember]
        public string VATInclusive { get; set; }
    }

    /// <summary>
    /// Batch wrapper pairing one Branch with the imported rows. As with the other list wrappers, an
    /// omitted list deserializes to null.
    /// </summary>
    [DataContract]
    public class AddItemImportOnlyJsonList
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public AddItemImportOnlyJsonListParameters[] list { get; set; }
    }


    /// <summary>
    /// One row of a stock count. PhysicalQnty is text, so a count like "12" must be parsed, and a
    /// blank cell arrives as whatever the client sent, possibly empty or null.
    /// </summary>
    [DataContract]
    public class AddStocksAdjustmentRetailExcelParameters
    {
        [DataMember]
        public string ItemCode { get; set; }

        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string PhysicalQnty { get; set; }
    }

    /// <summary>
    /// Branch, FromDate and ToDate are given once and apply to every row in list.
    /// </summary>
    [DataContract]
    public class AddStocksAdjustmentRetailExcelList
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string FromDate { get; set; }

        [DataMember]
        public string ToDate { get; set; }

        [DataMember]
        public AddStocksAdjustmentRetailExcelParameters[] list { get; set; }
    }

    [DataContract]
    public class ItemBasePricePerPriceBandMainwarehouseParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string PartNumber { get; set; }

    }

    /// <summary>
    /// One line of a sale being assembled. Quantity is float while SellingPrice and SpotDiscount
    /// are decimal, so multiplying them needs an explicit cast in C#, such as (decimal)Quantity *
    /// SellingPrice, because float and decimal do not convert to each other implicitly.
    /// </summary>
    [DataContract]
    public class SaveSalesBufferParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string Customer { get; set; }

        [DataMember]
        public float Quantity { get; set; }

        [DataMember]
        public decimal SellingPrice { get; set; }

        [DataMember]
        public string TransDate { get; set; }

        [DataMember]
        public decimal SpotDiscount { get; set; }

    }

    /// <summary>
    /// Header for completing a sale, with payment fields followed by a group of vehicle and
    /// cycle-customer fields and two fees. Members the client leaves out come through as null for
    /// strings and 0 for numbers, so the same contract can serve requests that fill only part of
    /// it.
    /// </summary>
    [DataContract]
    public class SaveSalesParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string Customer { get; set; }

        [DataMember]
        public string RefNo { get; set; }

        [DataMember]
        public string TransDate { get; set; }

        /// <summary>
        /// PaidAmount, CashAmount and SpotDiscount are independent decimals. This class enforces no
        /// relation between them, such as CashAmount not exceeding PaidAmount.
        /// </summary>
        [DataMember]
        public decimal PaidAmount { get; set; }

        [DataMember]
        public string PaymentMode { get; set; }

        [DataMember]
        public string BankAccount { get; set; }

        [DataMember]
        public Boolean IsCreditSale { get; set; }

        [DataMember]
        public decimal SpotDiscount { get; set; }

        [DataMember]
        public decimal CashAmount { get; set; }

        [DataMember]
        public string InvoiceDueDate { get; set; }

        /// <summary>
        /// MYear is an int, so an absent value arrives as 0 rather than null and cannot be told
        /// apart from an explicit 0.
        /// </summary>
        [DataMember]
        public int MYear { get; set; }

        [DataMember]
        public string Make { get; set; }

        [DataMember]
        public string ChasisNo { get; set; }

        [DataMember]
        public decimal OdometerReading { get; set; }

        [DataMember]
        public string RegistrationNo { get; set; }

        [DataMember]
        public string Color { get; set; }

        [DataMember]
        public string EngineNo { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string CycleCustomer { get; set; }

        [DataMember]
        public string CycleCustomerID { get; set; }

        [DataMember]
        public string CycleCustomerPinNo { get; set; }

        [DataMember]
        public string CycleCustomerTelNo { get; set; }

        [DataMember]
        public string PhysicalAddress { get; set; }

        [DataMember]
        public decimal LogBkTranferFee { get; set; }

        [DataMember]
        public decimal ServiceFee { get; set; }

        [DataMember]
        public string Financier { get; set; }

        [DataMember]
        public string DateDone { get; set; }
    }




    /// <summary>
    /// Outcome of a sale: DocNo and IsCycleSale travel alongside the code and description, and
    /// IsCycleSale is false unless set.
    /// </summary>
    [DataContract]
    public class SalesResponse 
    {
        [DataMember]
        public string ResponseCode { get; set; }

        [DataMember]
        public string ResponseDesc { get; set; }

        [DataMember]
        public string DocNo { get; set; }

        [DataMember]
        public Boolean IsCycleSale { get; set; }
    }



    /// <summary>
    /// Identifies a buffered line by PartNumber and UOM only; unlike SaveSalesBufferParameters, it
    /// has no Branch or Customer member.
    /// </summary>
    [DataContract]
    public class DeleteSalesBufferParameters
    {
        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string UOM { get; set; }


    }

    [DataContract]
    public class DeleteSalesParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string OrderNo { get; set; }


    }



    [DataContract]
    public class SalesReceiptParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string ReceiptNo { get; set; }


    }

    [DataContract]
    public class UPDateBranchOtherInformationParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string DealersIn { get; set; }

        [DataMember]
        public string OfficeAddress { get; set; }

        [DataMember]
        public string TelNos { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Currency { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

    }

    [DataContract]
    public class DeleteDocumentFromFolderParameters 
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string DocumentName { get; set; }

    }

    [DataContract]
    public class UPDateCustomerParameters
    {
        [DataMember]
        public string CustomerNo { get; set; }

        [DataMember]
        public string CustomerName { get; set; }

        [DataMember]
        public string MobileNo { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string PhysicalAddress { get; set; }

        [DataMember]
        public string County { get; set; }

    }

    [DataContract]
    public class AddBankAccountParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string BankCode { get; set; }

        [DataMember]
        public string AccNumber { get; set; }

        [DataMember]
        public string AccountName { get; set; }

    }

    /// <summary>
    /// Condition1 to Condition4 are separate members rather than a list, so the wire format has
    /// exactly four slots. SalesInvoicePreviewParameters below carries only Condition1 to
    /// Condition3.
    /// </summary>
    [DataContract]
    public class AddPOSConfigurationsParameters
    {
        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string Condition1 { get; set; }

        [DataMember]
        public string Condition2 { get; set; }

        [DataMember]
        public string Condition3 { get; set; }

        [DataMember]
        public string Condition4 { get; set; }

        [DataMember]
        public string InvoiceFooter { get; set; }

        [DataMember]
        public string ReportsThemeColor { get; set; }


    }

    [DataContract]
    public class DeleteBankAccountParameters
    {
        [DataMember]
        public string AccNumber { get; set; }

    }

    /// <summary>
    /// Customer contact details, conditions and footer text are passed in directly. SpotDiscount is
    /// the only numeric member, and InvoiceDate and InvoiceDueDate are strings like every other
    /// date here.
    /// </summary>
    [DataContract]
    public class SalesInvoicePreviewParameters
    {
        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string InvoiceDate { get; set; }

        [DataMember]
        public string CustomerNo { get; set; }

        [DataMember]
        public string CustomerEmail { get; set; }

        [DataMember]
        public string CustomerTelNo { get; set; }

        [DataMember]
        public string CustomerAddress { get; set; }

        [DataMember]
        public string County { get; set; }

        [DataMember]
        public string Condition1 { get; set; }

        [DataMember]
        public string Condition2 { get; set; }

        [DataMember]
        public string Condition3 { get; set; }

        [DataMember]
        public string InvoiceFooter { get; set; }

        [DataMember]
        public string InvoiceDueDate { get; set; }

        [DataMember]
        public decimal SpotDiscount { get; set; }

        [DataMember]
        public string UserID { get; set; }


        [DataMember]
        public string ReportsThemeColor { get; set; }

    }


    /// <summary>
    /// The lowercase member names double as wire names, so a payload must use name, invoiceno, idno
    /// and the others in exactly that case.
    /// </summary>
    [DataContract]
    public class SendInvoiceCycleNotificationParameters
    {
        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string invoiceno { get; set; }

        [DataMember]
        public string invoicedate { get; set; }

        [DataMember]
        public string customername { get; set; }

        [DataMember]
        public string idno { get; set; }

        [DataMember]
        public string pinno { get; set; }

        [DataMember]
        public string transactionsConfirmationUrl { get; set; }

        /// <summary>
        /// This property has no [DataMember], so data-contract serialization skips it. It never
        /// comes in from or goes out over the wire and holds only a value assigned in code.
        /// </summary>
        public SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetails { get; set; }
    }

    [DataContract]
    public class InvoiceConfirmationIds
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string InvoiceNo { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

        [DataMember]
        public string UrlFinalStep { get; set; }

    }

    [DataContract]
    public class InvoiceConfirmationEmailBodyToApproverParameters
    {

        [DataMember]
        public string InvoiceNo { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string CompanyName { get; set; } 

    }

    /// <summary>
    /// values is a single string beside the typed Account and Amount, and this contract describes
    /// no structure inside it.
    /// </summary>
    [DataContract]
    public class AddPettyCashBufferParameters
    {
        [DataMember]
        public string Account { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public string values { get; set; }

    }

    [DataContract]
    public class AddPettyCashParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string TransDate { get; set; }

        [DataMember]
        public string Descriptions { get; set; }



    }

    [DataContract]
    public class PettyCashListParameters
    {
        [DataMember]
        public string DateFrom { get; set; }

        [DataMember]
        public string DateTo { get; set; }


    }

    [DataContract]
    public class StockTransfersParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string DateFrom { get; set; }

        [DataMember]
        public string DateTo { get; set; }
    }

    [DataContract]
    public class StockTransferNotificationParameters
    {
        [DataMember]
        public string ReferenceNo { get; set; }
    }

    /// <summary>
    /// Like the invoice notification, this class uses lowercase member names that are the exact
    /// wire keys, and it carries a non-serialized SMSEmailAndCompanyDetails that must be set in
    /// code.
    /// </summary>
    [DataContract]
    public class SendStocksTransferNotificationParameters
    {
        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string refno { get; set; }

        [DataMember]
        public string from { get; set; }

        [DataMember]
        public string to { get; set; }

        [DataMember]
        public string date { get; set; }

        [DataMember]
        public string transferedby { get; set; }

        [DataMember]
        public string status { get; set; }

        [DataMember]
        public string doneby { get; set; }

        [DataMember]
        public string transactionsConfirmationUrl { get; set; }

        [DataMember]
        public string systemUrl { get; set; }

        public SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetails { get; set; }

        /// <summary>
        /// Declaring reason after the non-serialized property does not affect output order. Without
        /// an explicit Order, the data-contract serializer writes members alphabetically.
        /// </summary>
        [DataMember]
        public string reason { get; set; }

    }

    /// <summary>
    /// Shares UserName, ReferenceNo, CompanyEmail, CompanyMobileNo and CompanyName with
    /// URLConfirmationIds below. The two are still separate types, and nothing here maps one onto
    /// the other.
    /// </summary>
    [DataContract]
    public class ConfirmationURLParameters
    {
        [DataMember]
        public string FirstStepTransactionName { get; set; }

        [DataMember]
        public string TransactionFirstName { get; set; }

        [DataMember]
        public string ReferenceNo { get; set; }
        
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string OtherNames { get; set; }

        [DataMember]
        public string CompanyEmail { get; set; }

        [DataMember]
        public string CompanyMobileNo { get; set; }

        [DataMember]
        public string CompanyName { get; set; }
    }

    [DataContract]
    public class URLConfirmationIds
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string ReferenceNo { get; set; }

        [DataMember]
        public string CompanyEmail { get; set; }

        [DataMember]
        public string CompanyMobileNo { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

        [DataMember]
        public string UrlFinalStep { get; set; }

    }
    /// <summary>
    /// Amount is decimal, so a value such as 1500.75 keeps its exact cents, while TransDate stays a
    /// string like the other dates.
    /// </summary>
    [DataContract]
    public class AddPettyCashAllocationParameters
    {
        [DataMember]
        public string Branch { get; set; }

        [DataMember]
        public string TransDate { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

    }


}
