/*
 * Holds one entry of an item lookup list: value/label strings, the item's identity and category
 * details, and a decimal UnitCost.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class ItemCodesList
    {
        [DataMember]
        public string value { get; set; }

        [DataMember]
        public string label { get; set; }

        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string Company { get; set; }

        /// <summary>
        /// ItemCode has no [DataMember] while the class is a [DataContract], so data-contract
        /// serializers skip it when reading and writing.
        /// </summary>
        public string ItemCode { get; set; }

        [DataMember]
        public decimal UnitCost { get; set; }

    }
}
