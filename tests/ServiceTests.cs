/*
 * Tests of the service's operations, each POSTing JSON to the service that scripts/test.sh
 * started (TALVAZA_URL), on users it signs up itself and the restaurants of seed.sql. Mails are
 * read back from the SMTP server's Maildir (MAIL_DIR).
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WcfTalvaZa.Tests
{
    public static class Service
    {
        /// <summary>
        /// Sends the body as a JSON POST to the named operation and parses the reply.
        /// JObject.FromObject turns the anonymous objects the tests pass into JSON whose keys are
        /// their property names. A reply that is not a JSON object makes JObject.Parse throw, and
        /// an HTTP error status makes UploadString throw, so either failure fails the calling test.
        /// </summary>
        public static JObject Post(string operation, object body)
        {
            // The operation name is appended directly to this base, so the base must end with a
            // slash, as the fallback does.
            string url = Environment.GetEnvironmentVariable("TALVAZA_URL") ?? "http://127.0.0.1:8080/TalvaZa.svc/";
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // UTF-8 is used for both upload and download, so non-ASCII text survives in both
                // directions. The accented error message asserted in the signup test depends on
                // this.
                client.Encoding = Encoding.UTF8;
                return JObject.Parse(client.UploadString(url + operation, JObject.FromObject(body).ToString()));
            }
        }

        /// <summary>Signs up a new diner and returns the user the service answers with.</summary>
        public static JObject SignUp(string name)
        {
            // A GUID in "N" format (32 hex digits, no dashes) makes each address unique. Repeated
            // runs against the same database therefore never trip the duplicate-email refusal. For
            // example, "Anna" gives anna.<32 hex digits>@test.example.
            string email = name.ToLowerInvariant() + "." + Guid.NewGuid().ToString("N") + "@test.example";
            // The password is derived from the name, so "Anna" gets "pw-Anna". Later tests can
            // then log in knowing only the name they passed in.
            JObject result = Post("Signup", new { Name = name, Email = email, Password = "pw-" + name, Phone = "06 123", Country = "IT" });
            // Asserting here makes a failed signup stop the calling test at its first step, rather
            // than later on a missing Data field.
            Assert.Equal(0, (int)result["Status"]);
            return (JObject)result["Data"];
        }

        /// <summary>The decoded HTML bodies of the mails sent to an address, with their subjects.</summary>
        public static string[] MailsTo(string address)
        {
            // Only the Maildir "new" subfolder is scanned, and it is reread on every call. The
            // result therefore also holds mails to the same address from earlier calls, tests or
            // runs.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("MAIL_DIR") ?? "/tmp/talvaza/mail", "new");
            return Directory.GetFiles(folder).Select(file => File.ReadAllText(file).Replace("\r\n", "\n"))
                .Where(mail => mail.Contains("To: " + address + "\n")).Select(Decode).ToArray();
        }

        /// <summary>
        /// Splits the mail at its first blank line into headers and body. If the mail has no blank
        /// line, IndexOf returns -1 and Substring throws.
        /// </summary>
        private static string Decode(string mail)
        {
            int split = mail.IndexOf("\n\n");
            string headers = mail.Substring(0, split);
            string body = mail.Substring(split + 2);
            // This is a plain substring test over all the headers, not a parse of one particular
            // header. If "base64" appears anywhere in them, the whole body is decoded as one
            // block.
            if (headers.Contains("base64"))
            {
                body = Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", "").Replace("\r", "")));
            }
            // The headers are kept in the result so tests can match the Subject line and the
            // decoded HTML in the same string.
            return headers + "\n\n" + body;
        }
    }

    public class UserTests
    {
        [Fact]
        public void Signup_creates_the_user_once_per_email()
        {
            JObject user = Service.SignUp("Anna");
            Assert.True((int)user["UserId"] > 0);
            Assert.Equal("Anna", (string)user["Name"]);

            // This reuses the address just registered. Status 1 together with this exact message
            // is how the service reports the duplicate.
            JObject again = Service.Post("Signup", new { Name = "Other", Email = (string)user["Email"], Password = "x" });
            Assert.Equal(1, (int)again["Status"]);
            Assert.Equal("Attenzione email già presente! Inserire nuova Email", (string)again["Error"]);
        }

        [Fact]
        public void Login_returns_the_signed_up_user()
        {
            JObject user = Service.SignUp("Bruno");
            JObject login = Service.Post("Login", new { Email = (string)user["Email"], Password = "pw-Bruno" });
            Assert.Equal(0, (int)login["Status"]);
            Assert.Equal((int)user["UserId"], (int)login["Data"]["UserId"]);
            // The phone number read back must equal the fixed value that SignUp sends.
            Assert.Equal("06 123", (string)login["Data"]["Phone"]);
        }

        [Fact]
        public void BackgroundLogin_returns_the_signed_up_user()
        {
            JObject user = Service.SignUp("Carla");
            JObject login = Service.Post("BackgroundLogin", new { Email = (string)user["Email"], Password = "pw-Carla" });
            Assert.Equal(0, (int)login["Status"]);
            Assert.Equal((int)user["UserId"], (int)login["Data"]["UserId"]);
        }

        /// <summary>
        /// The same refusal checks run against all three login operations.
        /// </summary>
        [Theory]
        [InlineData("Login")]
        [InlineData("BackgroundLogin")]
        [InlineData("LoginRestoratore")]
        public void Logins_refuse_missing_and_wrong_credentials(string operation)
        {
            JObject user = Service.SignUp("Dario");
            // Empty strings, rather than absent fields, trigger the "NoInputData" error.
            JObject empty = Service.Post(operation, new { Email = "", Password = "" });
            Assert.Equal(1, (int)empty["Status"]);
            Assert.Equal("NoInputData", (string)empty["Error"]);

            // An existing address is used, so the refusal can only come from the wrong password.
            JObject wrong = Service.Post(operation, new { Email = (string)user["Email"], Password = "wrong" });
            Assert.Equal(1, (int)wrong["Status"]);
            Assert.Equal("Email o Password errati", (string)wrong["Error"]);
            // Data must be present as an explicit JSON null. If the key were missing, the indexer
            // would return null and reading its Type would throw NullReferenceException.
            Assert.Equal(JTokenType.Null, wrong["Data"].Type);
        }

        [Fact]
        public void LoginRestoratore_admits_only_restaurant_owners()
        {
            // This relies on an owner account seeded by seed.sql. The expected name must match
            // that row.
            JObject owner = Service.Post("LoginRestoratore", new { Email = "marco@trattoria.example", Password = "risto" });
            Assert.Equal(0, (int)owner["Status"]);
            Assert.Equal("Marco", (string)owner["Data"]["Name"]);

            JObject diner = Service.SignUp("Elena");
            // A diner with correct credentials is still refused, so this operation checks more
            // than the password.
            JObject refused = Service.Post("LoginRestoratore", new { Email = (string)diner["Email"], Password = "pw-Elena" });
            Assert.Equal(1, (int)refused["Status"]);
        }

        [Fact]
        public void UpdatePorfile_stores_the_new_details()
        {
            JObject user = Service.SignUp("Fabio");
            // The same Email and Password are sent alongside the new details.
            JObject updated = Service.Post("UpdatePorfile", new
            {
                UserId = (int)user["UserId"], Email = (string)user["Email"], Password = "pw-Fabio",
                Name = "Fabio Rossi", Phone = "333", Country = "FR", Description = "vegetariano"
            });
            Assert.Equal(0, (int)updated["Status"]);
            Assert.Equal("Fabio Rossi", (string)updated["Data"]["Name"]);

            // Logging in again reads the stored row, which shows the update was saved and not just
            // echoed back.
            JObject login = Service.Post("Login", new { Email = (string)user["Email"], Password = "pw-Fabio" });
            Assert.Equal("vegetariano", (string)login["Data"]["Description"]);
            Assert.Equal("FR", (string)login["Data"]["Country"]);
        }

        [Fact]
        public void ResetPassword_mails_the_password_to_the_user()
        {
            JObject user = Service.SignUp("Gina");
            JObject reset = Service.Post("ResetPassword", new { Email = (string)user["Email"] });
            Assert.Equal(0, (int)reset["Status"]);

            // Assert.Single only holds because the address is fresh and signup itself sends no
            // mail to it.
            string mail = Assert.Single(Service.MailsTo((string)user["Email"]));
            Assert.Contains("Subject: recupero password Talvaza", mail);
            Assert.Contains("Password: pw-Gina", mail);

            // A fresh random address cannot be registered, so both the refusal and the absence of
            // any mail can be checked.
            string unknown = "nobody." + Guid.NewGuid().ToString("N") + "@test.example";
            Assert.Equal(1, (int)Service.Post("ResetPassword", new { Email = unknown })["Status"]);
            Assert.Empty(Service.MailsTo(unknown));
        }

        [Fact]
        public void SegnalaLocale_mails_the_venue_to_the_staff()
        {
            string venue = "Osteria " + Guid.NewGuid().ToString("N");
            // The reply is not checked here; only the resulting mail is.
            Service.Post("SegnalaLocale", new { NomeLocale = venue, CittaLocale = "Roma", IndirizzoLocale = "Via Roma 1", NomeCognome = "Ugo", UserId = 7 });

            string mail = Assert.Single(Service.MailsTo("staff@talvaza.example").Where(m => m.Contains(venue)));
            Assert.Contains("Nome Locale: " + venue + "<br/> Città: Roma", mail);
        }
    }

    /// <summary>
    /// These tests depend on restaurants, menus and an owner with ids 1 and 2 seeded by seed.sql.
    /// </summary>
    public class RestaurantTests
    {
        [Fact]
        public void Favourites_are_added_listed_and_removed()
        {
            // A new user starts with no favourites, so Assert.Single sees only the one added here.
            int userId = (int)Service.SignUp("Ivo")["UserId"];
            Service.Post("AddToFavorites", new { UserId = userId, RestaurantId = 1 });
            JObject list = Service.Post("FavouritesList", new { UserId = userId });
            Assert.Equal(0, (int)list["Status"]);
            JToken favourite = Assert.Single(list["Data"]);
            Assert.Equal("Da Marco", (string)favourite["RestaurantName"]);
            Assert.True((bool)favourite["IsFavourite"]);

            Service.Post("RemoveFavourite", new { UserId = userId, RestaurantId = 1 });
            Assert.Empty(Service.Post("FavouritesList", new { UserId = userId })["Data"]);
        }

        [Fact]
        public void RestaurantList_lists_a_city_by_type_with_the_favourite_flag()
        {
            int userId = (int)Service.SignUp("Lia")["UserId"];
            // Only restaurant 2 becomes a favourite. The type "2" result shows the flag false and
            // the type "3" result shows it true, which makes the flag per user and per restaurant.
            Service.Post("AddToFavorites", new { UserId = userId, RestaurantId = 2 });

            JToken trattoria = Assert.Single(Service.Post("RestaurantList", new { UserId = userId, City = "Roma", Type = "2" })["Data"]);
            Assert.Equal("Da Marco", (string)trattoria["RestaurantName"]);
            Assert.False((bool)trattoria["IsFavourite"]);
            JToken pizzeria = Assert.Single(Service.Post("RestaurantList", new { UserId = userId, City = "Roma", Type = "3" })["Data"]);
            Assert.True((bool)pizzeria["IsFavourite"]);
            // A city with no match returns an empty Data array, not an error.
            Assert.Empty(Service.Post("RestaurantList", new { UserId = userId, City = "Milano", Type = "2" })["Data"]);
        }

        [Fact]
        public void RestaurantDetail_returns_the_restaurant_by_id()
        {
            JObject detail = Service.Post("RestaurantDetail", new { RestaurantId = 1 });
            Assert.Equal(0, (int)detail["Status"]);
            Assert.Equal("Da Marco", (string)detail["Data"]["RestaurantName"]);
            Assert.Equal("Roma", (string)detail["Data"]["City"]);
            Assert.Equal("Trattoria", (string)detail["Data"]["Cusinies"]);
            // The image path is compared in full, so any change to the stored base or the path
            // layout fails here.
            Assert.Equal("http://menu-images.example/talvaza/Menu/1/1/menu.jpg", (string)detail["Data"]["ImgePath"]);

            // An unknown id produces this error text rather than an empty result. Status is not
            // asserted.
            JObject missing = Service.Post("RestaurantDetail", new { RestaurantId = 999 });
            Assert.Equal("ConnectionToDBFaild", (string)missing["Error"]);
        }

        [Fact]
        public void RestaurantData_returns_the_restaurant_of_its_owner()
        {
            // UserId 1 is expected to be the seeded owner of restaurant 1.
            JObject data = Service.Post("RestaurantData", new { UserId = 1 });
            Assert.Equal(0, (int)data["Status"]);
            Assert.Equal(1, (int)data["Data"]["RestaurantId"]);
            Assert.Equal("Cucina romana", (string)data["Data"]["Description"]);
        }

        [Fact]
        public void GetMenu_groups_the_active_dishes_by_category()
        {
            JObject menu = Service.Post("GetMenu", new { RestaurantId = 1 });
            Assert.Equal(0, (int)menu["Status"]);
            Assert.Equal(1, (int)menu["Data"]["MenuId"]);
            JToken primi = Assert.Single(menu["Data"]["MenuPlates"]);
            Assert.Equal("Primi", (string)primi["CategoryName"]);
            // Assert.Equal on sequences also checks their order.
            Assert.Equal(new[] { "Carbonara", "Amatriciana" }, primi["Dishes"].Select(d => (string)d["DishName"]));
        }

        [Fact]
        public void GetMenuRistoratore_returns_every_dish_with_its_state()
        {
            // The owner's view includes inactive dishes, so "Secondi" appears here even though
            // GetMenu leaves it out.
            JObject menu = Service.Post("GetMenuRistoratore", new { RestaurantId = 1 });
            Assert.Equal("Menu del giorno", (string)menu["Data"]["MenuName"]);
            Assert.Equal("Pane incluso", (string)menu["Data"]["MenuNote"]);
            JToken secondi = menu["Data"]["MenuPlates"].Single(c => (string)c["CategoryName"] == "Secondi");
            JToken saltimbocca = Assert.Single(secondi["Dishes"]);
            Assert.Equal("Vitello", (string)saltimbocca["DishDescription"]);
            Assert.False((bool)saltimbocca["IsActive"]);
        }

        [Fact]
        public void UpdateMenuRistoratore_switches_a_dish_on_and_off()
        {
            // Rereads the first dish of the first category on every call, so each check sees the
            // latest state.
            Func<bool> active = () => (bool)Service.Post("GetMenuRistoratore", new { RestaurantId = 2 })["Data"]["MenuPlates"][0]["Dishes"][0]["IsActive"];
            // Setting "S" first makes the test independent of the dish's starting state, and
            // ending with "N" leaves it switched off.
            Service.Post("UpdateMenuRistoratore", new { MenuId = 2, RestaurantId = 2, FoodId = 1, CategoryId = 1, MenuState = "S" });
            Assert.True(active());
            // Once active, the dish also appears in the diner menu.
            Assert.Equal("Carbonara", (string)Service.Post("GetMenu", new { RestaurantId = 2 })["Data"]["MenuPlates"][0]["Dishes"][0]["DishName"]);
            Service.Post("UpdateMenuRistoratore", new { MenuId = 2, RestaurantId = 2, FoodId = 1, CategoryId = 1, MenuState = "N" });
            Assert.False(active());
        }
    }

    public class OrderTests
    {
        /// <summary>
        /// Places a fixed two-dish order at restaurant 1 and returns it through GetUserOrders.
        /// Assert.Single throws if the user already has an order, so each call needs a freshly
        /// signed-up user.
        /// </summary>
        private static JObject PlaceOrder(JObject user)
        {
            // The property names are serialised exactly as written, so they must match the keys
            // the service reads.
            JObject result = Service.Post("Order", new
            {
                UserId = (int)user["UserId"], RestaurantId = 1, MenuId = 1, NumberPeople = 3, Table = "7",
                ResevationDate = "2027-02-14", ReservationTime = "21:00", Note = "senza glutine",
                NomeUtente = (string)user["Name"], NomeRistorante = "Da Marco", IndirizzoRistorante = "Via Appia 1",
                ReservationPlates = new[] { new { DishId = 1, Number = 2, DishName = "Carbonara" }, new { DishId = 2, Number = 1, DishName = "Amatriciana" } }
            });
            Assert.Equal(0, (int)result["Status"]);
            return (JObject)Assert.Single(Service.Post("GetUserOrders", new { UserId = (int)user["UserId"] })["Data"]);
        }

        [Fact]
        public void Order_stores_a_pending_reservation_and_mails_diner_and_restaurant()
        {
            JObject user = Service.SignUp("Marta");
            JObject order = PlaceOrder(user);
            // A newly placed order is in state "P".
            Assert.Equal("P", (string)order["ReservationState"]);
            Assert.Equal("Da Marco", (string)order["Restaurant"]);
            Assert.Equal("7", (string)order["tavolo"]);
            Assert.Equal(3, (int)order["PersonNumber"]);
            Assert.Equal("2027-02-14", (string)order["ReservationDate"]);

            // Concatenating the JToken uses its ToString, which for an integer is the plain
            // number, for example "... Prenotazione 42".
            string subject = "Subject: [TALVAZA] Numero Prenotazione " + order["ReservationId"];
            string diner = Assert.Single(Service.MailsTo((string)user["Email"]));
            Assert.Contains(subject, diner);
            // The dishes appear in the order they were sent, each with its quantity.
            Assert.Contains("Carbonara N. 2<br/>Amatriciana N. 1", diner);
            // The restaurant's mailbox is shared across tests and runs, so this only checks that
            // some mail carries this reservation's subject.
            Assert.Contains(Service.MailsTo("info@trattoria.example"), mail => mail.Contains(subject));
        }

        [Fact]
        public void GetRestoratoreOrders_lists_the_orders_of_the_owners_restaurants()
        {
            JObject user = Service.SignUp("Nino");
            int reservationId = (int)PlaceOrder(user)["ReservationId"];
            // Orders from other tests also belong to this owner, so the result is filtered by this
            // test's reservation id.
            JToken order = Service.Post("GetRestoratoreOrders", new { UserId = 1 })["Data"].Single(o => (int)o["ReservationId"] == reservationId);
            Assert.Equal((string)user["Email"], (string)order["EmailUtente"]);
            // A diner owns no restaurant and gets an empty list.
            Assert.Empty(Service.Post("GetRestoratoreOrders", new { UserId = (int)user["UserId"] })["Data"]);
        }

        [Fact]
        public void OrderDetail_lists_the_dishes_of_the_order()
        {
            int reservationId = (int)PlaceOrder(Service.SignUp("Olga"))["ReservationId"];
            JToken[] dishes = Service.Post("OrderDetail", new { ReservationId = reservationId })["Data"].ToArray();
            // Both the names and the quantities must match, in order, the plates that PlaceOrder
            // sent.
            Assert.Equal(new[] { "Carbonara", "Amatriciana" }, dishes.Select(d => (string)d["Piatto"]));
            Assert.Equal(new[] { 2, 1 }, dishes.Select(d => (int)d["Quantita"]));
        }

        [Theory]
        [InlineData("S", "Conferma", "CONFERMATA")]
        [InlineData("N", "Annullo", "ANNULLATA")]
        public void Updatereservation_stores_the_state_and_mails_the_diner(string state, string subject, string status)
        {
            JObject user = Service.SignUp("Pia");
            int reservationId = (int)PlaceOrder(user)["ReservationId"];
            Service.Post("Updatereservation", new { ReservationId = reservationId, ReservationState = state });

            // Index 0 is safe because this fresh user has exactly one order.
            Assert.Equal(state, (string)Service.Post("GetUserOrders", new { UserId = (int)user["UserId"] })["Data"][0]["ReservationState"]);
            // The diner has also received the order mail, so the state mail is picked out by its
            // subject.
            string mail = Service.MailsTo((string)user["Email"]).Single(m => m.Contains("Subject: [TALVAZA] " + subject + " Numero Prenotazione " + reservationId));
            Assert.Contains("<b>" + status + "</b>", mail);
            Assert.Contains("Carbonara N. 2 <br/>Amatriciana N. 1 <br/>", mail);
            Assert.Contains("Roma (RM)", mail);

            // A reservation id of 0 is refused with Status 1.
            JObject unknown = Service.Post("Updatereservation", new { ReservationId = 0, ReservationState = state });
            Assert.Equal(1, (int)unknown["Status"]);
        }
    }
}
