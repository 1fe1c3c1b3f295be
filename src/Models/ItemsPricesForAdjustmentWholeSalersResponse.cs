/*
 * Carries settings for wholesale price adjustment: a nested Response object, bool View flags,
 * ApplyMinDiscountQntyPrice and a PriceLevel string.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class ItemsPricesForAdjustmentWholeSalersResponse
    {
        #region Data Collections
        [DataMember]
        public Response Response { get; set; }

         [DataMember]
        public bool ViewCompany { get; set; }

         [DataMember]
        public bool ViewPartNumber { get; set; }

         [DataMember]
        public bool ViewVATOutPuts { get; set; }

        [DataMember]
        public bool ApplyMinDiscountQntyPrice { get; set; }

        [DataMember]
        public string PriceLevel { get; set; }
        #endregion
        /// <summary>
        /// These last two flags are declared outside the region but serialize the same way as the
        /// members above them.
        /// </summary>
        [DataMember]
        public bool ViewItemSubCategory { get; set; }
        [DataMember]
        public bool ViewUOM { get; set; }
    }
}
