-- The users of the web site, in the table Mono's System.Web.Security.SqliteMembershipProvider reads.
-- Make the database:  sqlite3 App_Data/aspnetdb.sqlite < App_Data/aspnetdb.sql
-- Add a user:         sqlite3 App_Data/aspnetdb.sqlite "INSERT INTO Users (Username, Password) VALUES ('anna', 'secret')"
CREATE TABLE Users (
  pId CHAR(36) NOT NULL PRIMARY KEY DEFAULT (lower(hex(randomblob(16)))),
  Username VARCHAR(255) NOT NULL,
  ApplicationName VARCHAR(255) NOT NULL DEFAULT '/',
  Email VARCHAR(128),
  Comment VARCHAR(255),
  Password VARCHAR(128) NOT NULL,
  PasswordQuestion VARCHAR(255),
  PasswordAnswer VARCHAR(255),
  IsApproved BOOLEAN NOT NULL DEFAULT 1,
  LastActivityDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  LastLoginDate DATETIME,
  LastPasswordChangedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  CreationDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  IsOnLine BOOLEAN NOT NULL DEFAULT 0,
  IsLockedOut BOOLEAN NOT NULL DEFAULT 0,
  LastLockedOutDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FailedPasswordAttemptCount INT NOT NULL DEFAULT 0,
  FailedPasswordAttemptWindowStart DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FailedPasswordAnswerAttemptCount INT NOT NULL DEFAULT 0,
  FailedPasswordAnswerAttemptWindowStart DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  UNIQUE (Username, ApplicationName)
);
