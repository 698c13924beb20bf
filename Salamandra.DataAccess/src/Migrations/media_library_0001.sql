-- Media library schema, version 1: the schema version, the scanned folders and their songs.
CREATE TABLE Settings (
    Id INTEGER NOT NULL PRIMARY KEY,
    Version INTEGER NOT NULL
);

CREATE TABLE Folders (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Path TEXT NOT NULL UNIQUE,
    LastScanDate DATETIME NOT NULL
);

CREATE TABLE Songs (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Path TEXT NOT NULL UNIQUE,
    FolderPath TEXT NOT NULL,
    Artist TEXT NOT NULL DEFAULT '',
    Title TEXT NOT NULL DEFAULT '',
    PlayCount INTEGER NOT NULL DEFAULT 0,
    LastPlayed DATETIME NULL,
    IsActive BOOLEAN NOT NULL DEFAULT 1
);

CREATE INDEX IX_Songs_FolderPath ON Songs (FolderPath);
