/*
 * Returns bankaccounts as one string for POS dropdowns. The ResponseCode/ResponseDesc pair sits
 * outside the region but still serializes.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class POSDropdownsResponse
    {
        #region Expenses Dropdowns
        [DataMember]
        public string bankaccounts { get; set; }
        #endregion

        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string ResponseDesc { get; set; }
    }
}
