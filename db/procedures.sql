/*
 * The stored procedures the service calls, as PostgreSQL functions behind the SQL Server
 * stand-in: "exec Name a, b" calls Name(a, b); a procedure called by name gets its input
 * parameters as named arguments and fills its output parameters from the OUT columns.
 */

/* Row shapes that several procedures return. */
CREATE TYPE RestaurantRow AS (
    RESTAURANT_ID integer, TITLE text, ADDRESS text, CITY text, COUNTRY text, CUSINIES text,
    HIGHLIGHTS text, SERVIZI text, EMAIL text, PHONE text, MOBILE text, OPENINGHOURS text,
    MENU1 text, MENU2 text, LATITUDINE text, LONGITUDINE text, IsFavourite boolean
);

CREATE VIEW MenuLine AS
    SELECT M.MENU_ID AS MenuID, M.RESTAURANT_ID, M.DESCRIPTION AS MenuName, M.NOTE AS MenuNote,
           C.CATEGORY_ID, C.CATEGORY, F.FOOD_ID, F.PIATTO, F.DESCRIPTION AS FOOD_DESCIPTION, MF.IsActive
    FROM MENU M
    JOIN MenuFood MF ON MF.MENU_ID = M.MENU_ID
    JOIN Food F ON F.FOOD_ID = MF.FOOD_ID
    JOIN Category C ON C.CATEGORY_ID = MF.CATEGORY_ID;

CREATE VIEW OrderRow AS
    SELECT O.RESERVATION_ID, O.USER_ID, O.RESTAURANT_ID, R.TITLE AS RESTAURANT,
           to_char(O.DATE_CREATION, 'YYYY-MM-DD HH24:MI:SS') AS DATE_CREATION,
           O.DATE_RESERVATION, O.TIME_RESERVATION, O.TAVOLO, O.PERSON_NUMBER, O.RESERVATION_STATE,
           O.NOTE, C.Nome AS CITY, P.Nome AS COUNTRY, R.ADDRESS, U.NAME, U.PHONE, U.EMAIL,
           R.USER_ID AS OWNER_ID
    FROM Reservation O
    JOIN Restaurant R ON R.RESTAURANT_ID = O.RESTAURANT_ID
    JOIN Users U ON U.USER_ID = O.USER_ID
    LEFT JOIN Comuni C ON C.IDComune = R.ID_COMUNE
    LEFT JOIN Province P ON P.IDProvincia = R.ID_PROVINCIA;

/* Users */

CREATE FUNCTION LoginUser(p_email text, p_password text) RETURNS SETOF Users AS $$
    SELECT * FROM Users WHERE EMAIL = p_email AND PASSWORD = p_password;
$$ LANGUAGE sql;

CREATE FUNCTION LoginRestoratore(p_email text, p_password text) RETURNS SETOF Users AS $$
    SELECT U.* FROM Users U
    WHERE U.EMAIL = p_email AND U.PASSWORD = p_password
      AND EXISTS (SELECT 1 FROM Restaurant R WHERE R.USER_ID = U.USER_ID);
$$ LANGUAGE sql;

CREATE FUNCTION RecoverPassword(p_email text) RETURNS SETOF Users AS $$
    SELECT * FROM Users WHERE EMAIL = p_email;
$$ LANGUAGE sql;

CREATE FUNCTION CreateUser(Country text, Description text, Email text, Name text, Password text, Phone text,
                           OUT Created boolean, OUT EmailAlreadyUsed boolean) AS $$
BEGIN
    EmailAlreadyUsed := EXISTS (SELECT 1 FROM Users U WHERE U.EMAIL = CreateUser.Email);
    Created := NOT EmailAlreadyUsed;
    IF Created THEN
        INSERT INTO Users (COUNTRY, DESCRIPTION, EMAIL, NAME, PASSWORD, PHONE)
        VALUES (CreateUser.Country, CreateUser.Description, CreateUser.Email, CreateUser.Name,
                CreateUser.Password, CreateUser.Phone);
    END IF;
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION UpdateUser(Country text, Description text, Email text, Name text, Phone text, UserId integer)
RETURNS void AS $$
    UPDATE Users SET COUNTRY = $1, DESCRIPTION = $2, EMAIL = $3, NAME = $4, PHONE = $5
    WHERE USER_ID = $6;
$$ LANGUAGE sql;

/* Restaurants and favourites */

CREATE FUNCTION UserRestaurants(p_user integer) RETURNS SETOF RestaurantRow AS $$
    SELECT R.RESTAURANT_ID, R.TITLE, R.ADDRESS, C.Nome, P.Nome, R.CUSINIES, R.HIGHLIGHTS, R.SERVIZI,
           R.EMAIL, R.PHONE, R.MOBILE, R.OPENINGHOURS, R.MENU1, R.MENU2, R.LATITUDINE, R.LONGITUDINE,
           EXISTS (SELECT 1 FROM Favourites F WHERE F.USER_ID = p_user AND F.RESTAURANT_ID = R.RESTAURANT_ID)
    FROM Restaurant R
    JOIN Comuni C ON C.IDComune = R.ID_COMUNE
    JOIN Province P ON P.IDProvincia = R.ID_PROVINCIA
    WHERE R.IsActive
    ORDER BY R.TITLE;
$$ LANGUAGE sql;

CREATE FUNCTION GetRestaurants(p_user integer, p_city text, p_type integer) RETURNS SETOF RestaurantRow AS $$
    SELECT * FROM UserRestaurants(p_user) WHERE CITY = p_city AND HIGHLIGHTS = p_type::text;
