/*
 * Holds one user row: user name, full name, mobile number, email, IDNo, user group and status. All
 * are strings, so each one is null when absent.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BradaBex.Models
{
    [DataContract]
    public class UsersList
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public string MobileNo { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string IDNo { get; set; }

        [DataMember]
        public string UserGroup { get; set; }

        [DataMember]
        public string Status { get; set; }

      
    }
}
