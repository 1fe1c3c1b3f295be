/*
 * Carries leads and quotation dropdown sources, companytypes and counties, each as a single
 * string, with a ResponseCode/ResponseDesc pair. TokenList nests it as
 * leadsQuotationDropdownsResponse.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
   public class LeadsQuotationDropdownValuesResponse
    {
        #region Collections
        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string ResponseDesc { get; set; }

        [DataMember]
        public string companytypes { get; set; }
        [DataMember]
        public string counties { get; set; }

        #endregion
    }
}
