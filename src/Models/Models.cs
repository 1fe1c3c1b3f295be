/*
 * Plain data-contract types that carry requests and responses for sales, purchases, stock
 * transfers, users, leads, OTP, notifications and dashboards across a serialization boundary. Only
 * properties marked DataMember are written or read, and each one goes on the wire under its exact
 * property name, case included. Renaming a property or changing its casing therefore changes the
 * wire format. Members missing from incoming data keep their CLR default: null for strings, 0 for
 * numbers and false for bools. The classes hold no logic, so no value is validated or derived at
 * this point.
 */
using System.Runtime.Serialization;
using System.Web;

namespace BradaBex.Models
{
    /// <summary>
    /// One sold line as returned for display. The sale figures (SellingPrice, TotalSale, Tax,
    /// TotalLessTax, SpotDiscount) are decimal and exact, but Quantity is float. Nothing here
    /// computes or checks that the money fields agree with each other.
    /// </summary>
    [DataContract]
    public class SalesMntClothingList
    {
        [DataMember]
        public string Customer { set; get; }
        [DataMember]
        public string CustomerName { set; get; }
        [DataMember]
        public string ReceiptNo { set; get; }
        [DataMember]
        public string ItemCode { set; get; }
        [DataMember]
        public string ItemDescription { set; get; }
        [DataMember]
        public float Quantity { set; get; }
        [DataMember]
        public decimal SellingPrice { set; get; }
        [DataMember]
        public decimal TotalSale { set; get; }
        [DataMember]
        public string ItemCategory { set; get; }
        [DataMember]
        public string PartNumber { set; get; }
        [DataMember]
        public string TransDate { set; get; }
        [DataMember]
        public string SaleType { set; get; }
        [DataMember]
        public decimal SpotDiscount { set; get; }
        [DataMember]
        public string Staff { set; get; }
        [DataMember]
        public decimal Tax { set; get; }
        [DataMember]
        public decimal TotalLessTax { set; get; }
        [DataMember]
        public string UOM { set; get; }
        [DataMember]
        public string Company { set; get; }
        [DataMember]
        public string Category { set; get; }
        [DataMember]
        public bool ViewCompany { set; get; }
        [DataMember]
        public bool ViewPartNumber { set; get; }
        [DataMember]
        public bool DeleteSales { set; get; }
    }

    /// <summary>
    /// One pending line of a sale still being built, together with the same kind of per-row view
    /// flags as the sales list. Qty is float while all the price fields are decimal, so any total
    /// formed from them needs a conversion between the two types.
    /// </summary>
    [DataContract]
    public class SalesMntBufferList
    {
        [DataMember]
        public string PartNumber { set; get; }
        [DataMember]
        public string Item { set; get; }
        [DataMember]
        public string UOM { set; get; }
        [DataMember]
        public float Qty { set; get; }
        [DataMember]
        public decimal SellingPrice { set; get; }
        [DataMember]
        public decimal Total { set; get; }
        [DataMember]
        public decimal SpotDiscount { set; get; }
        [DataMember]
        public decimal GrossPrice { set; get; }
        [DataMember]
        public decimal NetPrice { set; get; }
        [DataMember]
        public bool ViewCompany { set; get; }
        [DataMember]
        public bool ViewPartNumber { set; get; }
        [DataMember]
        public bool ViewVATOutPuts { set; get; }
        [DataMember]
        public bool ApplyMinDiscountQntyPrice { set; get; }
        [DataMember]
        public bool ViewItemSubCategory { set; get; }
        [DataMember]
        public bool ViewUOM { set; get; }
        [DataMember]
        public bool IsCycleSale { set; get; }
    }
    /// <summary>
    /// Unlike SMSEmailAndCompanyDetailsResponse, this type carries ResponseCode and ResponseDesc as
    /// flat fields instead of nesting a Response object. Clients must read the two shapes
    /// differently.
    /// </summary>
    [DataContract]
    public class POSInvoiceDetailsResponse
    {
        [DataMember]
        public string companyheader { get; set; }
        [DataMember]
        public string currencies { get; set; }
        [DataMember]
        public string invoiceConditions { get; set; }
        [DataMember]
        public string ResponseCode { set; get; }
        [DataMember]
        public string ResponseDesc { set; get; }
        [DataMember]
        public string reportsThemeColors { set; get; }
        [DataMember]
        public string banks { set; get; }
        [DataMember]
        public string counties { set; get; }

    }

