-- Users table of Mono's System.Web.Security.SqliteMembershipProvider, with sample forms users.
-- Passwords and answers are stored as the provider keeps them with passwordFormat="Clear".
CREATE TABLE Users (
    pId CHAR(36) NOT NULL PRIMARY KEY,
    Username VARCHAR(255) NOT NULL,
    ApplicationName VARCHAR(255) NOT NULL,
    Email VARCHAR(128) NOT NULL,
    Comment VARCHAR(128),
    Password VARCHAR(255) NOT NULL,
    PasswordQuestion VARCHAR(255),
    PasswordAnswer VARCHAR(255),
    IsApproved BOOLEAN,
    LastActivityDate DATETIME,
    LastLoginDate DATETIME,
    LastPasswordChangedDate DATETIME,
    CreationDate DATETIME,
    IsOnLine BOOLEAN,
    IsLockedOut BOOLEAN,
    LastLockedOutDate DATETIME,
    FailedPasswordAttemptCount INTEGER,
    FailedPasswordAttemptWindowStart DATETIME,
    FailedPasswordAnswerAttemptCount INTEGER,
    FailedPasswordAnswerAttemptWindowStart DATETIME,
    UNIQUE (Username, ApplicationName)
);
INSERT INTO Users VALUES ('6f1c2a3e-0d4b-4c1e-9a51-2b7d3e8f0a01', 'formsuser', '/', 'formsuser@example.com', NULL, 'Forms#Pass1',
    'Favourite colour?', 'blue', 1, datetime('now'), NULL, datetime('now'), datetime('now'), 0, 0, datetime('now'), 0, datetime('now'), 0, datetime('now'));
INSERT INTO Users VALUES ('6f1c2a3e-0d4b-4c1e-9a51-2b7d3e8f0a02', 'lockeduser', '/', 'lockeduser@example.com', NULL, 'Locked#Pass1',
    'First pet?', 'rex', 1, datetime('now'), NULL, datetime('now'), datetime('now'), 0, 1, datetime('now'), 5, datetime('now'), 0, datetime('now'));
