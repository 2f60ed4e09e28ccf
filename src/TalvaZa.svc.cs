/*
 * Runs a WCF service over a SQL Server database for restaurant listings, favourites, user
 * accounts, reservations with ordered dishes, and menus, and sends HTML notification emails. Most
 * operations build an exec statement with positional @p0, @p1… placeholders and pass it to
 * ReadData or ReadDataNew. Those helpers open a fresh connection for each call, bind the values
 * through AddParameters, and map reader rows to models with the static AutoMapper maps registered
 * in the constructor. Signup, Order and UpdatePorfile instead build stored-procedure commands with
 * named, typed parameters, and Signup and Order also read output parameters. Every operation
 * returns a response object, and a null from the readers is reported as an error status.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Activation;
using AutoMapper;
using Newtonsoft.Json;
using WcfTalvaZa.Requests;
using WcfTalvaZa.Responses;
using WcfTalvaZa.Utils;

namespace WcfTalvaZa
{
    /// <summary>
    /// Required compatibility mode means the host must run WCF with ASP.NET compatibility enabled;
    /// otherwise the service fails to activate.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class TalvaZa : ITalvaZa
    {
        /// <summary>
        /// Read once per service instance from the DBConnection entry in the configuration file. If
        /// that entry is missing, the indexer returns null and constructing the service throws a
        /// NullReferenceException.
        /// </summary>
        public string connectionString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;

        /// <summary>
        /// Registers a map from IDataReader to each model, and to several IEnumerable of models, on
        /// AutoMapper's static Mapper. Because Mapper is static, the maps are global and are
        /// registered again each time an instance is created. They must exist before any ReadData
        /// or ReadDataNew call maps a reader.
        /// </summary>
        public TalvaZa()
        {
            Mapper.CreateMap<System.Data.IDataReader, RestaurantModel>();
            Mapper.CreateMap<System.Data.IDataReader, IEnumerable<RestaurantModel>>();
            Mapper.CreateMap<System.Data.IDataReader, OrderModel>();
            Mapper.CreateMap<System.Data.IDataReader, UserModel>();
            Mapper.CreateMap<System.Data.IDataReader, OrderDetailModel>();
            Mapper.CreateMap<System.Data.IDataReader, IEnumerable<FavouritesModel>>();
            Mapper.CreateMap<System.Data.IDataReader, ReservationModel>();
            Mapper.CreateMap<System.Data.IDataReader, IEnumerable<ReservationModel>>();
            Mapper.CreateMap<System.Data.IDataReader, ResetPasswordModel>();
            Mapper.CreateMap<System.Data.IDataReader, IEnumerable<ResetPasswordModel>>();
            Mapper.CreateMap<System.Data.IDataReader, MenuModel>();
            Mapper.CreateMap<System.Data.IDataReader, MenuRistoratoreRequest>();
            Mapper.CreateMap<System.Data.IDataReader, EmailDataOrder>();
            Mapper.CreateMap<System.Data.IDataReader, IEnumerable<EmailDataOrder>>();

            // Throws if the registered maps fail AutoMapper's validation, so a model that no
            // longer lines up with its map surfaces when the service instance is built, not at the
            // first query.
            Mapper.AssertConfigurationIsValid();
        }

        public T InsertData<T>(string query) where T : new()
        {
            return default(T);
        }

        /// <summary>
        /// Convenience overload for queries without placeholders: the empty array makes
        /// AddParameters add nothing.
        /// </summary>
        public T ReadData<T>(string query) where T : new()
        {
            return this.ReadData<T>(query, new object[0]);
        }

        /// <summary>
        /// Runs the query and maps the reader to T. Callers use it mostly with list types and for
        /// commands whose result they ignore. The variable dataList ends up holding only the value
        /// from the last Map call. Any exception, from opening the connection through mapping, is
        /// caught, and default(T) is returned. For the class types callers pass, that is null,
        /// which they report as a database error.
        /// </summary>
        private T ReadData<T>(string query, params object[] values) where T : new()
        {
            T dataList = default(T);
            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand(query, cn))
                    {
                        AddParameters(cmd, values);
                        SqlDataReader dr = cmd.ExecuteReader();
                        if (dr != null)
                        {
                            // Map runs once before the first Read and then again after each
                            // successful Read, and each call overwrites dataList. For example, a
                            // reader with two rows leads to three Map calls, and only the third
                            // result is returned.
                            do
                            {
                                dataList = Mapper.Map<System.Data.IDataReader, T>(dr);
                            } while (dr.Read());
                        }
                    }
                    cn.Close();
                }
            }
            catch (Exception)
            {
                // Swallowing the exception here is what lets callers treat a null result as their
                // only failure signal.
                dataList = default(T);
            }

            return dataList;
        }

        public T ReadDataNew<T>(string query) where T : new()
        {
            return this.ReadDataNew<T>(query, new object[0]);
        }

        /// <summary>
        /// Single-row variant used for user and restaurant lookups. Map runs only after a
        /// successful Read, so zero rows leave dataList as default(T), which is null for model
        /// classes. With several rows, each row overwrites the previous one and the last row wins.
        /// For example, three rows mean three Map calls, and the third row's model is returned.
        /// Exceptions are caught and also yield default(T).
        /// </summary>
        private T ReadDataNew<T>(string query, params object[] values) where T : new()
        {
            T dataList = default(T);
            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand(query, cn))
                    {
                        AddParameters(cmd, values);
                        SqlDataReader dr = cmd.ExecuteReader();
                        if (dr != null)
                        {
                            while(dr.Read())
                            {
                                dataList = Mapper.Map<System.Data.IDataReader, T>(dr);
                            }
                        }
                    }
                    cn.Close();
                }
            }
            catch (Exception)
            {
                dataList = default(T);
            }

            return dataList;
        }

        private static void AddParameters(SqlCommand cmd, object[] values)
        {
            if (values == null)
            {
                return;
            }
            for (int i = 0; i < values.Length; i++)
            {
                // AddWithValue infers the SQL type from each value's .NET type. Null is replaced
                // with DBNull.Value because ADO.NET does not send a null Value as a parameter
                // value.
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
        }

        /// <summary>
        /// Checks that email and password are present, then looks the user up through the LoginUser
        /// procedure. The first returned row becomes Data; no row, or a swallowed exception, gives
        /// the wrong-credentials message. Login runs the same steps with the same procedure.
        /// </summary>
        public UserResponse BackgroundLogin(UserRequest userInput)
        {
            UserResponse loginResult = new UserResponse();

            if (userInput == null || string.IsNullOrEmpty(userInput.Email) || string.IsNullOrEmpty(userInput.Password))
            {
                loginResult.Status = (int)Status.Error;
                loginResult.Error = Error.NoInputData.ToString();
            }
            else
            {
                // Email binds to @p0 and password to @p1, in the order they are passed to
                // ReadDataNew.
                string query = "exec LoginUser @p0, @p1";
                UserModel user = this.ReadDataNew<UserModel>(query, userInput.Email, userInput.Password);
                if (user != null)
                {
                    loginResult.Status = (int)Status.OK;
                    loginResult.Error = string.Empty;
                    loginResult.Data = user;
                }
                else
                {
                    loginResult.Status = (int)Status.Error;
                    loginResult.Error = "Email o Password errati";
                }
            }
            return loginResult;
        }

        public ResponseBase AddToFavorites(FavouritesRequest favouriteRequest)
        {
            ResponseBase favouriteResult = new ResponseBase();
            string query = "exec AddToFavourites @p0, @p1";
            this.ReadData<object>(query, favouriteRequest.UserID, favouriteRequest.RestaurantID);
            // Status and Error are never set, so the caller always gets ResponseBase's default
            // values, whether the procedure succeeded or its exception was swallowed.
            return favouriteResult;
        }

        /// <summary>
        /// Mirrors AddToFavorites with the RemoveFavourite procedure, the same parameter order and
        /// the same unset response fields.
        /// </summary>
        public ResponseBase RemoveFavourite(FavouritesRequest favouriteRequest)
        {
            ResponseBase favouriteResult = new ResponseBase();
            string query = "exec RemoveFavourite @p0, @p1";
            this.ReadData<object>(query, favouriteRequest.UserID, favouriteRequest.RestaurantID);
            return favouriteResult;
        }

        /// <summary>
        /// Lists a user's favourite restaurants through GetFavourites. userRequest is dereferenced
        /// directly, so a null request throws before any query runs.
        /// </summary>
        public RestaurantFavouritesResponse FavouritesList(UserRequest userRequest)
        {
            RestaurantFavouritesResponse restResponse = new RestaurantFavouritesResponse();
            string query = "exec GetFavourites @p0";
            // A null list means ReadData caught an exception and is reported as a generic Error.
            var data = this.ReadData<List<RestaurantModel>>(query, userRequest.UserId);
            if (data != null)
            {
                restResponse.Status = (int)Status.OK;
                restResponse.Error = string.Empty;
                restResponse.Data = data;
            }
            else
            {
                restResponse.Status = (int)Status.Error;
                restResponse.Error = Error.Error.ToString();
            }
            return restResponse;
        }

        /// <summary>
        /// Same validation, LoginUser query and messages as BackgroundLogin.
        /// </summary>
        public UserResponse Login(UserRequest userInput)
        {
            UserResponse loginResult = new UserResponse();
            
            if (userInput == null || string.IsNullOrEmpty(userInput.Email) || string.IsNullOrEmpty(userInput.Password))
            {
                loginResult.Status = (int) Status.Error;
                loginResult.Error = Error.NoInputData.ToString();
            }
            else
            {
                string query = "exec LoginUser @p0, @p1";
                UserModel user = this.ReadDataNew<UserModel>(query, userInput.Email, userInput.Password);
                if (user != null)
                {
                    loginResult.Status = (int)Status.OK;
                    loginResult.Error = string.Empty;
                    loginResult.Data = user;
                }
                else
                {
                    loginResult.Status = (int)Status.Error;
                    loginResult.Error = "Email o Password errati";
                }
            }
            return loginResult;
        }

        /// <summary>
        /// Follows the Login steps but calls the LoginRestoratore procedure, which returns the
        /// restaurant-side account in the same UserModel shape.
        /// </summary>
        public UserResponse LoginRestoratore(UserRequest userInput)
        {
            UserResponse loginResult = new UserResponse();

            if (userInput == null || string.IsNullOrEmpty(userInput.Email) || string.IsNullOrEmpty(userInput.Password))
            {
                loginResult.Status = (int)Status.Error;
                loginResult.Error = Error.NoInputData.ToString();
            }
            else
            {
                // Same positional order as the user login: email as @p0 and password as @p1.
                string query = "exec LoginRestoratore @p0, @p1";
                UserModel user = this.ReadDataNew<UserModel>(query, userInput.Email, userInput.Password);
                if (user != null)
                {
                    loginResult.Status = (int)Status.OK;
                    loginResult.Error = string.Empty;
                    loginResult.Data = user;
                }
                else
                {
                    loginResult.Status = (int)Status.Error;
                    loginResult.Error = "Email o Password errati";
                }
            }
            return loginResult;
        }

        public RestaurantResponse RestaurantDetail(RestaurantRequest restaurantInput)
        {
            // Builds one row per joined menu for a restaurant. The CASE turns the numeric
            // HIGHLIGHTS code 1–7 into a venue-type label aliased CUSINIES, and any other value
            // falls to the last label. The stored CUSINIES column comes back as DESCRIPTION, and
            // the menu's DESCRIPTION and NOTE come back as FAV_ID and UserID. IMAGE_PATH joins a
            // base path with USER_ID, RESTAURANT_ID and MENU1. Because every join is an INNER
            // JOIN, a restaurant with no matching Comuni, Province or MENU row returns no rows.
            string query =
                @"SELECT R.ADDED_ON,R.ADDRESS,C.Nome AS CITY,R.CODFIS, P.Nome AS COUNTRY, 
  CASE R.HIGHLIGHTS
    WHEN 1 THEN 'Ristorante'
    WHEN 2 THEN 'Trattoria' 
    WHEN 3 THEN 'Pizzeria' 
    WHEN 4 THEN 'BAR' 
    WHEN 5 THEN 'Agriturismo' 
    WHEN 6 THEN 'WineBAR' 
    WHEN 7 THEN 'Altro' 
    ELSE 'Altro'
  END AS CUSINIES
,R.SERVIZI, R.CUSINIES AS DESCRIPTION,R.EMAIL,R.HIGHLIGHTS, R.ID_COMUNE, R.ID_PROVINCIA,
R.ID_REGIONE,R.IsActive,R.LATITUDINE,R.LONGITUDINE,R.MENU1,R.MENU2,R.MENU2,R.MOBILE,R.OPENINGHOURS,R.PHONE,R.RESTAURANT_ID,
R.SEARCHTEXT,R.TITLE,R.USER_ID,M.DESCRIPTION AS FAV_ID, M.NOTE AS UserID, 'http://menu-images.example/talvaza/Menu/' + CAST(R.USER_ID AS varchar(20)) +'/'+ CAST(R.RESTAURANT_ID AS varchar(20))+'/'+R.MENU1 AS IMAGE_PATH
FROM 
  Restaurant R
INNER JOIN 
      Comuni C
ON R.ID_COMUNE = C.IDComune  
  INNER JOIN 
  Province P
ON R.ID_PROVINCIA = P.IDProvincia
INNER JOIN MENU M ON R.RESTAURANT_ID = M.RESTAURANT_ID
WHERE R.RESTAURANT_ID = @p0";

            RestaurantResponse restForReturn = new RestaurantResponse();
            // ReadDataNew keeps the last row, so when the restaurant has several MENU rows the
            // model carries the last menu's values.
            var restaurant = this.ReadDataNew<RestaurantModel>(query, restaurantInput.RestaurantId);
            if (restaurant != null)
            {
                restForReturn.Status = (int)Status.OK;
                restForReturn.Error = string.Empty;
                restForReturn.Data = restaurant;
            }
            else
            {
                restForReturn.Status = (int)Status.Error;
                // An empty result, such as a restaurant missing one of the joined rows, also ends
                // here and is reported as a connection failure.
                restForReturn.Error = Error.ConnectionToDBFaild.ToString();
            }
            return restForReturn;
        }

        /// <summary>
        /// Uses the same SELECT as RestaurantDetail but filters on R.USER_ID, so it finds the
        /// restaurant owned by a given user. With several matching rows, the last row wins.
        /// </summary>
        public RestaurantResponse RestaurantData(RestaurantDataRequest restaurantInput)
        {
            string query =
                @"SELECT R.ADDED_ON,R.ADDRESS,C.Nome AS CITY,R.CODFIS, P.Nome AS COUNTRY, 
  CASE R.HIGHLIGHTS
    WHEN 1 THEN 'Ristorante'
    WHEN 2 THEN 'Trattoria' 
    WHEN 3 THEN 'Pizzeria' 
    WHEN 4 THEN 'BAR' 
    WHEN 5 THEN 'Agriturismo' 
    WHEN 6 THEN 'WineBAR' 
    WHEN 7 THEN 'Altro' 
    ELSE 'Altro'
  END AS CUSINIES
,R.SERVIZI, R.CUSINIES AS DESCRIPTION,R.EMAIL,R.HIGHLIGHTS, R.ID_COMUNE, R.ID_PROVINCIA,
R.ID_REGIONE,R.IsActive,R.LATITUDINE,R.LONGITUDINE,R.MENU1,R.MENU2,R.MENU2,R.MOBILE,R.OPENINGHOURS,R.PHONE,R.RESTAURANT_ID,
R.SEARCHTEXT,R.TITLE,R.USER_ID,M.DESCRIPTION AS FAV_ID, M.NOTE AS UserID, 'http://menu-images.example/talvaza/Menu/' + CAST(R.USER_ID AS varchar(20)) +'/'+ CAST(R.RESTAURANT_ID AS varchar(20))+'/'+R.MENU1 AS IMAGE_PATH
FROM 
  Restaurant R
INNER JOIN 
      Comuni C
ON R.ID_COMUNE = C.IDComune  
  INNER JOIN 
  Province P
ON R.ID_PROVINCIA = P.IDProvincia
INNER JOIN MENU M ON R.RESTAURANT_ID = M.RESTAURANT_ID
WHERE R.USER_ID = @p0";

            RestaurantResponse restForReturn = new RestaurantResponse();
            var restaurant = this.ReadDataNew<RestaurantModel>(query, restaurantInput.UserId);
            if (restaurant != null)
            {
                restForReturn.Status = (int)Status.OK;
                restForReturn.Error = string.Empty;
                restForReturn.Data = restaurant;
            }
            else
            {
                restForReturn.Status = (int)Status.Error;
                restForReturn.Error = Error.ConnectionToDBFaild.ToString();
            }
            return restForReturn;
        }
        /// <summary>
        /// Lists restaurants through GetRestaurants, using the user id, city and a numeric type.
        /// </summary>
        public RestaurantsResponse RestaurantList(RestaurantsByCityRequest restaurantsRequest)
        {
            RestaurantsResponse restaurants = new RestaurantsResponse();
            string query = string.Empty;
            object[] queryValues = new object[0];
            int type;
            // Type arrives as a string and must parse as an int. For example, "3" gives type 3,
            // while null, "" or "abc" return NoInputData without touching the database.
            if (restaurantsRequest != null && int.TryParse(restaurantsRequest.Type, out type))
            {
                query = "exec GetRestaurants @p0, @p1, @p2";
                // The order here fixes the binding: user id as @p0, city as @p1 and type as @p2,
                // matching the exec text.
                queryValues = new object[] { restaurantsRequest.UserId, restaurantsRequest.City, type };
            }
            else
            {
                restaurants.Status = (int)Status.Error;
                restaurants.Error = Error.NoInputData.ToString();
                return restaurants;
            }


            var returnData = this.ReadData<List<RestaurantModel>>(query, queryValues);
            // Status starts as OK and is overwritten only when the read failed.
            restaurants.Status = (int)Status.OK;
            restaurants.Error = string.Empty;
            if (returnData == null)
            {
                restaurants.Status = (int)Status.Error;
                restaurants.Error = Error.ConnectionToDBFaild.ToString();
            }
            // Data is assigned even when it is null, so an error response carries a null list.
            restaurants.Data = returnData;
            return restaurants;
        }


        /// <summary>
        /// Creates an account through the CreateUser procedure. On success, it reloads the stored
        /// user with the submitted credentials. A null user returns NoInputData. Unlike the
        /// ReadData helpers, this method catches no exceptions, so database errors propagate to
        /// WCF.
        /// </summary>
        public UserResponse Signup(UserModel user)
        {
            UserResponse signupResult = new UserResponse();
            if (user != null)
            {
                bool created = false;
                bool emailAlreadyUsed = false;
                // The connection is not opened until every parameter has been added.
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("CreateUser", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter cParam = new SqlParameter("@Country", System.Data.SqlDbType.VarChar);
                        // Each null string property is sent as an empty string, because a
                        // parameter with a null Value would not be sent.
                        cParam.Value = user.COUNTRY == null? string.Empty : user.COUNTRY;
                        cmd.Parameters.Add(cParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter dParam = new SqlParameter("@Description", System.Data.SqlDbType.VarChar);
                        dParam.Value = user.DESCRIPTION == null ? string.Empty : user.DESCRIPTION;
                        cmd.Parameters.Add(dParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter eParam = new SqlParameter("@Email", System.Data.SqlDbType.VarChar);
                        eParam.Value = user.EMAIL == null ? string.Empty : user.EMAIL;
                        cmd.Parameters.Add(eParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter nParam = new SqlParameter("@Name", System.Data.SqlDbType.VarChar);
                        nParam.Value = user.NAME == null ? string.Empty : user.NAME;
                        cmd.Parameters.Add(nParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter pParam = new SqlParameter("@Password", System.Data.SqlDbType.VarChar);
                        pParam.Value = user.PASSWORD == null ? string.Empty : user.PASSWORD;
                        cmd.Parameters.Add(pParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter phParam = new SqlParameter("@Phone", System.Data.SqlDbType.VarChar);
                        phParam.Value = user.PHONE == null ? string.Empty : user.PHONE;
                        cmd.Parameters.Add(phParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        // @Created and @EmailAlreadyUsed are output bits that CreateUser sets.
                        // Their names must match the procedure's parameters exactly, because they
                        // are read back by name.
                        SqlParameter pCreated = new SqlParameter("@Created", System.Data.SqlDbType.Bit);
                        pCreated.Value = false;
                        pCreated.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(pCreated);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter pEmailAlreadyUsed = new SqlParameter("@EmailAlreadyUsed", System.Data.SqlDbType.Bit);
                        pEmailAlreadyUsed.Value = false;
                        pEmailAlreadyUsed.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(pEmailAlreadyUsed);

                        // ExecuteReader runs the procedure; its reader is not read, and closing
                        // the connection also closes it.
                        cn.Open();
                        cmd.ExecuteReader();
                        cn.Close();

                        // The outputs are read after cn.Close(). The (bool) casts throw
                        // InvalidCastException if the procedure leaves either output as DBNull.
                        created = (bool)cmd.Parameters["@Created"].Value;
                        emailAlreadyUsed = (bool)cmd.Parameters["@EmailAlreadyUsed"].Value;

                        if (created)
                        {
                            string queryLogin = "exec LoginUser @p0, @p1";
                            this.ReadData<UserModel>(queryLogin, user.EMAIL, user.PASSWORD);
                            // Loads the new account with the submitted email and password, so Data
                            // holds the database row, not the request. If this lookup returns
                            // null, Status is still OK and Data is null.
                            UserModel createdUser = this.ReadDataNew<UserModel>(queryLogin, user.EMAIL, user.PASSWORD);

                            signupResult.Status = (int)Status.OK;
                            signupResult.Error = string.Empty;
                            signupResult.Data = createdUser;
                        }
                        else if (emailAlreadyUsed)
                        {
                            // Created takes priority: the duplicate-email message appears only
                            // when the procedure reports the account was not created.
                            signupResult.Status = (int)Status.Error;
                            signupResult.Error = "Attenzione email già presente! Inserire nuova Email";
                        }
                        else
                        {
                            signupResult.Status = (int)Status.Error;
                            signupResult.Error = Error.Error.ToString();
                        }
                    }
                }
            }
            else
            {
                signupResult.Status = (int)Status.Error;
                signupResult.Error = Error.NoInputData.ToString();
            }
            return signupResult;
        }
        /// <summary>
        /// Saves a reservation through CreateOrder, then writes one CreateOrderDetail row per
        /// ordered plate. It then emails the same HTML summary to the user and to the restaurant,
        /// using the addresses the procedure returns. No exception is caught, so a failure at any
        /// step propagates to WCF.
        /// </summary>
        public OrderResponse Order(OrderRequest order)
        {
            string htmlText = "";
            string userEmail = "";
            string restEmail = "";
            string mailSubject = "";
            string detailOrder = "";
            
            

            OrderResponse orderResult = new OrderResponse();
            if (order != null)
            {
                int retValOrderId;
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("CreateOrder", cn))
                    {
                        
                        // Input parameters are named and typed to match CreateOrder. String fields
                        // that are null are sent as empty strings.
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter rParam = new SqlParameter("@RestaurantId", System.Data.SqlDbType.Int);
                        rParam.Value = order.RestaurantId;
                        cmd.Parameters.Add(rParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter uParam = new SqlParameter("@UserId", System.Data.SqlDbType.Int);
                        uParam.Value = order.UserId;
                        cmd.Parameters.Add(uParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter reParam = new SqlParameter("@ResevationDate", System.Data.SqlDbType.VarChar);
                        reParam.Value = order.ResevationDate == null ? string.Empty : order.ResevationDate;
                        cmd.Parameters.Add(reParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter ttParam = new SqlParameter("@ReservationTime", System.Data.SqlDbType.VarChar);
                        ttParam.Value = order.ReservationTime == null ? string.Empty : order.ReservationTime;
                        cmd.Parameters.Add(ttParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter nParam = new SqlParameter("@Note", System.Data.SqlDbType.VarChar);
                        nParam.Value = order.Note == null ? string.Empty : order.Note;
                        cmd.Parameters.Add(nParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter tParam = new SqlParameter("@Table", System.Data.SqlDbType.VarChar);
                        tParam.Value = order.Table == null ? string.Empty : order.Table;
                        cmd.Parameters.Add(tParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter pParam = new SqlParameter("@NumberPeople", System.Data.SqlDbType.Int);
                        pParam.Value = order.NumberPeople;
                        cmd.Parameters.Add(pParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter mParam = new SqlParameter("@MenuId", System.Data.SqlDbType.Int);
                        mParam.Value = order.MenuId;
                        cmd.Parameters.Add(mParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // @ReservationId, @UserMail and @RestMail are outputs. The two mail
                        // outputs are declared with size 500, which sets how many characters are
                        // returned.
                        SqlParameter rrParam = new SqlParameter("@ReservationId", System.Data.SqlDbType.Int);
                        rrParam.Value = int.MaxValue;
                        rrParam.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(rrParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter paramUMail = new SqlParameter("@UserMail", System.Data.SqlDbType.VarChar, 500);
                        paramUMail.Value = "";
                        paramUMail.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(paramUMail);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter paramRMail = new SqlParameter("@RestMail", System.Data.SqlDbType.VarChar, 500);
                        paramRMail.Value = "";
                        paramRMail.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(paramRMail);

                        cn.Open();
                        SqlDataReader reader = cmd.ExecuteReader();
                        // The reader must be closed before output parameters are read, because
                        // ADO.NET fills output values only once the reader is closed.
                        reader.Close();
                        userEmail = cmd.Parameters["@UserMail"].Value.ToString();
                        restEmail = cmd.Parameters["@RestMail"].Value.ToString();
                        cn.Close();
                        // The (int) cast throws if the procedure leaves the reservation id as
                        // DBNull. The id is needed both for every detail row and for the email.
                        retValOrderId = (int)cmd.Parameters["@ReservationId"].Value;
                        // For a reservation id of 42, the subject becomes "[TALVAZA] Numero
                        // Prenotazione 42".
                        mailSubject = "[TALVAZA] Numero Prenotazione " + retValOrderId;
                    }
                }
                // ReservationPlates is enumerated without a null check, so a request with no plate
                // list throws here, after the order header has been saved. Each plate uses its own
                // connection and command, with no shared transaction, so detail rows already
                // written stay if a later one fails.
                foreach (ReservationPlate plate in order.ReservationPlates)
                {
                    // Builds one HTML line per plate. For example, DishName "Margherita" with
                    // Number 2 adds "Margherita N. 2<br/>".
                    detailOrder = detailOrder + plate.DishName + " N. " + plate.Number + "<br/>";
                    using (SqlConnection cn = new SqlConnection(connectionString))
                    {
                        using (SqlCommand cmd = new SqlCommand("CreateOrderDetail", cn))
                        {
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            SqlParameter rrParam = new SqlParameter("@ReservationId", System.Data.SqlDbType.Int);
                            // Every detail row uses the reservation id from CreateOrder and the
                            // order-level MenuId, not a per-plate menu.
                            rrParam.Value = retValOrderId;
                            cmd.Parameters.Add(rrParam);
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            SqlParameter rrmParam = new SqlParameter("@RestaurantMenuId", System.Data.SqlDbType.Int);
                            rrmParam.Value = order.MenuId;
                            cmd.Parameters.Add(rrmParam);
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            SqlParameter nParam = new SqlParameter("@Number", System.Data.SqlDbType.Int);
                            nParam.Value = plate.Number;
                            cmd.Parameters.Add(nParam);
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            SqlParameter fParam = new SqlParameter("@FoodId", System.Data.SqlDbType.Int);
                            fParam.Value = plate.DishId;
                            cmd.Parameters.Add(fParam);

                            cn.Open();
                            cmd.ExecuteReader();
                            cn.Close();
                        }
                    }
                }

                // Request values are inserted into the HTML as they are, and the status shown is
                // the fixed pending text.
                htmlText = "<p style='font-family:arial;font-size:14px;'>" +
                        "Gentile " + order.NomeUtente + ", " +
                        "<br/>" +
                        "<br/> la tua prenotazione è stata inviata ed è <b>IN ATTESA </b> di convalida " +
                        "<br/>Riepilogo prenotazione effettuata su Talvaza." +
                        "<br/><br/>" +
                        order.NomeRistorante +
                        "<br/>" +
                        order.IndirizzoRistorante +
                        "<br/><br/>Numero Prenotazione: " + retValOrderId +
                        "<br/>Tavolo: " + order.Table +
                        "<br/>Data: " + order.ResevationDate +
                        "<br/>Ora: " + order.ReservationTime +
                        "<br/>Coperti: " + order.NumberPeople +
                        "<br/><br/>Note: " + order.Note +
                        "<br/><br/>Ordinazione:<br/><br/>" +
                        detailOrder +
                        "</p>";
                // Both sends use the same body and subject, the first to the user address and the
                // second to the restaurant address returned by CreateOrder.
                MailUtils mu = new MailUtils();
                mu.sendWithToMail(htmlText, userEmail, mailSubject);
                mu.sendWithToMail(htmlText, restEmail, mailSubject);
                // OK is set only after both sends return, so a mail exception prevents the success
                // response even though the database rows already exist.
                orderResult.Status = (int)Status.OK;
                orderResult.Error = string.Empty;
            }
            else
            {
                orderResult.Status = (int)Status.Error;
                orderResult.Error = Error.NoInputData.ToString();
            }
            return orderResult;
        }

        /// <summary>
        /// Lists the orders for a restaurant owner through GetOrdersByRestoratore. A null request
        /// returns NoInputData before any query runs.
        /// </summary>
        public OrderListResponse GetRestoratoreOrders(UserIDRequest userRequest)
        {
            OrderListResponse orderListResult = new OrderListResponse();
            string query = string.Empty;
            object[] queryValues = new object[0];
            if (userRequest != null)
            {
                query = "exec GetOrdersByRestoratore @p0";
                queryValues = new object[] { userRequest.UserId };
            }
            else
            {
                orderListResult.Status = (int)Status.Error;
                orderListResult.Error = Error.NoInputData.ToString();
                return orderListResult;
            }

            // Data is assigned before the null check, so a failed read gives a null list together
            // with ConnectionToDBFaild.
            var returnData = this.ReadData<List<OrderModel>>(query, queryValues);
            orderListResult.Data = returnData;
            orderListResult.Status = (int)Status.OK;
            orderListResult.Error = string.Empty;
            if (returnData == null)
            {
                orderListResult.Status = (int)Status.Error;
                orderListResult.Error = Error.ConnectionToDBFaild.ToString();
            }

            return orderListResult;
        }

        /// <summary>
        /// Follows the GetRestoratoreOrders steps, with GetOrdersByUser for the customer side.
        /// </summary>
        public OrderListResponse GetUserOrders(UserIDRequest userRequest)
        {
            OrderListResponse orderListResult = new OrderListResponse();
            string query = string.Empty;
            object[] queryValues = new object[0];
            if (userRequest != null)
            {
                query = "exec GetOrdersByUser @p0";
                queryValues = new object[] { userRequest.UserId };
            }
            else
            {
                orderListResult.Status = (int)Status.Error;
                orderListResult.Error = Error.NoInputData.ToString();
                return orderListResult;
            }

            var returnData = this.ReadData<List<OrderModel>>(query, queryValues);
            orderListResult.Data = returnData;
            orderListResult.Status = (int)Status.OK;
            orderListResult.Error = string.Empty;
            if (returnData == null)
            {
                orderListResult.Status = (int)Status.Error;
                orderListResult.Error = Error.ConnectionToDBFaild.ToString();
            }

            return orderListResult;
        }

        /// <summary>
        /// Loads the flat menu rows for a restaurant and groups them into categories of dishes.
        /// restaurantRequest is dereferenced without a check.
        /// </summary>
        public MenuResponse GetMenu(RestaurantRequest restaurantRequest)
        {
            MenuResponse menuResponse = new MenuResponse();
            string query = "exec GetMenuByRestaurantId @p0";

            // Each row is one dish carrying its category and menu fields, so the grouping below
            // rebuilds the hierarchy.
            var returnData = this.ReadData<List<MenuModel>>(query, restaurantRequest.RestaurantId);

            // An empty list matches neither this branch nor the null branch, so the response comes
            // back with its default Status and Error and no Data.
            if(returnData != null && returnData.Count() > 0)
            {
                try
                {
                    Menu menu = new Menu();

                    // Groups rows by CATEGORY_ID and takes each category's name from the first row
                    // in its group. For example, rows (1, Pizze, Margherita), (1, Pizze, Diavola)
                    // and (2, Dolci, Tiramisù) give two categories: the first with two dishes, the
                    // second with one. GroupBy and Select are deferred, so this projection does
                    // not run inside the try block here; it runs when Categories is enumerated.
                    var categories = returnData.GroupBy(m => m.CATEGORY_ID).Select(mn => new Category
                    {
                        CategoryId = mn.Key,
                        CategoryName = mn.Count() > 0 ? mn.First().CATEGORY : string.Empty,
                        Dishes = mn.Select(d => new Dish { DishId = d.FOOD_ID, DishName = d.PIATTO, PlateDescription = d.FOOD_DESCIPTION })
                    }
                    );
                    menu.Categories = categories;
                    // The menu id comes from the first row, so all rows are expected to share one
                    // menu.
                    menu.MenuId = returnData.First().MenuID;

                    menuResponse.Status = (int)Status.OK;
                    menuResponse.Error = string.Empty;
                    menuResponse.Data = menu;
                }
                catch (Exception)
                {
                    menuResponse.Status = (int)Status.Error;
                    menuResponse.Error = Error.MappingError.ToString();
                }
            }
            else if (returnData == null)
            {
                // A null list means ReadData swallowed an exception.
                menuResponse.Status = (int)Status.Error;
                menuResponse.Error = Error.ConnectionToDBFaild.ToString();
            }

            return menuResponse;
        }

        /// <summary>
        /// Updates profile fields through UpdateUser and returns the user as reloaded through
        /// LoginUser. The password is not sent to UpdateUser but is used for the reload, so a
        /// request without the current password gets Status OK with null Data. A null user returns
        /// NoInputData.
        /// </summary>
        public UserResponse UpdatePorfile(UserModel user)
        {
            UserResponse updateResult = new UserResponse();

            if (user != null)
            {
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("UpdateUser", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter cParam = new SqlParameter("@Country", System.Data.SqlDbType.VarChar);
                        cParam.Value = user.COUNTRY == null ? string.Empty : user.COUNTRY;
                        cmd.Parameters.Add(cParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter dParam = new SqlParameter("@Description", System.Data.SqlDbType.VarChar);
                        dParam.Value = user.DESCRIPTION == null ? string.Empty : user.DESCRIPTION;
                        cmd.Parameters.Add(dParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter eParam = new SqlParameter("@Email", System.Data.SqlDbType.VarChar);
                        eParam.Value = user.EMAIL == null ? string.Empty : user.EMAIL;
                        cmd.Parameters.Add(eParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter nParam = new SqlParameter("@Name", System.Data.SqlDbType.VarChar);
                        nParam.Value = user.NAME == null ? string.Empty : user.NAME;
                        cmd.Parameters.Add(nParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter phParam = new SqlParameter("@Phone", System.Data.SqlDbType.VarChar);
                        phParam.Value = user.PHONE == null ? string.Empty : user.PHONE;
                        cmd.Parameters.Add(phParam);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // @UserId selects the row to update; the other parameters carry new
                        // values, with null strings sent as empty strings.
                        SqlParameter uParam = new SqlParameter("@UserId", System.Data.SqlDbType.Int);
                        uParam.Value = user.USER_ID;
                        cmd.Parameters.Add(uParam);
                        cn.Open();
                        cmd.ExecuteReader();
                        cn.Close();

                        string queryLogin = "exec LoginUser @p0, @p1";

                        // The reload uses the email from the request, so if the email was just
                        // changed, LoginUser looks up the new address.
                        UserModel updatedUser = this.ReadDataNew<UserModel>(queryLogin, user.EMAIL, user.PASSWORD);

                        updateResult.Status = (int)Status.OK;
                        updateResult.Error = string.Empty;
                        updateResult.Data = updatedUser;
                    }
                }
            }
            else
            {
                updateResult.Status = (int)Status.Error;
                updateResult.Error = Error.NoInputData.ToString();
            }
            return updateResult;
        }

        /// <summary>
        /// Formats a report about a venue into HTML and sends it through MailUtils.sendMail, which
        /// takes no recipient here. A null request throws while the HTML is built, and the returned
        /// response is never filled in.
        /// </summary>
        public ResponseBase SegnalaLocale(SegnalaLocaliRequest locale)
        {
            string htmlText;
            ResponseBase reportResult = new ResponseBase();
            htmlText = "<p style='font-family:arial;font-size:14px;'>" +
                            "Nome Locale: " + locale.NomeLocale +
                            "<br/> Città: " + locale.CittaLocale +
                            "<br/> Indirizzo: " + locale.IndirizzoLocale +
                            "<br/> Azienda per cui Lavoro:" +
                            locale.Azienda +
                            "<br/> Nome e Cognome:" +
                            locale.NomeCognome +
                            "<br/><br/> userid: " + locale.UserId +
                            "</p>";

            MailUtils mu = new MailUtils();
            // Exceptions from the mail call are not caught.
            mu.sendMail(htmlText);

            return reportResult;
        }

        /// <summary>
        /// Lists the dish rows of one reservation through GetOrderDetail.
        /// </summary>
        public OrderDetailResponse OrderDetail(OrderDetailRequest order)
        {
            OrderDetailResponse orderListResult = new OrderDetailResponse();
            string query = string.Empty;
            object[] queryValues = new object[0];
            if (order != null)
            {
                // When order is null, query stays empty. ReadData then fails to execute it,
                // catches the exception and returns null, so a null request is reported as
                // ConnectionToDBFaild, not NoInputData.
                query = "exec GetOrderDetail @p0";
                queryValues = new object[] { order.ReservationId };
            }
            // OK is the default and is overwritten only when the read failed.
            orderListResult.Status = (int)Status.OK;
            orderListResult.Error = string.Empty;

            // ReservationId binds to @p0.
            var returnData = this.ReadData<List<OrderDetailModel>>(query, queryValues);
            orderListResult.Data = returnData;
            if (returnData == null)
            {
                orderListResult.Status = (int)Status.Error;
                orderListResult.Error = Error.ConnectionToDBFaild.ToString();
            }

            return orderListResult;
        }

        /// <summary>
        /// Updates a reservation's state, then loads the reservation's email rows and sends the
        /// user a confirmation or cancellation summary. The state update runs before the email data
        /// is checked, so an empty result still leaves the new state saved.
        /// </summary>
        public ResponseBase Updatereservation(ReservationRequest reservationRequest)
        {
            string htmlText = "";
            string userEmail;
            string mailSubject;
            string detailOrder = "";
            string mailStatus;

            ResponseBase updateResult = new ResponseBase();
            var query = "exec Updatereservation @p0, @p1";
            // The mapped result is ignored.
            this.ReadDataNew<object>(query, reservationRequest.ReservationID, reservationRequest.ReservationState);
            var queryMail = "exec GetEmailSendDataForReservation @p0";
            // One row comes back per ordered dish. Customer, restaurant and reservation fields
            // repeat on each row, which is why the header below reads from the first row.
            var emailData =  this.ReadData<List<EmailDataOrder>>(queryMail, reservationRequest.ReservationID);

            // Only the exact value "S" counts as confirmed. Any other state, including null or
            // "s", produces the cancellation subject and status text.
            if (reservationRequest.ReservationState == "S")
            {
                mailSubject = "[TALVAZA] Conferma Numero Prenotazione " + reservationRequest.ReservationID;
                mailStatus = "CONFERMATA";
            }
            else
            {
                mailSubject = "[TALVAZA] Annullo Numero Prenotazione " + reservationRequest.ReservationID;
                mailStatus = "ANNULLATA";
            }



            // With no rows, or when ReadData swallowed an exception, the method returns Error and
            // sends no email.
            if(emailData != null && emailData.Count() > 0) {

                try
                {
                    for (int count = 0; count < emailData.Count(); count++)
                    {
                        // Adds one line per row. For example, FOOD "Tiramisù" with NUMBER 3 gives
                        // "Tiramisù N. 3 <br/>".
                        detailOrder = detailOrder + emailData.ElementAt(count).FOOD + " N. " + emailData.ElementAt(count).NUMBER + " <br/>";
                    }
                }
                catch(Exception)
                {
                    
                }
            }
            else
            {
                updateResult.Status = (int)Status.Error;
                updateResult.Error = Error.Error.ToString();
                return updateResult;
            }

            // Header fields come from the first row, and detailOrder holds every row's dish line.
            htmlText = "<p style='font-family:arial;font-size:14px;'>" +
                        "Gentile " + emailData.First().NAME + ", " +
                        "<br/>" +
                        "<br/> la tua prenotazione è stata inviata ed è <b>" + mailStatus + "</b>" +
                        "<br/>Riepilogo prenotazione effettuata su Talvaza." +
                        "<br/><br/>" + emailData.First().DESCRIPTION +
                        "<br/>" +
                        emailData.First().CITY + " (" + emailData.First().COUNTRY + ")" +
                        "<br/><br/>Numero Prenotazione: " + reservationRequest.ReservationID +
                        "<br/>Tavolo: " + emailData.First().TAVOLO +
                        "<br/>Data: " + emailData.First().DATE_RESERVATION +
                        "<br/>Ora: " + emailData.First().TIME_RESERVATION +
                        "<br/>Coperti: " + emailData.First().PERSON_NUMBER +
                        "<br/><br/>Note: " + emailData.First().NOTE +
                        "<br/><br/>Ordinazione:<br/><br/>" +
                        detailOrder +
                        "</p>";
            // The recipient is the EMAIL column of the first row; the response Status and Error
            // are never set on this success path.
            userEmail = emailData.First().EMAIL;
            MailUtils mu = new MailUtils();
            mu.sendWithToMail(htmlText, userEmail, mailSubject);


            return updateResult;
        }

        /// <summary>
        /// Looks up an account by email through RecoverPassword and emails that account's stored
        /// PASSWORD value to the same address. No matching row, or a swallowed read error, returns
        /// a generic Error and sends nothing.
        /// </summary>
        public ResponseBase ResetPassword(ResetPasswordRequest resetPasswordRequest)
        {
            ResponseBase resetResult = new ResponseBase();
            string htmlText;

            string mailSubject = "recupero password Talvaza";
            string query = "exec RecoverPassword @p0";
            // ReadDataNew keeps the last row if several accounts match the email.
            UserModel user = this.ReadDataNew<UserModel>(query, resetPasswordRequest.Email);

            if (user == null)
            {
                resetResult.Status = (int)Status.Error;
                resetResult.Error = Error.Error.ToString();
                return resetResult;
            }

            // The Email line uses the value from the request, while the password comes from the
            // database row.
            htmlText = "<p style='font-family:arial;font-size:14px;'>" +
                "Email: " + resetPasswordRequest.Email +
                "<br/><br/> Password: " + user.PASSWORD +
                "</p>";

            MailUtils mu = new MailUtils();
            mu.sendWithToMail(htmlText, resetPasswordRequest.Email, mailSubject);

            resetResult.Status = (int)Status.OK;
            resetResult.Error = string.Empty;

            return resetResult;
        }

        /// <summary>
        /// Follows GetMenu's grouping, through GetRestaurantMenu, for the owner's view. Each dish
        /// also carries IsActive, and the menu carries its name and note. An empty list again
        /// returns a response with default Status and Error.
        /// </summary>
        public MenuResponse GetMenuRistoratore(RestaurantRequest restaurantRequest)
        {
            MenuResponse menuResponse = new MenuResponse();
            string query = "exec GetRestaurantMenu @p0";

            var returnData = this.ReadData<List<MenuModel>>(query, restaurantRequest.RestaurantId);

            if(returnData != null && returnData.Count() > 0)
            {
                try
                {
                    Menu menu = new Menu();

                    // Deferred like in GetMenu: the grouping and the Dish projection run when the
                    // caller enumerates Categories, not inside this try block.
                    var categories = returnData.GroupBy(m => m.CATEGORY_ID).Select(mn => new Category
                    {
                        CategoryId = mn.Key,
                        CategoryName = mn.Count() > 0 ? mn.First().CATEGORY : string.Empty,
                        Dishes = mn.Select(d => new Dish { DishId = d.FOOD_ID, DishName = d.PIATTO, PlateDescription = d.FOOD_DESCIPTION, IsActive = d.IsActive })
                    }
                    );
                    menu.Categories = categories;
                    // MenuId, MenuName and MenuNote all come from the first row.
                    menu.MenuId = returnData.First().MenuID;
                    menu.MenuName = returnData.First().MenuName;
                    menu.MenuNote = returnData.First().MenuNote;
                    

                    menuResponse.Status = (int)Status.OK;
                    menuResponse.Error = string.Empty;
                    menuResponse.Data = menu;
                }
                catch (Exception)
                {
                    menuResponse.Status = (int)Status.Error;
                    menuResponse.Error = Error.MappingError.ToString();
                }
            }
            else if (returnData == null)
            {
                menuResponse.Status = (int)Status.Error;
                menuResponse.Error = Error.ConnectionToDBFaild.ToString();
            }

            return menuResponse;
        }
        /// <summary>
        /// Runs UpdateMenuRestaurant and returns a response whose Status and Error are never set,
        /// so read errors swallowed by ReadData do not reach the caller.
        /// </summary>
        public ResponseBase UpdateMenuRistoratore(MenuRistoratoreRequest menuRistoratoreRequest)
        {
            ResponseBase updateResult = new ResponseBase();

             string query = "exec UpdateMenuRestaurant @p0, @p1, @p2, @p3, @p4";
                // Positional binding: MenuId as @p0, RestaurantId as @p1, FoodId as @p2,
                // CategoryId as @p3 and MenuState as @p4, matching the exec text.
                this.ReadData<Object>(query, menuRistoratoreRequest.MenuId, menuRistoratoreRequest.RestaurantId, menuRistoratoreRequest.FoodId, menuRistoratoreRequest.CategoryId, menuRistoratoreRequest.MenuState);

            return updateResult;
        }
    }
}
