/*
 * smslist holds one message's settings, recipient, text, MemberName and a Results string.
 * smsResponseList holds response* fields, a DateTime and a bool. smsDetailsList repeats most
 * response* fields and adds Company, DocNo, MobileNo and a transaction type and date. smslist
 * names its URL key SMSURL while TokenList uses SMsURL, and keys are case-sensitive, so the two
 * map to different wire keys.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


namespace BradaBex.Models
{
    #region server

    [DataContract]
    public class smslist
    {
        [DataMember]
        public string SMSURL { get; set; }
        [DataMember]
        public string SMsAPIKey { get; set; }

        [DataMember]
        public string SMsSenderID { get; set; }


        [DataMember]
        public string SMsUserName { get; set; }

        [DataMember]
        public string MobileNo { get; set; }
        [DataMember]
        public string SMSText { get; set; }

        [DataMember]
        public string MemberName { get; set; }

        [DataMember]
        public string Results { get; set; }

    }

    /// <summary>
    /// This class has no [DataContract], so its [DataMember] marks do not define its contract as
    /// they do on the other classes. Data-contract serializers instead take all of its public
    /// read/write members.
    /// </summary>
    public class smsResponseList
    {

        [DataMember]
        public string responsecode { get; set; }
        [DataMember]
        public string responsedescription { get; set; }

        [DataMember]
        public string responsemobile { get; set; }

        [DataMember]
        public string responsestatus { get; set; }

        [DataMember]
        public string responsemessageid { get; set; }


        [DataMember]
        public string responsenetworkid { get; set; }

        /// <summary>
        /// responseTransDate is a non-nullable DateTime, so an absent value stays at
        /// default(DateTime) rather than null.
        /// </summary>
        [DataMember]
        public DateTime responseTransDate { get; set; }

        [DataMember]
        public bool responsesuccessfull { get; set; }


    }

    [DataContract]
    public class smsDetailsList
    {
        [DataMember]
        public string Company { get; set; }
        [DataMember]
        public string DocNo { get; set; }
        [DataMember]
        public string MobileNo { get; set; }
        [DataMember]
        public string responsecode { get; set; }
        [DataMember]
        public string responsedescription { get; set; }

        [DataMember]
        public string responsemobile { get; set; }

        [DataMember]
        public string responsestatus { get; set; }

        [DataMember]
        public string responsemessageid { get; set; }


        [DataMember]
        public string responsenetworkid { get; set; }

        [DataMember]
        public string TransactionType { get; set; }

        /// <summary>
        /// TransactionDate is a non-nullable DateTime as well, with the same default when absent.
        /// </summary>
        [DataMember]
        public DateTime TransactionDate { get; set; }
    }
    #endregion
}
