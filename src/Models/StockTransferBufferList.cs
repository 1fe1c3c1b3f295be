/*
 * Two contracts for stock transfers. DropdownValuesStocksTransferList carries items and users as
 * single strings with a ResponseCode/ResponseDesc pair. StockTransferBufferList is one transfer
 * line with its own ResponseCode.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class DropdownValuesStocksTransferList
    {
        #region Collections
        [DataMember]
        public string items { get; set; }
        [DataMember]
        public string users { get; set; }
        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string ResponseDesc { get; set; }
        #endregion
    }

        [DataContract]
    public class StockTransferBufferList
    {
        #region Collections
        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string ItemCode { get; set; }

        [DataMember]
        public string ItemDescription { get; set; }

        /// <summary>
        /// Quantity is a string here, unlike the float quantities in the purchase and sales
        /// contracts, so it has to be parsed before any arithmetic.
        /// </summary>
        [DataMember]
        public string Quantity { get; set; }
        [DataMember]
        public string UOM { get; set; }
        #endregion
    }
}
