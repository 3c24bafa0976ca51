"""Stand-in for the clan site's backend (PHP + SQL behind backdoor/*.php) and its img/secret.jpg.
Answers each backdoor/<name>.php that src/lanrotro/DBInterface.cs calls, from an SQLite database
made from schema.sql and seed.sql beside this file when it is missing.
Usage: python3 site.py PORT DATABASE_FILE"""
import os, sqlite3, sys
from stand import Handler, serve
from urllib.parse import urlsplit, parse_qsl

HERE = os.path.dirname(os.path.abspath(__file__))
DATABASE = sys.argv[2]

# name: (kind of answer, query); "write" answers whether a row changed, "bool" whether the query found 1
QUERIES = {
    "getAchievementsUnlockedCount": ("int", "SELECT COUNT(*) FROM unlocked u JOIN achievement a ON a.id = u.acheID"
                                            " WHERE u.playerID = :playerID AND a.gameID = :gameID"),
    "updatePlayerGamerscore": ("write", "UPDATE player SET gamerscore = :gamerscore WHERE id = :playerID"),
    "updateGameAchievementsCount": ("write", "UPDATE game SET acheCount = :acheCount WHERE id = :gameID"),
    "getGameExists": ("int", "SELECT COALESCE((SELECT id FROM game WHERE msid = :msid), -1)"),
    "getNextValidIdForGame": ("int", "SELECT COALESCE(MAX(id), 0) + 1 FROM game"),
    "getNextValidIdForAchievement": ("int", "SELECT COALESCE(MAX(id), 0) + 1 FROM achievement"),
    "addNewGame": ("write", "INSERT INTO game (id, name, img, msid, acheCount)"
                            " VALUES (:gameID, :gameName, :gameImg, :gameMsid, :gameAcheCount)"),
    "addAchievementToGame": ("write", "INSERT INTO achievement (id, gameID, rank, name, description, img)"
                                      " VALUES (:acheID, :gameID, :acheRank, :acheName, :acheDesc, :acheImg)"),
    "addUnlockedAchievement": ("write", "INSERT INTO unlocked (playerID, acheID, score, date) VALUES (:playerID, :acheID,"
                                        " :score, printf('%04d-%02d-%02d', :dateYear, :dateMonth, :dateDay))"),
    "resetPlayerScanImage": ("write", "UPDATE player SET scanImage = 0 WHERE id = :playerID"),
    "getPlayerUnlockedAchievement": ("bool", "SELECT COUNT(*) FROM unlocked u JOIN achievement a ON a.id = u.acheID"
                                             " WHERE u.playerID = :playerID AND a.gameID = :gameID AND a.rank = :acheRank"),
    "getAchievementId": ("int", "SELECT COALESCE((SELECT id FROM achievement WHERE gameID = :gameID AND rank = :acheRank), -1)"),
    "getGameAchievementCount": ("int", "SELECT COALESCE((SELECT acheCount FROM game WHERE id = :gameID), 0)"),
    "getAchievementExists": ("bool", "SELECT COUNT(*) FROM achievement WHERE gameID = :gameID AND rank = :acheRank"),
    "getPlayersList": ("list", "SELECT gamertag, id, gamerscore, '', scanImage FROM player ORDER BY id"),
    "getGamesListPerPlayer": ("list", "SELECT g.id, g.msid, g.name, MIN(p.gamertag) FROM game g"
                                      " JOIN achievement a ON a.gameID = g.id JOIN unlocked u ON u.acheID = a.id"
                                      " JOIN player p ON p.id = u.playerID WHERE g.id >= :gameID GROUP BY g.id ORDER BY g.id"),
}


def answer(name, params):
    fresh = not os.path.exists(DATABASE)
    with sqlite3.connect(DATABASE) as db:
        if fresh:
            for script in ("schema.sql", "seed.sql"):
                db.executescript(open(os.path.join(HERE, script), encoding="utf-8").read())
        kind, query = QUERIES[name]
        cursor = db.execute(query, params)
        if kind == "write":
            return "true" if cursor.rowcount > 0 else "false"
        rows = cursor.fetchall()
        if kind == "list":
            return ",".join(";".join(str(field) for field in row) for row in rows)
        if kind == "bool":
            return "true" if rows[0][0] > 0 else "false"
        return str(rows[0][0])


class Backdoor(Handler):
    def do_GET(self):
        url = urlsplit(self.path)
        name = os.path.basename(url.path)[:-len(".php")]
        if url.path == "/img/secret.jpg":
            self.reply(200, open(os.path.join(HERE, "secret.jpg"), "rb").read(), "image/jpeg")
        elif url.path.startswith("/backdoor/") and name in QUERIES:
            self.reply(200, answer(name, dict(parse_qsl(url.query))).encode("utf-8"), "text/plain; charset=utf-8")
        else:
            self.reply(404, b"not found", "text/plain")


serve(Backdoor)
