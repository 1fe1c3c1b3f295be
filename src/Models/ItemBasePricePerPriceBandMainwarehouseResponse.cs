/*
 * Holds one item's price record. Base, extended, wholesale and current selling values, taxes and
 * fees are decimal. Quantity thresholds, VATPerc and Muiltiplier are float. Flags are bool, and
 * the usual ResponseCode/ResponseDesc pair is included. No member has an initializer, so anything
 * missing from the input stays 0 or false and cannot be told apart from a real zero.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class ItemBasePricePerPriceBandMainwarehouseResponse
    {
          [DataMember]
        public string ItemDescription { get; set; }

          [DataMember]
        public decimal BasePrice { get; set; }
        [DataMember]
        public decimal ExtendedPrice { get; set; }
        [DataMember]
        public decimal Tax { get; set; }
        [DataMember]
        public decimal UnitCost { get; set; }
        [DataMember]
        public string UOM { get; set; }
        [DataMember]
        public string PartNumber { get; set; }
        [DataMember]
        public decimal UnitCostTax { get; set; }
        [DataMember]
        public bool IsTaxable { get; set; }
        [DataMember]
        public bool VATInclusive { get; set; }
        /// <summary>
        /// VATPerc and Muiltiplier are float while every price is decimal. C# has no implicit
        /// conversion between float and decimal, so arithmetic that mixes them needs an explicit
        /// cast.
        /// </summary>
        [DataMember]
        public float VATPerc { get; set; }
        [DataMember]
        public float Muiltiplier { get; set; }
        [DataMember]
        public decimal BuyingTax { get; set; }
        [DataMember]
        public float PriceBandAQty { get; set; }
        [DataMember]
        public float PriceBandBQty { get; set; }
        [DataMember]
        public decimal CurrentSP { get; set; }
        [DataMember]
        public decimal WholeSalePrice { get; set; }
        [DataMember]
        public float MinDiscountQnty { get; set; }
        [DataMember]
        public decimal WholeSale2 { get; set; }
        [DataMember]
        public float MinQnty2 { get; set; }

        [DataMember]
        public decimal LogBookTransferFee { get; set; }

        [DataMember]
        public decimal ServiceFee { get; set; }

        [DataMember]
        public bool IsCycleSale { get; set; }

        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string ResponseDesc { get; set; }
    }
}
