-- Version 3: random rotation from a library folder (songs already picked, the folder's last pick).
ALTER TABLE Songs ADD COLUMN RandomPicked BOOLEAN NOT NULL DEFAULT 0;
ALTER TABLE Folders ADD COLUMN LastPickedDate DATETIME NULL;
ALTER TABLE Folders ADD COLUMN LastPickedFile TEXT NULL;
