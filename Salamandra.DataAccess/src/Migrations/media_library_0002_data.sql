-- The new tag columns start empty: mark every folder as never scanned, so the next scan reads the tags.
UPDATE Folders SET LastScanDate = '0001-01-01 00:00:00';