    /// <summary>
    /// Company contact and branding data bundled with nested SMS and SMTP settings objects and a
    /// nested Response. Each nested member stays null when its element is absent from the input.
    /// </summary>
    [DataContract]
    public class SMSEmailAndCompanyDetailsResponse
    {
        [DataMember]
        public Response Response { set; get; }
        [DataMember]
        public string logourl { get; set; }
        [DataMember]
        public string url { get; set; }
        [DataMember]
        public string CompanyEmail { get; set; }
        [DataMember]
        public string CompanyMobileNo { get; set; }
        [DataMember]
        public string companyname { get; set; }
        [DataMember]
        public string stamp { get; set; }
        [DataMember]
        public SMSSettingsParameters SMSSettings { set; get; }
        [DataMember]
        public smtpServerParameters smtpServer { set; get; }
    }

    [DataContract]
    public class SendNotificationToUserObject
    {
        [DataMember]
        public string UserName { set; get; }

        [DataMember]
        public string Password { set; get; }
    }

    /// <summary>
    /// A class with no members and no DataContract attribute, so it carries no data on its own.
    /// </summary>
    public class Parameter
    {
    }

    /// <summary>
    /// The status pair reused as a nested member by other contracts. Both values are plain strings,
    /// and this type does not restrict which codes are allowed.
    /// </summary>
    [DataContract]
    public class Response
    {
        [DataMember]
        public string ResponseCode { set; get; }
        [DataMember]
        public string ResponseDesc { set; get; }
    }

    [DataContract]
    public class AuthentificationParameters
    {
        [DataMember]
        public string UserName { set; get; }
        [DataMember]
        public string Password { set; get; }
    }

    [DataContract]
    public class ValidateOTPParameters
    {
        /// <summary>
        /// Here the OTP is a string, while SendOTPPParameters holds it as a long. A code with
        /// leading zeros such as 012345 stays 012345 here but becomes 12345 as a long.
        /// </summary>
        [DataMember]
        public string Username { set; get; }
        [DataMember]
        public string OTP { set; get; }
    }

    [DataContract]
    public class SendOTPPParameters
    {
        /// <summary>
        /// As a long, this value cannot hold leading zeros or non-digit characters.
        /// </summary>
        [DataMember]
        public long Otp { set; get; }
        [DataMember]
        public string MobileNo { set; get; }
        [DataMember]
        public string Email { set; get; }
        [DataMember]
        public string UserName { set; get; }
    }

    [DataContract]
    public class ItemsLedgerParameters
    {
        [DataMember]
        public string Branch { set; get; }
        /// <summary>
        /// AllBranches and Branch are independent members, so both can be sent together; this type
        /// does not decide which one wins.
        /// </summary>
        [DataMember]
        public bool AllBranches { set; get; }
        [DataMember]
        public string FromDate { set; get; }
        [DataMember]
        public string ToDate { set; get; }
    }

    [DataContract]
    public class SaveItemParameters
    {
        [DataMember]
        public string ItemDescription { set; get; }
        [DataMember]
        public string SubCategory { set; get; }
        [DataMember]
        public string UOM { set; get; }
        /// <summary>
        /// UnitCost is decimal but RetailPrice is a string, so a non-numeric retail price
        /// deserializes without error and is only caught, if at all, where it is converted.
        /// </summary>
        [DataMember]
        public decimal UnitCost { set; get; }
        [DataMember]
        public string RetailPrice { set; get; }
        [DataMember]
        public bool IsTaxable { set; get; }
        [DataMember]
        public string PartNumber { set; get; }
        [DataMember]
        public bool SalesVATInclusive { set; get; }
        [DataMember]
        public string Supplier { set; get; }
    }

    [DataContract]
    public class SaveUserParameters
    {
        [DataMember]
        public string Branch { set; get; }
        [DataMember]
        public string MobileNo { set; get; }
        [DataMember]
        public string Email { set; get; }
        [DataMember]
        public string UserName { set; get; }
        [DataMember]
        public string Description { set; get; }
        [DataMember]
        public string IDNo { set; get; }
        [DataMember]
        public string UserGroup { set; get; }
    }

    [DataContract]
    public class SendNotificationToUserOnRegistrationParameters
    {
        [DataMember]
        public string username { set; get; }
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public string companyname { set; get; }
        [DataMember]
        public string url { set; get; }
        [DataMember]
        public string password { set; get; }
        [DataMember]
        public string Email { set; get; }
        [DataMember]
        public string MobileNo { set; get; }
    }

    [DataContract]
    public class ItemSubCategoriesParameters
    {
        [DataMember]
        public string Category { set; get; }
        [DataMember]
        public string SubCategory { set; get; }
    }

    [DataContract]
    public class GetSalesParameters
    {
        [DataMember]
        public string Branch { set; get; }
        [DataMember]
        public string FromDate { set; get; }
        [DataMember]
        public string ToDate { set; get; }
    }

