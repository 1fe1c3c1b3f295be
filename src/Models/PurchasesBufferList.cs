/*
 * Holds one purchase line kept in a buffer: the item and its unit, quantity, unit cost, discount
 * details, the resulting cost and tax totals, and the OrderNo that groups lines together.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class PurchasesBufferList
    {
        #region Collections       
        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        [DataMember]
        public float Quantity { get; set; }

        [DataMember]
        public decimal UnitCost { get; set; }

        [DataMember]
        public string UOM { get; set; }

        /// <summary>
        /// Discount is float and DiscountAmount is decimal. The DiscountType string travels beside
        /// them, and nothing here limits its values.
        /// </summary>
        [DataMember]
        public float Discount { get; set; }

        [DataMember]
        public string DiscountType { get; set; }

        [DataMember]
        public decimal DiscountAmount { get; set; }

        [DataMember]
        public decimal ExtendedCost { get; set; }

        [DataMember]
        public decimal NetCost { get; set; }

        [DataMember]
        public decimal SpotDiscount { get; set; }

        [DataMember]
        public decimal TotalCost { get; set; }

        [DataMember]
        public decimal TotalTax { get; set; }

        [DataMember]
        public string OrderNo { get; set; }


        #endregion
    }
}
