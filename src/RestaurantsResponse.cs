/*
 * Carries a list of restaurants in a WCF reply, alongside the fields it inherits from
 * ResponseBase.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace WcfTalvaZa
{
    [DataContract]
    public class RestaurantsResponse : ResponseBase
    {
        [DataMember]
        public IEnumerable<RestaurantModel> Data { get; set; }
    }
}
