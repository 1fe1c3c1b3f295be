/*
 * Holds one sales line: customer and receipt, the item with both ItemCategory and Category,
 * quantity, price, discount, tax and totals, staff and sale type, and three bool flags.
 * ItemCategory and Category are separate members under separate keys.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class SalesList
    {
        [DataMember]
        public string Customer { get; set; }

        [DataMember]
        public string CustomerName { get; set; }

        [DataMember]
        public string ReceiptNo { get; set; }

        [DataMember]
        public string ItemCode { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        /// <summary>
        /// Quantity is float while SellingPrice and the totals are decimal, so C# needs an explicit
        /// cast to multiply them.
        /// </summary>
        [DataMember]
        public float Quantity { get; set; }

        [DataMember]
        public decimal SellingPrice { get; set; }

        [DataMember]
        public decimal TotalSale { get; set; }

        [DataMember]
        public string ItemCategory { get; set; }

        [DataMember]
        public string PartNumber { get; set; }

        /// <summary>
        /// TransDate is a string, and nothing here fixes its format.
        /// </summary>
        [DataMember]
        public string TransDate { get; set; }

        [DataMember]
        public string SaleType { get; set; }

        [DataMember]
        public decimal SpotDiscount { get; set; }

        [DataMember]
        public string Staff { get; set; }
        
        [DataMember]
        public decimal Tax { get; set; }

        [DataMember]
        public decimal TotalLessTax { get; set; }

        [DataMember]
        public string UOM { get; set; }

        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// ViewCompany, ViewPartNumber and DeleteSales sit on every row, so each serialized sales
        /// line repeats them.
        /// </summary>
        [DataMember]
        public bool ViewCompany { get; set; }

        [DataMember]
        public bool ViewPartNumber { get; set; }

        [DataMember]
        public bool DeleteSales { get; set; }
    }
}
