/*
 * Tables of the restaurant-booking database, for the PostgreSQL engine behind the SQL Server
 * stand-in. Names are unquoted, so the service's SQL finds them whatever their case.
 * Every column the service maps has the exact type of its model property: integer, text,
 * boolean or timestamp.
 */
CREATE TABLE Users (
    USER_ID serial PRIMARY KEY,
    NAME text,
    EMAIL text NOT NULL UNIQUE,
    PASSWORD text NOT NULL,
    PHONE text,
    COUNTRY text,
    DESCRIPTION text,
    LAST_LOGIN text,
    CREATED_ON timestamp NOT NULL DEFAULT now()
);

CREATE TABLE Province (
    IDProvincia integer PRIMARY KEY,
    Nome text NOT NULL
);

CREATE TABLE Comuni (
    IDComune integer PRIMARY KEY,
    Nome text NOT NULL
);

CREATE TABLE Restaurant (
    RESTAURANT_ID serial PRIMARY KEY,
    USER_ID integer REFERENCES Users,
    TITLE text NOT NULL,
    ADDRESS text,
    ID_COMUNE integer REFERENCES Comuni,
    ID_PROVINCIA integer REFERENCES Province,
    ID_REGIONE integer,
    CODFIS text,
    HIGHLIGHTS text,
    CUSINIES text,
    SERVIZI text,
    EMAIL text,
    PHONE text,
    MOBILE text,
    OPENINGHOURS text,
    MENU1 text,
    MENU2 text,
    LATITUDINE text,
    LONGITUDINE text,
    SEARCHTEXT text,
    IsActive boolean NOT NULL DEFAULT true,
    ADDED_ON timestamp NOT NULL DEFAULT now()
);

CREATE TABLE Favourites (
    FAVOURITE_ID serial PRIMARY KEY,
    USER_ID integer NOT NULL REFERENCES Users,
    RESTAURANT_ID integer NOT NULL REFERENCES Restaurant,
    UNIQUE (USER_ID, RESTAURANT_ID)
);

CREATE TABLE MENU (
    MENU_ID serial PRIMARY KEY,
    RESTAURANT_ID integer NOT NULL REFERENCES Restaurant,
    DESCRIPTION text,
    NOTE text
);

CREATE TABLE Category (
    CATEGORY_ID serial PRIMARY KEY,
    CATEGORY text NOT NULL
);

CREATE TABLE Food (
    FOOD_ID serial PRIMARY KEY,
    PIATTO text NOT NULL,
    DESCRIPTION text
);

/* The dishes of a menu, each under a category; IsActive says whether the diner sees it. */
CREATE TABLE MenuFood (
    MENU_ID integer NOT NULL REFERENCES MENU,
    FOOD_ID integer NOT NULL REFERENCES Food,
    CATEGORY_ID integer NOT NULL REFERENCES Category,
    IsActive boolean NOT NULL DEFAULT true,
    PRIMARY KEY (MENU_ID, FOOD_ID)
);

/* RESERVATION_STATE: 'P' pending, 'S' confirmed, anything else cancelled. */
CREATE TABLE Reservation (
    RESERVATION_ID serial PRIMARY KEY,
    USER_ID integer NOT NULL REFERENCES Users,
    RESTAURANT_ID integer NOT NULL REFERENCES Restaurant,
    MENU_ID integer,
    DATE_CREATION timestamp NOT NULL DEFAULT now(),
    DATE_RESERVATION text,
    TIME_RESERVATION text,
    TAVOLO text,
    PERSON_NUMBER integer,
    NOTE text,
    RESERVATION_STATE text NOT NULL DEFAULT 'P'
);

CREATE TABLE ReservationDetail (
    DETAIL_ID serial PRIMARY KEY,
    RESERVATION_ID integer NOT NULL REFERENCES Reservation,
    MENU_ID integer,
    FOOD_ID integer NOT NULL REFERENCES Food,
    NUMBER integer NOT NULL
);
