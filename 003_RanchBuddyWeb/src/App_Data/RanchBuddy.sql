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

-- The member agreement's versions; members accept the latest when they register.
CREATE TABLE Terms (
    TermID INTEGER PRIMARY KEY,
    Terms TEXT NOT NULL
);

INSERT INTO Terms (TermID, Terms) VALUES
(1, 'By joining RanchBuddy you agree to give true details about yourself, to treat other members with respect, and not to post anything unlawful or that you have no right to share. We may close an account that breaks this agreement.');

-- Members' accounts. Password is encrypted with the site's Salt (Cryptography.Encrypt).
CREATE TABLE Accounts (
    AccountID INTEGER PRIMARY KEY,
    Username TEXT NOT NULL UNIQUE,
    Password TEXT NOT NULL,
    Email TEXT NOT NULL,
    FirstName TEXT,
    LastName TEXT,
    Zipcode TEXT,
    HomePhone TEXT,
    CellPhone TEXT,
    WorkPhone TEXT,
    SecretQuestion TEXT,
    SecretAnswer TEXT,
    Website TEXT,
    Birthdate DATETIME,
    TermID INTEGER REFERENCES Terms (TermID),
    CreateDate DATETIME NOT NULL,
    UpdateDate DATETIME NOT NULL,
    EmailVerified INTEGER NOT NULL,
    VerificationKey TEXT NOT NULL
);
