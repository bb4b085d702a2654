-- The RanchBuddy site's database (SQLite): schema and seed rows.
-- start.sh creates App_Data/RanchBuddy.db from this file when it is missing.
CREATE TABLE HelpMessages (
    HelpMessageID INTEGER PRIMARY KEY,
    Body TEXT NOT NULL
);

INSERT INTO HelpMessages (HelpMessageID, Body) VALUES
(1, 'Give the email address we should answer you at. We use it for nothing else.'),
(2, 'Your five-digit zip code lets us show you the ranches, events and services near you.'),
(3, 'Your password is too short or too long.'),
(4, 'Your password must mix letters with digits or symbols.'),
(10, 'Your password could not be changed. Check your current password and try again.'),
(13, 'The text you typed does not match the picture.'),
(14, 'The passwords you typed do not match.');
