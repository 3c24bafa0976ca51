/*
 * Downloads achievement tile images into per-game FTP directories named by the game's database id,
 * saving each as the achievement Id with a .jpg extension. apply(int) walks the game and player
 * records from getGamesListPerPlayer, fetching each game's details page compared against the
 * record's gamertag. apply(string, string) does the same for one game by its id, only when the
 * database already knows it, and saves the shared hidden image for hidden achievements.
 */
using System;
using System.IO;
using System.Web;

using lanrotroBrowserControl;

using System.Diagnostics;

namespace lanrotro
{
    class UpdateAchievementsPictures
    {
        #region members

        public delegate void consoleWriteLineDelegate(string str);

        /// <summary>
        /// Field positions within one semicolon-separated game record.
        /// </summary>
        private enum eGameField
        {
            eGameId = 0,
            eGameMsid = 1,
            eGameName = 2,
            eGamertag = 3,
        }

        private consoleWriteLineDelegate delConsole;
        private lanrotroBowserControl browser;
        #endregion

        public UpdateAchievementsPictures(consoleWriteLineDelegate del, lanrotroBowserControl b)
        {
            delConsole = del;
            browser = b;
        }

        private void consoleWriteLine(string str)
        {
            delConsole.Invoke(str);
        }

        /// <summary>
        /// Processes every record from getGamesListPerPlayer for the given start id. The gamertag
        /// goes into the address as stored, without replacing spaces. Games whose details yield
        /// null are skipped after their log line. Hidden achievements here use their TileUrl.
        /// </summary>
        public void apply(int startGameID)
        {
            // Recupere les jeux et les player corresment associé
            string[] games = DBInterface.getGamesListPerPlayer(startGameID).Split(new char[] { ',' });
            foreach (string g in games)
            {
                string[] game = g.Split(new char[] { ';' });

                consoleWriteLine(game[(int)eGameField.eGameId] + " - " + game[(int)eGameField.eGameName] + " - " + game[(int)eGameField.eGamertag]);
             
                // Delete last web page
                browser.getWebPageAchievement("about:blank");

                // Créer le lien de requête JSON
                string url = Constant.XBOX_LIVE + "/fr-FR/Activity/Details?titleId="
                    + game[(int)eGameField.eGameMsid]
                    + "&compareTo=" + game[(int)eGameField.eGamertag];
                // Lancer la requêt
                string html = browser.getWebPageAchievement(url);
                // Convertir le JSON en donné reconnues par l application 
                JSONData json = Extract.extractAchievements(html);

                if (json == null)
                    continue;   // passer au jeu suivant

                // Créer le répertoire pour les image
                DBInterface.ftpCreateDirectory(Constant.FTP_ACHE_IMG + "/" + game[(int)eGameField.eGameId]);
                // Changer les url dans la db
                foreach (JSONAchievement ache in json._achievements)
                {
                    
                    // Sauvegarder l image
                    DBInterface.getImg(ache.TileUrl, Constant.FTP_ACHE_IMG + "/" + game[(int)eGameField.eGameId] + "/" + ache.Id.ToString() + ".jpg");
                    // Printed after each getImg call whatever that call returned.
                    consoleWriteLine("--" + ache.Id + " saved");
                }
            }
        }

        /// <summary>
        /// gameExists holds the game's database id and doubles as its directory name. There is a
        /// single fetch with no retry.
        /// </summary>
        public void apply(string msid, string gamertag)
        {
            consoleWriteLine("Update game : " + msid + " with " + gamertag);

            int gameExists = DBInterface.getGameExists(msid);

            if (gameExists == -1)
            {
                consoleWriteLine("The game doesn't exists");
            }
            else
            {
                browser.getWebPageAchievement("about:blank");

                // Créer le lien de requête JSON
                string url = Constant.XBOX_LIVE + "/fr-FR/Activity/Details?titleId="
                        + msid
                        + "&compareTo=" + gamertag.Replace(" ", "%20");
                // Lancer la requêt
                string html = browser.getWebPageAchievement(url);
                
                // Convertir le JSON en donné reconnues par l application 
                JSONData json = Extract.extractAchievements(html);

                if (json == null)
                {
                    consoleWriteLine("No achievement");
                }
                else
                {
                    // Créer le répertoire pour les image
                    if (!DBInterface.ftpCreateDirectory(Constant.FTP_ACHE_IMG + "/" + gameExists))
                        return;

                    consoleWriteLine("Directory created");

                    foreach (JSONAchievement ache in json._achievements)
                    {
                        // Hidden achievements get the shared hidden-tile image in place of their
                        // own tile.
                        if (ache.IsHidden)
                        {
                            DBInterface.getImg(main.UrlHiddenAchievement, Constant.FTP_ACHE_IMG + "/" + gameExists + "/" + ache.Id.ToString() + ".jpg");
                        }
                        else
                        {
                            DBInterface.getImg(ache.TileUrl, Constant.FTP_ACHE_IMG + "/" + gameExists + "/" + ache.Id.ToString() + ".jpg");
                        }

                        consoleWriteLine("--Picture : " + ache.Id + " saved");
                    }
                }
            }
        }
    }
}
