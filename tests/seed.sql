/*
 * Data the tests need that no service operation makes: a restaurateur with one trattoria in
 * Roma, its menu of three dishes in two categories (the third not active).
 */
INSERT INTO Province (IDProvincia, Nome) VALUES (1, 'RM');
INSERT INTO Comuni (IDComune, Nome) VALUES (1, 'Roma');
INSERT INTO Users (NAME, EMAIL, PASSWORD) VALUES ('Marco', 'marco@trattoria.example', 'risto');
INSERT INTO Restaurant (USER_ID, TITLE, ADDRESS, ID_COMUNE, ID_PROVINCIA, HIGHLIGHTS, CUSINIES, EMAIL, MENU1)
VALUES (1, 'Da Marco', 'Via Appia 1', 1, 1, '2', 'Cucina romana', 'info@trattoria.example', 'menu.jpg');
INSERT INTO MENU (RESTAURANT_ID, DESCRIPTION, NOTE) VALUES (1, 'Menu del giorno', 'Pane incluso');
INSERT INTO Category (CATEGORY) VALUES ('Primi'), ('Secondi');
INSERT INTO Food (PIATTO, DESCRIPTION) VALUES ('Carbonara', 'Guanciale e uova'), ('Amatriciana', 'Pomodoro'), ('Saltimbocca', 'Vitello');
INSERT INTO MenuFood (MENU_ID, FOOD_ID, CATEGORY_ID, IsActive) VALUES (1, 1, 1, true), (1, 2, 1, true), (1, 3, 2, false);
/* A second restaurant, with no owner, whose one dish line only the menu-update test changes. */
INSERT INTO Restaurant (TITLE, ADDRESS, ID_COMUNE, ID_PROVINCIA, HIGHLIGHTS, CUSINIES, EMAIL)
VALUES ('Pizza Roma', 'Via Nazionale 2', 1, 1, '3', 'Pizzeria', 'pizza@roma.example');
INSERT INTO MENU (RESTAURANT_ID, DESCRIPTION) VALUES (2, 'Pizze');
INSERT INTO MenuFood (MENU_ID, FOOD_ID, CATEGORY_ID, IsActive) VALUES (2, 1, 1, false);
