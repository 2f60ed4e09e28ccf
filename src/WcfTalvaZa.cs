/*
 * Defines the shapes the service reads and writes on the wire. There are request objects sent by
 * the app, row-level models filled from query results, and responses that wrap those models. Every
 * response derives from ResponseBase, so it carries Error and Status beside a Data member that
 * holds one model or a sequence. A member with a Name in its DataMember attribute travels under
 * that name, so renaming the property keeps the contract, but changing the Name breaks clients. A
 * member without a Name travels under its property name exactly as spelled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Dispatcher;
using WcfTalvaZa.Requests;
 
namespace WcfTalvaZa
{
    /// <summary>
    /// Gathers what one reservation notice needs: the diner's name and email, the restaurant's name
    /// and location, the table, notes, date and time as strings, the party size, and a single dish
    /// with its quantity. The restaurant name travels as RestaurantName, although the property is
    /// DESCRIPTION.
    /// </summary>
    [DataContract()]
    public class EmailDataOrder
    {
        [DataMember(Name = "NomeUtente")]
        public string NAME { get; set; }
        [DataMember(Name = "Email")]
        public string EMAIL { get; set; }
        [DataMember(Name = "RestaurantName")]
        public string DESCRIPTION { get; set; }
        [DataMember(Name = "City")]
        public string CITY { get; set; }
        [DataMember(Name = "Country")]
        public string COUNTRY { get; set; }
        [DataMember(Name = "Tavolo")]
        public string TAVOLO { get; set; }
        [DataMember(Name = "Note")]
        public string NOTE { get; set; }
        [DataMember(Name = "Data")]
        public string DATE_RESERVATION { get; set; }
        [DataMember(Name = "Ora")]
        public string TIME_RESERVATION { get; set; }
        [DataMember(Name = "Persone")]
        public int PERSON_NUMBER { get; set; }
        [DataMember(Name = "Food")]
        public string FOOD{ get; set; }
        [DataMember(Name = "Quantita")]
        public int NUMBER{ get; set; }
    }

    /// <summary>
    /// Body that carries only the email address of the account whose password is to be reset.
    /// ResetPasswordRequest derives from it without adding members.
    /// </summary>
    [DataContract()]
    public class ResetPasswordModel
    {
        [DataMember(Name = "Email")]
        public string Email { get; set; }

       
    }

    /// <summary>
    /// Identifies a reservation, its owning user and a free-text state. ReservationRequest reuses
    /// it unchanged.
    /// </summary>
    [DataContract()]
    public class ReservationModel
    {
        [DataMember(Name = "ReservationId")]
        public int ReservationID { get; set; }

        [DataMember(Name = "UserId")]
        public int UserID { get; set; }

        [DataMember(Name = "ReservationState")]
        public string ReservationState { get; set; }
    }

    /// <summary>
    /// Links one user to one restaurant as a favourite. The property ID is sent as FavouritesId.
    /// </summary>
    [DataContract()]
    public class FavouritesModel
    {
        [DataMember(Name = "FavouritesId")]
        public int ID { get; set; }

        [DataMember(Name = "UserId")]
        public int UserID { get; set; }

        [DataMember(Name = "RestaurantId")]
        public int RestaurantID { get; set; }
    }

    /// <summary>
    /// One dish within a category. Its description is exposed as DishDescription, not under the
    /// property name PlateDescription.
    /// </summary>
    [DataContract()]
    public class Dish
    {
        [DataMember(Name = "DishId")]
        public int DishId { get; set; }

        [DataMember(Name = "DishName")]
        public string DishName { get; set; }

        [DataMember(Name = "DishDescription")]
        public string PlateDescription { get; set; }

        [DataMember(Name = "IsActive")]
        public bool IsActive { get; set; }       
    }

    /// <summary>
    /// Top of the nested menu tree: a menu holds categories, and each category holds dishes. The
    /// category sequence is sent under the key MenuPlates, so clients must read categories from
    /// that key.
    /// </summary>
    [DataContract()]
    public class Menu
    {
        [DataMember(Name = "MenuId")]
        public int MenuId { get; set; }

        [DataMember(Name = "MenuName")]
        public string MenuName { get; set; }

        [DataMember(Name = "MenuNote")]
        public string MenuNote { get; set; }

        [DataMember(Name = "MenuPlates")]
        public IEnumerable<Category> Categories { get; set; }       
    }

    /// <summary>
    /// Groups the dishes under one category of a menu. Dishes may be any IEnumerable, and the
    /// serializer writes it out as a collection.
    /// </summary>
    [DataContract()]
    public class Category
    {
        [DataMember(Name = "CategoryId")]
        public int CategoryId { get; set; }

        [DataMember(Name = "CategoryName")]
        public string CategoryName { get; set; }

        [DataMember(Name = "Dishes")]
        public IEnumerable<Dish> Dishes { get; set; }
    }

    /// <summary>
    /// Flat form of one menu line, with the menu, category, dish and restaurant identifiers side by
    /// side. Members take their property names on the wire, including FOOD_DESCIPTION as spelled.
    /// </summary>
    [DataContract()]
    public class MenuModel
    {
        [DataMember()]
        public string CATEGORY { get; set; }
        [DataMember()]
        public int CATEGORY_ID { get; set; }
        [DataMember()]
        public string FOOD_DESCIPTION { get; set; }
        [DataMember()]
        public int FOOD_ID { get; set; }
        [DataMember()]
        public bool IsActive { get; set; }
        [DataMember()]
        public int MenuID { get; set; }
        [DataMember()]
        public string MenuName { get; set; }
        [DataMember()]
        public string MenuNote { get; set; }
        [DataMember()]
        public string PIATTO { get; set; }
        [DataMember()]
        public int RESTAURANT_ID { get; set; }
    }

    /// <summary>
    /// One ordered dish and its quantity, sent as Piatto and Quantita.
    /// </summary>
    [DataContract()]
    public class OrderDetailModel
    {
        [DataMember(Name = "Piatto")]
        public string DESCRIPTION { get; set; }

        [DataMember(Name = "Quantita")]
        public int NUMBER { get; set; }       
    }

    /// <summary>
    /// Full view of a reservation, combined with its restaurant and diner details. Dates and times
    /// are strings, so no format is enforced here. The table number uses the lower-case key tavolo,
    /// and serializers match names case-sensitively, so clients must send it exactly that way.
    /// </summary>
    [DataContract()]
    public class OrderModel
    {
        [DataMember(Name = "Restaurant")]
        public string RESTAURANT { get; set; }

        [DataMember(Name = "CreationDate")]
        public string DATE_CREATION { get; set; }

        [DataMember(Name = "PersonNumber")]
        public int PERSON_NUMBER { get; set; }

        [DataMember(Name = "ReservationId")]
        public int RESERVATION_ID { get; set; }

        [DataMember(Name = "UserId")]
        public int USER_ID { get; set; }

        [DataMember(Name = "RestaurantId")]
        public int RESTAURANT_ID { get; set; }

        [DataMember(Name = "tavolo")]
        public string TAVOLO { get; set; }

        [DataMember(Name = "ReservationTime")]
        public string TIME_RESERVATION { get; set; }

        [DataMember(Name = "ReservationDate")]
        public string DATE_RESERVATION { get; set; }

        [DataMember(Name = "ReservationState")]
        public string RESERVATION_STATE { get; set; }

        [DataMember(Name = "Note")]
        public string NOTE { get; set; }

        [DataMember(Name = "City")]
        public string CITY { get; set; }

        [DataMember(Name = "Country")]
        public string COUNTRY { get; set; }

        [DataMember(Name = "Address")]
        public string ADDRESS { get; set; }

        [DataMember(Name = "NomeUtente")]
        public string NAME { get; set; }

        [DataMember(Name = "TelefonoUtente")]
        public string PHONE { get; set; }

        [DataMember(Name = "EmailUtente")]
        public string EMAIL { get; set; }
    }   

    /// <summary>
    /// Body of a dish order. It says who orders, for which restaurant and menu, when, at which
    /// table and for how many people, and lists the dishes. The date member travels as
    /// ResevationDate because no Name overrides the property name.
    /// </summary>
    [DataContract()]
    public class OrderRequest
    {
        [DataMember()]
        public string Note { get; set; }

        [DataMember()]
        public string NomeUtente { get; set; }
    
        [DataMember()]
        public int NumberPeople { get; set; }
    
        [DataMember()]
        public int MenuId { get; set; }
 
        [DataMember()]
        public IEnumerable<ReservationPlate> ReservationPlates { get; set; }
    
        [DataMember()]
        public string ReservationTime { get; set; }
    
        [DataMember()]
        public string Table { get; set; }
    
        [DataMember()]
        public string ResevationDate { get; set; }
    
        [DataMember()]
        public int RestaurantId { get; set; }
   
        [DataMember()]
        public int UserId { get; set; }

        [DataMember()]
        public string NomeRistorante { get; set; }

        [DataMember()]
        public string IndirizzoRistorante { get; set; }

    }

    /// <summary>
    /// One dish line within an order: the dish identifier, how many portions, and the dish name.
    /// </summary>
    [DataContract()]
    public class ReservationPlate
    {
        [DataMember()]
        public int DishId { get; set; }

        [DataMember()]
        public int Number { get; set; }

        [DataMember()]
        public string DishName { get; set; }
        
    }

    /// <summary>
    /// Request body that names only the user.
    /// </summary>
    [DataContract()]
    public class RestaurantDataRequest
    {
        [DataMember()]
        public int UserId { get; set; }       
    }

    /// <summary>
    /// Asks for a single restaurant by its identifier.
    /// </summary>
    [DataContract()]
    public class RestaurantRequest
    {
        [DataMember()]
        public int RestaurantId { get; set; }
    }

    /// <summary>
    /// Filters restaurants by city and type, and carries the requesting user's identifier
    /// alongside.
    /// </summary>
    [DataContract()]
    public class RestaurantsByCityRequest
    {
        [DataMember()]
        public string City { get; set; }

        [DataMember()]
        public int UserId { get; set; }

        [DataMember()]
        public string Type { get; set; }
    }

    /// <summary>
    /// Carries only a user identifier, under the member name UserId.
    /// </summary>
    [DataContract()]
    public class UserIDRequest
    {
        [DataMember()]
        public int UserId { get; set; }
    }

    /// <summary>
    /// Report of a venue not yet listed. It holds the venue's name, city and address, the business
    /// name, and the full name and user identifier of the person reporting it.
    /// </summary>
    [DataContract()]
    public class SegnalaLocaliRequest
    {
        [DataMember()]
        public string NomeLocale { get; set; }
        [DataMember()]
        public string CittaLocale { get; set; }
        [DataMember()]
        public string IndirizzoLocale { get; set; }
        [DataMember()]
        public string Azienda { get; set; }
        [DataMember()]
        public string NomeCognome { get; set; }
        [DataMember()]
        public int UserId { get; set; }
    }

    /// <summary>
    /// Common envelope for every response. DataContractSerializer writes base-class members before
    /// derived ones, so Error and Status always come ahead of Data in each subclass.
    /// </summary>
    [DataContract()]
    public class ResponseBase
    {
        [DataMember()]
        public string Error { get; set; }

        [DataMember()]
        public int Status { get; set; } 
    }
   
    [DataContract()]
    public class OrderDetailRequest
    {
        [DataMember()]
        public int ReservationId { get; set; }
    }

    /// <summary>
    /// Returns one nested Menu tree as Data.
    /// </summary>
    [DataContract()]
    public class MenuResponse : ResponseBase
    {
        [DataMember()]
        public Menu Data { get; set; }
    }

    /// <summary>
    /// Wraps a sequence of OrderModel rows as Data.
    /// </summary>
    [DataContract()]
    public class OrderListResponse : ResponseBase
    {
        [DataMember()]
        public IEnumerable<OrderModel> Data { get; set; }
    }

    /// <summary>
    /// Wraps the dish lines of one order as Data.
    /// </summary>
    [DataContract()]
    public class OrderDetailResponse : ResponseBase
    {
        [DataMember()]
        public IEnumerable<OrderDetailModel> Data { get; set; }
    }

    /// <summary>
    /// Wraps a single OrderModel as Data.
    /// </summary>
    [DataContract()]
    public class OrderResponse : ResponseBase
    {
        [DataMember()]
        public OrderModel Data { get; set; }
    }

    /// <summary>
    /// Wraps a sequence of RestaurantModel rows as Data.
    /// </summary>
    [DataContract()]
    public class RestaurantFavouritesResponse : ResponseBase
    {
        [DataMember()]
        public IEnumerable<RestaurantModel> Data { get; set; }
    }

    /// <summary>
    /// Wraps a single RestaurantModel as Data.
    /// </summary>
    [DataContract()]
    public class RestaurantResponse : ResponseBase
    {
        [DataMember()]
        public RestaurantModel Data { get; set; }
    }

    /// <summary>
    /// One restaurant with its contact, location, menu and service details. Several wire names are
    /// fixed and must be matched as written: Cusinies, ImgePath, FAV_ID, and UserID for the
    /// property USEDID. Coordinates and the favourite and user identifiers are strings, while
    /// IsFavourite is a bool.
    /// </summary>
    [DataContract()]
    public class RestaurantModel
    {
        [DataMember(Name = "Address")]
        public string ADDRESS { get; set; }

        [DataMember(Name = "City")]
        public string CITY { get; set; }

        [DataMember(Name = "Country")]
        public string COUNTRY { get; set; }

        [DataMember(Name = "Cusinies")]
        public string CUSINIES { get; set; }

        [DataMember(Name = "Description")]
        public string DESCRIPTION { get; set; }

        [DataMember(Name = "Email")]
        public string EMAIL { get; set; }

        [DataMember(Name = "Highlights")]
        public string HIGHLIGHTS { get; set; }

        [DataMember(Name = "IsFavourite")]
        public bool IsFavourite { get; set; }      

        [DataMember(Name = "FirstMenu")]
        public string MENU1 { get; set; }

        [DataMember(Name = "SecondMenu")]
        public string MENU2 { get; set; }

        [DataMember(Name = "Mobile")]
        public string MOBILE { get; set; }

        [DataMember(Name = "OpeningHours")]
        public string OPENINGHOURS { get; set; }

        [DataMember(Name = "Phone")]
        public string PHONE { get; set; }

        [DataMember(Name = "RestaurantId")]
        public int RESTAURANT_ID { get; set; }

        [DataMember(Name = "RestaurantName")]
        public string TITLE { get; set; }

        [DataMember(Name = "ImgePath")]
        public string IMAGE_PATH { get; set; }

        [DataMember(Name = "LATITUDINE")]
        public string LATITUDINE { get; set; }

        [DataMember(Name = "LONGITUDINE")]
        public string LONGITUDINE { get; set; }

        [DataMember(Name = "FAV_ID")]
        public string FAVOURITEID { get; set; }

        [DataMember(Name = "UserID")]
        public string USEDID { get; set; }

        [DataMember(Name = "SERVIZI")]
        public string SERVIZI { get; set; }
    }

    /// <summary>
    /// Account data for one user. CREATED_ON is a DateTime, so it is written in the serializer's
    /// date format, while LAST_LOGIN is a plain string.
    /// </summary>
    [DataContract()]
    public class UserModel
    {
        [DataMember(Name = "Country")]
        public string COUNTRY { get; set; }

        [DataMember(Name = "CreatedOn")]
        public DateTime CREATED_ON { get; set; }

        [DataMember(Name = "Description")]
        public string DESCRIPTION { get; set; }

        [DataMember(Name = "Email")]
        public string EMAIL { get; set; }

        [DataMember(Name = "LastLogin")]
        public string LAST_LOGIN { get; set; }

        [DataMember(Name = "Name")]
        public string NAME { get; set; }

        [DataMember(Name = "Password")]
        public string PASSWORD { get; set; }

        [DataMember(Name = "Phone")]
        public string PHONE { get; set; }

        [DataMember(Name = "UserId")]
        public int USER_ID { get; set; }
    }

    /// <summary>
    /// Credentials or a user identifier sent by the app. All three members use their property names
    /// on the wire.
    /// </summary>
    [DataContract()]
    public class UserRequest
    {
        [DataMember()]
        public string Email { get; set; }

        [DataMember()]
        public string Password { get; set; }

        [DataMember()]
        public int UserId { get; set; }
    }
    

}