$$ LANGUAGE sql;

CREATE FUNCTION GetFavourites(p_user integer) RETURNS SETOF RestaurantRow AS $$
    SELECT * FROM UserRestaurants(p_user) WHERE IsFavourite;
$$ LANGUAGE sql;

CREATE FUNCTION AddToFavourites(p_user integer, p_restaurant integer) RETURNS void AS $$
    INSERT INTO Favourites (USER_ID, RESTAURANT_ID) VALUES (p_user, p_restaurant) ON CONFLICT DO NOTHING;
$$ LANGUAGE sql;

CREATE FUNCTION RemoveFavourite(p_user integer, p_restaurant integer) RETURNS void AS $$
    DELETE FROM Favourites WHERE USER_ID = p_user AND RESTAURANT_ID = p_restaurant;
$$ LANGUAGE sql;

/* Menus */

CREATE FUNCTION GetRestaurantMenu(p_restaurant integer) RETURNS SETOF MenuLine AS $$
    SELECT * FROM MenuLine WHERE RESTAURANT_ID = p_restaurant ORDER BY CATEGORY_ID, FOOD_ID;
$$ LANGUAGE sql;

CREATE FUNCTION GetMenuByRestaurantId(p_restaurant integer) RETURNS SETOF MenuLine AS $$
    SELECT * FROM GetRestaurantMenu(p_restaurant) WHERE IsActive;
$$ LANGUAGE sql;

CREATE FUNCTION UpdateMenuRestaurant(p_menu integer, p_restaurant integer, p_food integer, p_category integer, p_state text)
RETURNS void AS $$
    INSERT INTO MenuFood (MENU_ID, FOOD_ID, CATEGORY_ID, IsActive)
    SELECT M.MENU_ID, p_food, p_category, p_state = 'S' FROM MENU M
    WHERE M.MENU_ID = p_menu AND M.RESTAURANT_ID = p_restaurant
    ON CONFLICT (MENU_ID, FOOD_ID) DO UPDATE SET CATEGORY_ID = EXCLUDED.CATEGORY_ID, IsActive = EXCLUDED.IsActive;
$$ LANGUAGE sql;

/* Reservations */

CREATE FUNCTION CreateOrder(RestaurantId integer, UserId integer, ResevationDate text, ReservationTime text,
                            Note text, "table" text, NumberPeople integer, MenuId integer,
                            OUT ReservationId integer, OUT UserMail text, OUT RestMail text) AS $$
BEGIN
    INSERT INTO Reservation (RESTAURANT_ID, USER_ID, DATE_RESERVATION, TIME_RESERVATION, NOTE, TAVOLO, PERSON_NUMBER, MENU_ID)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8)
    RETURNING RESERVATION_ID INTO ReservationId;
    SELECT U.EMAIL INTO UserMail FROM Users U WHERE U.USER_ID = $2;
    SELECT R.EMAIL INTO RestMail FROM Restaurant R WHERE R.RESTAURANT_ID = $1;
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION CreateOrderDetail(ReservationId integer, RestaurantMenuId integer, Number integer, FoodId integer)
RETURNS void AS $$
    INSERT INTO ReservationDetail (RESERVATION_ID, MENU_ID, NUMBER, FOOD_ID) VALUES ($1, $2, $3, $4);
$$ LANGUAGE sql;

CREATE FUNCTION GetOrdersByUser(p_user integer) RETURNS SETOF OrderRow AS $$
    SELECT * FROM OrderRow WHERE USER_ID = p_user ORDER BY RESERVATION_ID DESC;
$$ LANGUAGE sql;

CREATE FUNCTION GetOrdersByRestoratore(p_user integer) RETURNS SETOF OrderRow AS $$
    SELECT * FROM OrderRow WHERE OWNER_ID = p_user ORDER BY RESERVATION_ID DESC;
$$ LANGUAGE sql;

CREATE FUNCTION GetOrderDetail(p_reservation integer) RETURNS TABLE (DESCRIPTION text, NUMBER integer) AS $$
    SELECT F.PIATTO, D.NUMBER FROM ReservationDetail D JOIN Food F ON F.FOOD_ID = D.FOOD_ID
    WHERE D.RESERVATION_ID = p_reservation ORDER BY D.DETAIL_ID;
$$ LANGUAGE sql;

CREATE FUNCTION Updatereservation(p_reservation integer, p_state text) RETURNS void AS $$
    UPDATE Reservation SET RESERVATION_STATE = p_state WHERE RESERVATION_ID = p_reservation;
$$ LANGUAGE sql;

CREATE FUNCTION GetEmailSendDataForReservation(p_reservation integer)
RETURNS TABLE (NAME text, EMAIL text, DESCRIPTION text, CITY text, COUNTRY text, TAVOLO text, NOTE text,
               DATE_RESERVATION text, TIME_RESERVATION text, FOOD text, PERSON_NUMBER integer, NUMBER integer) AS $$
    SELECT O.NAME, O.EMAIL, O.RESTAURANT, O.CITY, O.COUNTRY, O.TAVOLO, O.NOTE, O.DATE_RESERVATION,
           O.TIME_RESERVATION, F.PIATTO, O.PERSON_NUMBER, D.NUMBER
    FROM OrderRow O
    JOIN ReservationDetail D ON D.RESERVATION_ID = O.RESERVATION_ID
    JOIN Food F ON F.FOOD_ID = D.FOOD_ID
    WHERE O.RESERVATION_ID = p_reservation ORDER BY D.DETAIL_ID;
$$ LANGUAGE sql;
