/*
 * TokenList gathers account, company and branch details, SMS and mail settings, a Token, the
 * user's menu tree, and nested dropdown and user-detail objects into one reply. The menu is a list
 * of MenuList entries, each able to hold SubMenuList children, so the tree is at most two levels
 * deep. The menu classes set every key explicitly with DataMember(Name), so renaming those
 * properties leaves the wire keys unchanged.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class TokenList
    {
        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string ResponseDesc { get; set; }
        [DataMember]
        public string Result { get; set; }
        /// <summary>
        /// LoginTrials is an int and is 0 when absent. IsGeneralMemberUser and
        /// ViewMemberRegistration are strings rather than bool, so their values are whatever text
        /// the sender uses.
        /// </summary>
        [DataMember]
        public int LoginTrials { get; set; }
        [DataMember]
        public string IsGeneralMemberUser { get; set; }
        [DataMember]
        public string ViewMemberRegistration { get; set; }
        [DataMember]
        public string Company { get; set; }
        [DataMember]
        public string CompanyName { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string UserNameDesc { get; set; }
        [DataMember]
        public string CompanyType { get; set; }
        [DataMember]
        public string Branch { get; set; }
        [DataMember]
        public string AccountStatus { get; set; }
        [DataMember]
        public string Invoice { get; set; }
        /// <summary>
        /// The SMs fields repeat the settings carried by smslist; the log-ins leave the API key,
        /// the mail password and the code out, since the service sends the code itself.
        /// </summary>
        [DataMember]
        public string SMsAPIKey { get; set; }
        [DataMember]
        public string SMsSenderID { get; set; }
        [DataMember]
        public string SMsUserName { get; set; }
        [DataMember]
        public string SMsURL { get; set; }
        [DataMember]
        public string MobileNo { get; set; }
        [DataMember]
        public string SMSText { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public string Port { get; set; }
        [DataMember]
        public string Sender { get; set; }
        [DataMember]
        public string EmailPassword { get; set; }
        [DataMember]
        public string RandNo { get; set; }
        [DataMember]
        public string UserType { get; set; }
        [DataMember]
        public string MemberNo { get; set; }
        /// <summary>
        /// AutomateInterest is the only bool in TokenList, so it is the only member that reads as
        /// false when missing.
        /// </summary>
        [DataMember]
        public bool AutomateInterest { get; set; }
        [DataMember]
        public string Token { get; set; }
        /// <summary>
        /// Menu is null, not an empty list, when the key is absent, because nothing initializes it.
        /// </summary>
        [DataMember]
        public List<MenuList> Menu { get; set; }
        [DataMember]
        public string UserId { get; set; }
        [DataMember]
        public LeadsQuotationDropdownValuesResponse leadsQuotationDropdownsResponse { get; set; }

        [DataMember]
        public string POSType { get; set; }

        /// <summary>
        /// Reuses the Response type under the property name UserDetails, which is also its wire
        /// key.
        /// </summary>
        [DataMember]
        public Response UserDetails { get; set; }


    }

    #region NESTED REPONSE CLASSES
    [DataContract]
    public class MenuList
    {
        /// <summary>
        /// Each Name equals its property name, so the keys match the defaults today and stay fixed
        /// if a property is renamed.
        /// </summary>
        [DataMember(Name = "path")]
        public string path { get; set; }
        [DataMember(Name = "title")]
        public string title { get; set; }
        [DataMember(Name = "type")]
        public string type { get; set; }
        [DataMember(Name = "icontype")]
        public string icontype { get; set; }
        [DataMember(Name = "collapse")]
        public string collapse { get; set; }
        [DataMember(Name = "path2")]
        public string path2 { get; set; }
        [DataMember(Name = "title2")]
        public string title2 { get; set; }
        [DataMember(Name = "ab")]
        public string ab { get; set; }

        /// <summary>
        /// The child entries of the menu, under the wire key "children".
        /// </summary>
        [DataMember(Name = "children")]
        public List<SubMenuList> children { get; set; }
    }
    /// <summary>
    /// Leaf entries of the menu tree. There is no children member, so nesting stops here.
    /// </summary>
    [DataContract]
    public class SubMenuList
    {
        [DataMember(Name = "path")]
        public string path { get; set; }
        [DataMember(Name = "title")]
        public string title { get; set; }
        [DataMember(Name = "ab")]
        public string ab { get; set; }

    }
    #endregion
}
