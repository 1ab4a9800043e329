-- Stand-in for the storage of the Philips GoGear SA260 (a device, not rebuilt here): the schema
-- and first rows of the MyDb that the player keeps in _system\media\audio.
CREATE TABLE SongTable(iSongId INTEGER PRIMARY KEY, cSongTitle VARCHAR(255), iArtistId INTEGER,
    iAlbumId INTEGER, iTrackNr INTEGER, iTrackLength INTEGER, iNrPlayed INTEGER,
    cFileName VARCHAR(255), iDirId INTEGER, iYear INTEGER, iGenreId INTEGER, iBitRate INTEGER,
    iSampleRate INTEGER, iFileSize INTEGER, iMediaType INTEGER);
CREATE TABLE ArtistTable(iArtistId INTEGER PRIMARY KEY, cArtistName VARCHAR(255));
CREATE TABLE AlbumTable(iAlbumId INTEGER PRIMARY KEY, cAlbumTitle VARCHAR(255));
CREATE TABLE GenreTable(iGenreId INTEGER PRIMARY KEY, cGenreName VARCHAR(255));
CREATE TABLE DirTable(iDirId INTEGER PRIMARY KEY, cDirName VARCHAR(255), iParentDirId INTEGER);
INSERT INTO ArtistTable VALUES (1, '');
INSERT INTO AlbumTable VALUES (1, '');
INSERT INTO GenreTable VALUES (1, '');
INSERT INTO DirTable VALUES (1, '', 0);
INSERT INTO DirTable VALUES (2, '_system', 1);
INSERT INTO DirTable VALUES (3, 'media', 2);
INSERT INTO DirTable VALUES (4, 'audio', 3);
