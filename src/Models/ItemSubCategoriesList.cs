/*
 * Describes a subcategory row, keyed by Company and Category strings as in ItemCategoriesList,
 * with a SubCategory string added.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class ItemSubCategoriesList
    {
        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string Category { get; set; }
        [DataMember]
        public string SubCategory { get; set; }
     
    }
}
