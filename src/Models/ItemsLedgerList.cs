/*
 * Holds one stock-ledger row for an item: system and physical counts, variance, unit cost, SP, and
 * several value totals.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class ItemsLedgerList
    {
        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string ItemCode { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        [DataMember]
        public string ItemCategory { get; set; }

        [DataMember]
        public string Company { get; set; }

        /// <summary>
        /// The counts and Variance are float, while VarianceTotal, StockValue, Value2 and the
        /// prices are decimal. Deriving a money total from a count therefore needs an explicit cast
        /// in C#.
        /// </summary>
        [DataMember]
        public float SystemQnty { get; set; }

        [DataMember]
        public float PhysicalQnty { get; set; }

        [DataMember]
        public float Variance { get; set; }

        [DataMember]
        public decimal UnitCost { get; set; }

        [DataMember]
        public decimal SP { get; set; } //selling price

        [DataMember]
        public decimal VarianceTotal { get; set; }

        [DataMember]
        public decimal StockValue { get; set; }

        [DataMember]
        public decimal Value2 { get; set; }

    }
}