    [DataContract]
    public class PurchasesListParameters
    {
        [DataMember]
        public string Branch { set; get; }
        [DataMember]
        public string FromDate { set; get; }
        [DataMember]
        public string ToDate { set; get; }
    }

    /// <summary>
    /// One pending purchase line before the purchase is saved, identified by Branch and OrderNo.
    /// Quantity and Discount are float, while Amount, UnitCost and SpotDiscount are decimal.
    /// </summary>
    [DataContract]
    public class SavePurchasesBufferParameters
    {
        [DataMember]
        public string Branch { set; get; }
        [DataMember]
        public string OrderNo { set; get; }
        [DataMember]
        public string ItemCode { set; get; }
        [DataMember]
        public float Quantity { set; get; }
        [DataMember]
        public decimal Amount { set; get; }
        [DataMember]
        public string TransDate { set; get; }
        [DataMember]
        public string Supplier { set; get; }
        [DataMember]
        public decimal UnitCost { set; get; }
        /// <summary>
        /// DiscountType is free text, and this type does not tie its value to how Discount is read.
        /// </summary>
        [DataMember]
        public string DiscountType { set; get; } 
        [DataMember]
        public float Discount { set; get; }
        [DataMember]
        public decimal SpotDiscount { set; get; }
        /// <summary>
        /// These three flags are separate bools, so any combination can be sent, including all
        /// three or none, because nothing here makes them exclusive.
        /// </summary>
        [DataMember]
        public bool SixteenVATPerc { set; get; }
        [DataMember]
        public bool FourteenVATPer { set; get; }
        [DataMember]
        public bool ZeroVATPer { set; get; }
    }
    [DataContract]
    public class DeletePurchaseReceiptBufferParameters
    {
        [DataMember]
        public string OrderNo { set; get; }
        [DataMember]
        public string ItemCode { set; get; }
        [DataMember]
        public string UOM { set; get; }
    }
    /// <summary>
    /// IsCash defaults to false when omitted. A payload without this member is therefore read as
    /// non-cash.
    /// </summary>
    [DataContract]
    public class SavePurchasesParameters
    {
        [DataMember]
        public string Branch { set; get; }
        [DataMember]
        public string OrderNo { set; get; }
        [DataMember]
        public string TransDate { set; get; }
        [DataMember]
        public bool IsCash { set; get; }
        [DataMember]
        public string DateDone { set; get; }
    }

    /// <summary>
    /// Stock-transfer data is split into a per-item buffer type, a delete type identified by
    /// ItemCode and UOM, and a header type with ShipBy, ShipTo and TransferType.
    /// </summary>
    [DataContract]
    public class SaveStockTransferBufferParameters
    {
        [DataMember]
        public string Branch { set; get; }
        [DataMember]
        public string ItemCode { set; get; }
        [DataMember]
        public float Quantity { set; get; }
        [DataMember]
        public string TransDate { set; get; }
    }
    [DataContract]
    public class DeleteStockTransferBufferParameters
    {
        [DataMember]
        public string ItemCode { set; get; }
        [DataMember]
        public string UOM { set; get; }
    }
    [DataContract]
    public class SaveStockTransferMainParameters
    {
        [DataMember]
        public string Branch { set; get; }
        [DataMember]
        public string TransDate { set; get; }
        [DataMember]
        public string ShipBy { set; get; }
        [DataMember]
        public string ShipTo { set; get; }
        [DataMember]
        public string TransferType { set; get; }
        [DataMember]
        public string DateDone { set; get; }
    }

    [DataContract]
    public class AddLeadsStepOneParameters
    {
        [DataMember]
        public string Username { set; get; }
        [DataMember]
        public string Country { set; get; }
        [DataMember]
        public string Email { set; get; }
        [DataMember]
        public string DateDone { set; get; }
    }
    /// <summary>
    /// This type carries the SMS and SMTP settings inline with the recipient data, so the sender of
    /// the request supplies delivery settings together with each notification.
    /// </summary>
    [DataContract]
    public class SendNotificationToLeadOnStepOneParameters
    {
        [DataMember]
        public string Email { set; get; }
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public string username { set; get; }
        [DataMember]
        public string password { set; get; }
        [DataMember]
        public string url { set; get; }
        [DataMember]
        public string companyname { set; get; }
        [DataMember]
        public SMSSettingsParameters SMSSettings { set;get; }
        [DataMember]
        public smtpServerParameters smtpServer { set; get; }
    }

