/*
 * Holds one purchase invoice line: supplier, invoice number, approval status and date, the item
 * with its quantity and cost, discount and tax figures, and LastInvoiceNo.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class PurchasesList
    {
        [DataMember]
        public string Supplier { get; set; }

        [DataMember]
        public string InvoiceNo { get; set; }

        [DataMember]
        public string ApprovalStatus { get; set; }

        /// <summary>
        /// InvoiceDate is a string, not a DateTime, so its format is whatever the sender writes;
        /// nothing here parses or checks it.
        /// </summary>
        [DataMember]
        public string InvoiceDate { get; set; }

        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string ItemCode { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        [DataMember]
        public string UOM { get; set; }

        [DataMember]
        public float Quantity { get; set; }

        [DataMember]
        public decimal UnitCost { get; set; }


        [DataMember]
        public decimal ExtendedCost { get; set; }

        [DataMember]
        public decimal SpotDiscount { get; set; }

        [DataMember]
        public decimal NetCost { get; set; }

        [DataMember]
        public decimal Tax { get; set; }

        /// <summary>
        /// Discount is decimal here but float in PurchasesBufferList, so copying a value between
        /// the two needs an explicit conversion.
        /// </summary>
        [DataMember]
        public decimal Discount { get; set; }

        [DataMember]
        public string LastInvoiceNo { get; set; }
    }


}
