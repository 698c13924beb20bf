-- The single settings row the updater reads (Id 1); Version 1 matches the schema above.
INSERT INTO Settings (Id, Version) VALUES (1, 1);
