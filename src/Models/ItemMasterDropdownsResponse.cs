/*
 * Returns the item-master dropdown sources. itemcategores, suppliers and uoms each travel as one
 * string rather than a typed list, beside a ResponseCode/ResponseDesc pair.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class ItemMasterDropdownsResponse
    {
        #region Items Dropdowns
        [DataMember]
        public string itemcategores { get; set; }
        [DataMember]
        public string suppliers { get; set; }
        [DataMember]
        public string uoms { get; set; }
        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string ResponseDesc { get; set; }
        #endregion
    }
}