    /// <summary>
    /// Input for pricing a lead. It has Email but lacks the fee, hosting and OtherBusinessType
    /// members of AddLeadsQuoteParameters. NoOfBranches and NoOfUsers default to 0 when omitted.
    /// </summary>
    [DataContract]
    public class CalculateLeadsQuoteParameters
    {
        [DataMember]
        public string CompanyType { set; get; }
        [DataMember]
        public string Email { set; get; }
        [DataMember]
        public string BusinessType { set; get; }
        [DataMember]
        public string County { set; get; }
        [DataMember]
        public string OtherCounty { set; get; }
        [DataMember]
        public string Town { set; get; }
        [DataMember]
        public int NoOfBranches { set; get; }
        [DataMember]
        public int NoOfUsers { set; get; }
        [DataMember]
        public string DateDone { set; get; }
    }

    /// <summary>
    /// Stores a quote, with the fee amounts held as decimal. Any total built from
    /// InstallationAmountPerUser and NoOfUsers, for example 3 users at 1500 giving 4500, is
    /// computed outside this type.
    /// </summary>
    [DataContract]
    public class AddLeadsQuoteParameters
    {
        [DataMember]
        public string CompanyType { set; get; }
        [DataMember]
        public string BusinessType { set; get; }
        [DataMember]
        public string OtherBusinessType { set; get; }
        [DataMember]
        public string County { set; get; }
        [DataMember]
        public string OtherCounty { set; get; }
        [DataMember]
        public string Town { set; get; }
        [DataMember]
        public int NoOfBranches { set; get; }
        [DataMember]
        public int NoOfUsers { set; get; }
        [DataMember]
        public decimal InstallationAmountPerUser { set; get; }
        [DataMember]
        public decimal TransportFee { set; get; }
        [DataMember]
        public decimal AccomodationFeePerNight { set; get; }
        [DataMember]
        public string HostingType { set; get; }
        [DataMember]
        public string HostingPaymode { set; get; }
        [DataMember]
        public string DateDone { set; get; }
    }

    [DataContract]
    public class VerificationCodeParameters
    {
        /// <summary>
        /// The code is numeric, so the same leading-zero loss applies as for
        /// SendOTPPParameters.Otp.
        /// </summary>
        [DataMember]
        public long code { set; get; }
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public string companyname { set; get; }
    }

    [DataContract]
    public class DashboardParameters
    {
        [DataMember]
        public string Company { set; get; }
        [DataMember]
        public string Frequency { set; get; }
        [DataMember]
        public string TransDate { set; get; }
        [DataMember]
        public string UserName { set; get; }
    }

    [DataContract]
    public class DashboardSalesChartParameters
    {
        [DataMember]
        public string Company { set; get; }
        [DataMember]
        public string Branch { set; get; }
        [DataMember]
        public bool AllBranches { set; get; }
        /// <summary>
        /// Year is a bare number with no range check, so 0 or a negative value deserializes without
        /// complaint.
        /// </summary>
        [DataMember]
        public long Year { set; get; }
        [DataMember]
        public string UserName { set; get; }
    }

    [DataContract]
    public class MPesaPaymentUsingOTPParameters
    {
        [DataMember]
        public string UserName { set; get; }
        [DataMember]
        public string TransactionType { set; get; }
        [DataMember]
        public string MpesaTransactionId { set; get; }
        /// <summary>
        /// The amount is exact decimal, but MpesaTransactionDate and TransactionStatus are
        /// free-text strings taken as sent.
        /// </summary>
        [DataMember]
        public decimal TransactionAmount { set; get; }
        [DataMember]
        public string BusinessShortcode { set; get; }
        [DataMember]
        public string BillReferenceNumber { set; get; }
        [DataMember]
        public string CustomerPhoneNumber { set; get; }
        [DataMember]
        public string CustomerFirstName { set; get; }
        [DataMember]
        public string CustomerLastName { set; get; }
        [DataMember]
        public string TransactionStatus { set; get; }
        [DataMember]
        public string MpesaTransactionDate { set; get; }
        /// <summary>
        /// RandomNumber is a long and RandomNumberItemId an int; both default to 0 when missing, so
        /// 0 cannot be told apart from an absent value.
        /// </summary>
        [DataMember]
        public int RandomNumberItemId { set; get; }
        [DataMember]
        public long RandomNumber { set; get; }        
    }

    /// <summary>
    /// A single message request: one MobileNo and one SMSText per object, so sending to several
    /// numbers takes several objects.
    /// </summary>
    [DataContract]
    public class SendSMSParameters
    {
        [DataMember]
        public string MobileNo { set; get; }
        [DataMember]
        public string SMSText { set; get; }
        [DataMember]
        public string UserName { set; get; }
    }
}
