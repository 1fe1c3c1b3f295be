/*
 * Pairs a Company with a Category name, both as strings.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class ItemCategoriesList
    {
        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string Category { get; set; }
     
    }
}
