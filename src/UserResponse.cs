/*
 * Carries one user's details in a WCF reply, alongside the fields it inherits from ResponseBase.
 */
using System.Runtime.Serialization;
using System.Web;

namespace WcfTalvaZa
{
    [DataContract]
    public class UserResponse : ResponseBase
    {
        [DataMember]
        public UserModel Data { get; set; }
    }
}
