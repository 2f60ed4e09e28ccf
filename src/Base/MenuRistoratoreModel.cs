/*
 * Holds one menu entry that ties a menu, a category, a food and a restaurant together, plus a
 * state string. Each member's data name is the same as its property name.
 */
using System.Runtime.Serialization;

namespace WcfTalvaZa.Base
{
    public class MenuRistoratoreModel
    {

        [DataMember(Name = "MenuId")]
        public int MenuId { get; set; }

        [DataMember(Name = "CategoryId")]
        public int CategoryId { get; set; }

        [DataMember(Name = "FoodId")]
        public int FoodId { get; set; }

        [DataMember(Name = "RestaurantId")]
        public int RestaurantId { get; set; }

        [DataMember(Name = "MenuState")]
        public string MenuState { get; set; }

    }
}
