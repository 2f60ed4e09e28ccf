/*
 * The service contract of TalvaZa: each operation is POSTed as JSON to TalvaZa.svc/<its name>,
 * with the request object as the bare body, and answers with its response object as JSON.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using WcfTalvaZa.Requests;

namespace WcfTalvaZa
{
    /// <summary>
    /// Every operation below is a POST whose UriTemplate is one literal segment equal to the method
    /// name, so clients bind to the URL path: renaming a method alone leaves its route unchanged,
    /// while editing a UriTemplate moves that endpoint for every existing client.
    /// </summary>
    [ServiceContract]
    public interface ITalvaZa
    {
        /// <summary>
        /// Login, BackgroundLogin and LoginRestoratore accept the same UserRequest body and return
        /// UserResponse, so a client chooses the kind of login only by the path it posts to;
        /// nothing in the body tells them apart.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Login", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        UserResponse Login(UserRequest userInput);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "BackgroundLogin", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        UserResponse BackgroundLogin(UserRequest userInput);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LoginRestoratore", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        UserResponse LoginRestoratore(UserRequest userInput);

        /// <summary>
        /// Signup and UpdatePorfile both take a whole UserModel rather than a request type, and the
        /// route keeps the spelling UpdatePorfile, which clients must post to exactly as written.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Signup", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        UserResponse Signup(UserModel user);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UpdatePorfile", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        UserResponse UpdatePorfile(UserModel user);

        /// <summary>
        /// Operations declared to return ResponseBase carry no payload type of their own; these are
        /// ResetPassword, both favourites changes, UpdateMenuRistoratore, Updatereservation and
        /// SegnalaLocale.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ResetPassword", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        ResponseBase ResetPassword(ResetPasswordRequest resetPasswordRequest);

        /// <summary>
        /// AddToFavorites and RemoveFavourite read the same FavouritesRequest, so a change to that
        /// type affects both routes; the two route names are spelled differently, Favorites against
        /// Favourite, and each must be posted to as written.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddToFavorites", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        ResponseBase AddToFavorites(FavouritesRequest favouriteRequest);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "RemoveFavourite", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        ResponseBase RemoveFavourite(FavouritesRequest favouriteRequest);

        /// <summary>
        /// FavouritesList is keyed by UserRequest, the body type the login routes use, not by the
        /// UserIDRequest that the two order lists take.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "FavouritesList", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        RestaurantFavouritesResponse FavouritesList(UserRequest userRequest);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "RestaurantList", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        RestaurantsResponse RestaurantList(RestaurantsByCityRequest restaurantsRequest);

        /// <summary>
        /// RestaurantDetail, GetMenu and GetMenuRistoratore all take RestaurantRequest, while
        /// RestaurantData takes its own RestaurantDataRequest even though it returns the same
        /// RestaurantResponse as RestaurantDetail.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "RestaurantDetail", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        RestaurantResponse RestaurantDetail(RestaurantRequest restaurantInput);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "RestaurantData", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        RestaurantResponse RestaurantData(RestaurantDataRequest restaurantInput);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetMenu", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        MenuResponse GetMenu(RestaurantRequest restaurantRequest);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetMenuRistoratore", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        MenuResponse GetMenuRistoratore(RestaurantRequest restaurantRequest);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UpdateMenuRistoratore", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        ResponseBase UpdateMenuRistoratore(MenuRistoratoreRequest menuRistoratoreRequest);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Order", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        OrderResponse Order(OrderRequest order);

        /// <summary>
        /// GetUserOrders and GetRestoratoreOrders share UserIDRequest and OrderListResponse, so on
        /// the wire the two differ only in their path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetUserOrders", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        OrderListResponse GetUserOrders(UserIDRequest userRequest);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetRestoratoreOrders", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        OrderListResponse GetRestoratoreOrders(UserIDRequest userRequest);

        /// <summary>
        /// OrderDetail takes its own OrderDetailRequest rather than the OrderRequest that Order
        /// accepts, so either body type can change without touching the other route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "OrderDetail", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        OrderDetailResponse OrderDetail(OrderDetailRequest order);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Updatereservation", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        ResponseBase Updatereservation(ReservationRequest reservationRequest);

        /// <summary>
        /// With BodyStyle Bare, the single parameter is the whole JSON body, so its C# name never
        /// appears on the wire and can be renamed freely; WCF rejects a second body parameter under
        /// Bare, and switching to the Wrapped style would change the JSON every client sends.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SegnalaLocale", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        ResponseBase SegnalaLocale(SegnalaLocaliRequest locale);
    }
}
