-- Stand-in for the clan site's database (the real one is behind backdoor/*.php): the tables that stubs/site.py reads and writes.
CREATE TABLE player (id INTEGER PRIMARY KEY, gamertag TEXT, gamerscore INTEGER, scanImage INTEGER);
CREATE TABLE game (id INTEGER PRIMARY KEY, name TEXT, img TEXT, msid TEXT, acheCount INTEGER);
CREATE TABLE achievement (id INTEGER PRIMARY KEY, gameID INTEGER, rank INTEGER, name TEXT, description TEXT, img TEXT);
CREATE TABLE unlocked (playerID INTEGER, acheID INTEGER, score INTEGER, date TEXT);
