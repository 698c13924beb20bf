-- Every song already in the library starts unpicked, so the first rotation can choose from all of them.
UPDATE Songs SET RandomPicked = 0;
