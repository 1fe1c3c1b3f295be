/*
 * Data contracts for the service's request and reply bodies. Only properties marked [DataMember]
 * are serialized, under their exact property names, so lower-case names such as value, label, name
 * and refno are also the wire names. Most values, dates and amounts included, travel as strings
 * and are converted by the operation that reads them.
 */
using System.Runtime.Serialization;

namespace BradaBex.Models
{
    /// <summary>
    /// Paragm1 carries a JSON object whose keys each operation reads for itself.
    /// </summary>
    [DataContract]
    public class GeneralParameters
    {
        /// <summary>
        /// Holds JSON text inside the request, parsed with JObject.Parse. For example,
        /// {"CustomerNo":"C01"} gives the sale-receipt lookup its CustomerNo, and a missing key
        /// makes that operation fail and report the error.
        /// </summary>
        [DataMember]
        public string Paragm1 { get; set; }
    }

    [DataContract]
    public class ResponseList
    {
        [DataMember]
        public string value { get; set; }
        [DataMember]
        public string label { get; set; }
    }

    [DataContract]
    public class Credentials
    {
        /// <summary>
        /// The pair that both ICredentialsValidator.IsValid and ITokenBuilder.Build take.
        /// </summary>
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }
    }

    [DataContract]
    public class UserDetailsParameters
    {
        [DataMember]
        public string Company { get; set; }
        [DataMember]
        public string IDNo { get; set; }
        [DataMember]
        public string MobileNo { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string ConfirmPassword { get; set; }
    }

    /// <summary>
    /// Each field passes unchanged to the matching parameter of the customer-save procedure; the
    /// company comes from the caller's token, not from this body.
    /// </summary>
    [DataContract]
    public class AddCustomerParameters
    {
        [DataMember]
        public string CustomerName { get; set; }
        [DataMember]
        public string MobileNo { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string PinNo { get; set; }
        [DataMember]
        public string IDNo { get; set; }
        [DataMember]
        public string PhysicalAddress { get; set; }
        [DataMember]
        public string County { get; set; }
        [DataMember]
        public string CustomerType { get; set; }
    }

    [DataContract]
    public class PettyCashBalanceParameters
    {
        [DataMember]
        public string Branch { get; set; }
        [DataMember]
        public string DateTo { get; set; }
    }

    [DataContract]
    public class PettyCashAllocationNotificationParameters
    {
        [DataMember]
        public string ReferenceNo { get; set; }
    }

    [DataContract]
    public class StockTransfersPerItemParameters
    {
        [DataMember]
        public string Branch { get; set; }
        [DataMember]
        public string PartNumber { get; set; }
        [DataMember]
        public string DateFrom { get; set; }
        [DataMember]
        public string DateTo { get; set; }
    }

    /// <summary>
    /// Has no members, so it serializes as an empty object.
    /// </summary>
    [DataContract]
    public class AuthentificationList
    {
    }

    [DataContract]
    public class SMSSettingsParameters
    {
        [DataMember]
        public string SMSURL { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string APIKey { get; set; }
        [DataMember]
        public string SenderID { get; set; }
    }

    /// <summary>
    /// Mirrors an SMTPServer row without Status, naming the company through CompanyName rather than
    /// the Company key.
    /// </summary>
    [DataContract]
    public class smtpServerParameters
    {
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public string Sender { get; set; }
        [DataMember]
        public string Port { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public string SentEmails { get; set; }
        [DataMember]
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// The subset of SMTP settings needed to send one mail; the invoice notification fills it from
    /// the company's SMTPServer row and passes it to GlobalMethod.SendEmail.
    /// </summary>
    [DataContract]
    public class EmailCredentialParameters
    {
        [DataMember]
        public string Sender { get; set; }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public string Port { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string CompanyName { get; set; }
    }

    [DataContract]
    public class SendPettyCashAllocationNotificationParameters
    {
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string refno { get; set; }
        [DataMember]
        public string branch { get; set; }
        [DataMember]
        public string amount { get; set; }
        [DataMember]
        public string date { get; set; }
        [DataMember]
        public string doneby { get; set; }
        /// <summary>
        /// Holds the whole company, SMTP and SMS details object, so one value carries everything
        /// needed to send both mail and text.
        /// </summary>
        [DataMember]
        public SMSEmailAndCompanyDetailsResponse SMSEmailAndCompanyDetails { get; set; }
        /// <summary>
        /// Meant to carry the ResponseDesc of a successful ConfirmationURL call, as the invoice
        /// notification does with its own parameters.
        /// </summary>
        [DataMember]
        public string transactionsConfirmationUrl { get; set; }
    }
}
