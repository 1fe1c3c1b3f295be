/*
 * Holds the result of an OTP check. It adds IsPayable, PaybillNo, AccountNo, AmountToPay and
 * RandomNumberItems to the ResponseCode/ResponseDesc pair.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class ValidateOTPResponse
    {
        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public string ResponseDesc { get; set; }
        [DataMember]
        public bool IsPayable { get; set; }
        [DataMember]
        public string RandomNumberItems { get; set; }
        [DataMember]
        public string PaybillNo { get; set; }
        [DataMember]
        public string AccountNo { get; set; }
        /// <summary>
        /// AmountToPay is a non-nullable decimal, so an absent value reads as 0.
        /// </summary>
        [DataMember]
        public decimal AmountToPay { get; set; }


    }
}
