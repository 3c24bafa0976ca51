/*
 * Scan keeps the database in step with each player's Xbox Live activity page. It reads the player
 * list from DBInterface, loads the comparison page through the browser control, reads the total
 * gamerscore and the per-game blocks from the HTML with regular expressions, and records new
 * games, achievements and unlocks. Per-game achievement details come from a second page, which
 * scanAchievements fetches and Extract.extractAchievements turns into JSONData. scanPlayer walks
 * every game on the page. scanIncPlayer returns early when the stored gamerscore already matches,
 * and stops once the running _iFloatingGamerscore reaches the site total. All progress text goes
 * through the delegate given to the constructor.
 */
using System;
using System.Linq;
using System.Web;

using System.Text.RegularExpressions;
using System.Diagnostics;

using lanrotroBrowserControl;

namespace lanrotro
{
    class Scan
    {
        #region members

        public delegate void consoleWriteLineDelegate(string str);

        /// <summary>
        /// Base address of the activity comparison page; callers append the gamertag after
        /// replacing spaces with %20.
        /// </summary>
        private static string _urlCompareActivity = Constant.XBOX_LIVE + "/fr-FR/Activity?compareTo=";

        private consoleWriteLineDelegate _delConsole;
        private lanrotroBowserControl _browser;
        #endregion

        /// <summary>
        /// Per-scan record built from one database player record. _iFloatingGamerscore is a running
        /// total: scanIncPlayer seeds it with the stored gamerscore, and every newly recorded
        /// unlock adds its score, which drives the incremental stop check.
        /// </summary>
        private class PlayerInfo
        {
            public string _strGamertag;
            public int _iID;
            public int _iGamerscore;
            public int _iScanImage;
            public int _iFloatingGamerscore;
        }

        /// <summary>
        /// Neither argument is checked; a null delegate makes every consoleWriteLine call throw.
        /// </summary>
        public Scan(consoleWriteLineDelegate del, lanrotroBowserControl b)
        {
            _delConsole = del;
            _browser = b;
        }

        private void consoleWriteLine(string str)
        {
            _delConsole.Invoke(str);
        }

        /// <summary>
        /// Each comma-separated record holds semicolon-separated fields, of which indexes 0, 1, 2
        /// and 4 are read, so every record needs at least five fields and numeric values there. For
        /// example, "Alpha;3;1200;x;1" gives gamertag Alpha, ID 3, gamerscore 1200 and scan image
        /// 1.
        /// </summary>
        public void scanIncAllPlayer()
        {
            string[] players = DBInterface.getPlayersList().Split(new char[] { ',' });
            foreach (string p in players)
            {
                string[] player = p.Split(new char[] { ';' });

                PlayerInfo info = new PlayerInfo();
                

                info._strGamertag       = player[0];
                info._iID               = int.Parse(player[1]);
                info._iGamerscore       = int.Parse(player[2]);
                info._iScanImage        = int.Parse(player[4]);

                consoleWriteLine("scan " + info._strGamertag + ", ID=" + info._iID.ToString());
                bool ok = scanIncPlayer(info);

                // A false result means the activity page came back as "ERROR"; the loop ends there
                // and the remaining players are not scanned in this run.
                if (!ok)
                {
                    break;
                }

            }
        }

        /// <summary>
        /// Only reports the sign-in state. It navigates to the login address and checks the
        /// returned HTML for the lowercase text "sign in" (string.Contains is case-sensitive); it
        /// neither signs in nor returns a status.
        /// </summary>
        public void connect()
        {
            string url = Constant.LOGIN_LIVE + "/login.srf?wa=wsignin1.0&rpsnv=11&ct=1335528462&rver=6.0.5286.0&wp=MBI&wreply=https:%2F%2Flive.xbox.com:443%2Fxweb%2Flive%2Fpassport%2FsetCookies.ashx%3Frru%3Dhttps%253a%252f%252flive.xbox.com%252fen-US%252fAccount%252fSignin%253freturnUrl%253dhttp%25253a%25252f%25252fwww.xbox.com%25252fen-US%25252f&lc=1033&id=66262&cbcxt=0";

            string html = _browser.navigate(url);

            if(html.Contains("sign in"))
                consoleWriteLine("Demande de connection");
            else
                consoleWriteLine("Deja connecter");
        }

        /// <summary>
        /// Runs a full scan for every record whose first field equals the gamertag exactly,
        /// including duplicates. Nothing happens when no record matches, and unlike
        /// scanIncAllPlayer there is no early stop.
        /// </summary>
        public void scanPlayer(string gamertag)
        {
            string[] players = DBInterface.getPlayersList().Split(new char[] { ',' });
            foreach (string p in players)
            {
                string[] player = p.Split(new char[] { ';' });

                if (player[0] != gamertag)
                    continue;

                PlayerInfo info = new PlayerInfo();

                info._strGamertag   = player[0];
                info._iID           = int.Parse(player[1]);
                info._iGamerscore   = int.Parse(player[2]);
                info._iScanImage    = int.Parse(player[4]);

                consoleWriteLine("scan " + info._strGamertag + ", ID=" + info._iID.ToString());
                scanPlayer(info);
            }
        }

        /// <summary>
        /// Full scan: every game block on the activity page is processed whatever the stored
        /// gamerscore is, and the site total is written back at the end.
        /// </summary>
        private void scanPlayer(PlayerInfo player)
        {
            // Blanks the achievement view before the activity fetch, as scanAchievements does
            // before each details fetch.
            _browser.getWebPageAchievement("about:blank");
            string url = _urlCompareActivity + player._strGamertag.Replace(" ", "%20");

            // Charger la page et info sur la page
            string html = _browser.getWebPageActivity(url, player._strGamertag);
            // Captures the digits of the first stat div after the header item, which is read as
            // the player's total gamerscore.
            string pattern = "<LI class=header>.*?<DIV class=stat>([0-9]*)?</DIV>";
            Match m = Regex.Match(html, pattern, RegexOptions.Singleline);
            // The loop refetches until the match has exactly two groups, the whole match plus the
            // score. There is no retry cap here, unlike the five-attempt limit in
            // scanAchievements.
            while (m.Groups.Count != 2)
            {
                html = _browser.getWebPageActivity(url, player._strGamertag);
                m = Regex.Match(html, pattern, RegexOptions.Singleline);
            }
            // Modif gamerpic
            if (player._iScanImage == 1)
            {
                consoleWriteLine("-Update Gamer Picture");
                updateGamerPicture(html, player);
            }
            // Gamerscore 
            int totalGamerscore = int.Parse(m.Groups[1].Value);

            consoleWriteLine("-XBOXLIVE.com Gamerscore=" + totalGamerscore.ToString());
            consoleWriteLine("-CLAN-SITE.example Gamerscore=" + player._iGamerscore.ToString());

            // Recupere les info sur les jeux
            pattern = "<LI class=\"game.*?</LI>";
            // Each match is one game item, from `<LI class="game` up to the nearest following
            // `</LI>`, because the quantifier is lazy and Singleline lets it span lines.
            MatchCollection mColl = Regex.Matches(html, pattern, RegexOptions.Singleline);
         
            // pour chaque jeu
            for( int i=0; i<mColl.Count; i++ )
            {
                Match mg = mColl[i];

                // Info du jeu
                pattern = "<LI class=\"game ([0-9]*)?\".*?src=\"(.*)?\"></A>.*?<A class=gameTitle.*?>(.*)?</A></H3>.*?<DIV class=achievement><SPAN>([0-9]*)</SPAN>/<SPAN>([0-9]*)</SPAN>";
                Match gg = Regex.Match(mg.Groups[0].Value, pattern, RegexOptions.Singleline);

                if(gg.Groups.Count < 5)
                {
                    continue;
                }

                string gamemsid             = gg.Groups[1].Value;
                string gameurl              = gg.Groups[2].Value;
                string gamename             = gg.Groups[3].Value;
                int gameachievementlen      = int.Parse(gg.Groups[5].Value);
                int gameachievementunlocked = int.Parse(gg.Groups[4].Value);

                // The position shown is zero-based, so the first game prints as 0/N.
                consoleWriteLine("--Game : " + gamename + " " + i.ToString() + "/" + mColl.Count.ToString());
                
                // Vérifier si le jeux est dans la db
                int gameId = DBInterface.getGameExists(gamemsid);
                // getGameExists is read as returning -1 for an unknown id. A new game gets the
                // next free id, a row holding the site's achievement count, and an FTP image
                // directory named after that id; then every achievement from the details page is
                // inserted.
                if (gameId == -1)
                {
                    // Ajouter le jeu dans la db
                    consoleWriteLine("--New Game");
                    gameId = DBInterface.getNextValidIdForGame();
                    DBInterface.addNewGame(gameId, gamename, gameurl, gamemsid, gameachievementlen);
                    DBInterface.ftpCreateDirectory(Constant.FTP_ACHE_IMG + "/" + gameId.ToString());
                    
                    // Scanner les succes du jeu
                    JSONData json = scanAchievements(int.Parse(gamemsid), player);
                    foreach (JSONAchievement acheInfo in json._achievements)
                    {
                        // les sauvegarder dans la db
                        int acheId = DBInterface.getNextValidIdForAchievement();
                        // Hidden achievements are stored with fixed placeholder text and the
                        // shared hidden-tile URL. The real Id is kept, so later lookups by Id
                        // (getAchievementId, getAchievementExists) still find the row.
                        if (acheInfo.IsHidden)
                        {
                            DBInterface.addAchievementToGame(acheId, "Succès secret", "Ce succès est secret. Vous devez le déverrouiller pour en savoir plus.", main.UrlHiddenAchievement, acheInfo.Id, gameId);
                            consoleWriteLine("---New achievement : Succès secret");
                        }
                        else
                        {
                            DBInterface.addAchievementToGame(acheId, acheInfo.Name, acheInfo.Description, acheInfo.TileUrl, acheInfo.Id, gameId);
                            consoleWriteLine("---New achievement : " + acheInfo.Name);
                        }

                        // SI le succes est deverouille
                        if (acheInfo.Unlocked == false)
                            continue;
                        
                        // Sauvegarder dans la db
                        DBInterface.addUnlockedAchievement(player._iID, acheId, acheInfo.Score, acheInfo.EarnedOn);
                        
                        // Metre à jour le GAMERSCORE
                        player._iFloatingGamerscore += acheInfo.Score;
                        consoleWriteLine("---Unlocked achievement : " + acheInfo.Name);
                    }
                }
                else
                {
                    consoleWriteLine("--Old Game");
                    // Scanner les succes du jeu
                    JSONData json = scanAchievements(int.Parse(gamemsid), player);
                    
                    // s il y' a de nouveau succes
                    int dbAchievementsCount = DBInterface.getGameAchievementsCount(gameId);
                    // The list is extended only when the site reports more achievements than the
                    // database holds; an equal or smaller site count leaves it as is.
                    // updateAchievementsList inserts only the Ids not yet stored, then the stored
                    // count is set to the site count.
                    if (gameachievementlen > dbAchievementsCount)
                    {
                        // ajouter à la db
                        consoleWriteLine("---New achievements to the game");
                        updateAchievementsList(json, gameId);
                        DBInterface.updateGameAchievementsCount(gameId, gameachievementlen);
                    }

                    // Si il y a de nouveau succès debloqués
                    int dbAchievementsUnlocked = DBInterface.getAchievementsUnlockedCount(player._iID, gameId);
                    // Any difference triggers the unlock pass, not only an increase. For example,
                    // 10 stored and 12 on the site calls unlockAchievements, which records only
                    // the 2 not yet stored.
                    if (dbAchievementsUnlocked != gameachievementunlocked)
                    {
                        // Debloquer
                        consoleWriteLine("---New achievements unlocked");
                        unlockAchievements(json, gameId, player);
                    }
                }
            }
            
            // Modif du gamerscore
            DBInterface.updatePlayerGamerscore(player._iID, totalGamerscore);
        }

        /// <summary>
        /// Returns false only when the first activity fetch yields exactly "ERROR"; every other
        /// path returns true. That check happens once, before the retry loop, so pages fetched by
        /// the loop are not checked for "ERROR".
        /// </summary>
        private bool scanIncPlayer(PlayerInfo player)
        {
            _browser.getWebPageAchievement("about:blank");
            string url = _urlCompareActivity + player._strGamertag.Replace(" ", "%20");

            // Charger la page et info sur la page
            string html = _browser.getWebPageActivity(url, player._strGamertag);

            if (html == "ERROR")
            {
                consoleWriteLine("Scan stoppé");
                return false;
            }

            string pattern = "<LI class=header>.*?<DIV class=stat>([0-9]*)?</DIV>";
            Match m = Regex.Match(html, pattern, RegexOptions.Singleline);
            while (m.Groups.Count != 2)
            {
                html = _browser.getWebPageActivity(url, player._strGamertag);
                m = Regex.Match(html, pattern, RegexOptions.Singleline);
            }
            // Modif gamerpic
            if (player._iScanImage == 1)
            {
                consoleWriteLine("-Update Gamer Picture");
                updateGamerPicture(html, player);
            }
            // Gamerscore 
            int totalGamerscore = int.Parse(m.Groups[1].Value);

            consoleWriteLine("-XBOXLIVE.com Gamerscore=" + totalGamerscore.ToString());
            consoleWriteLine("-CLAN-SITE.example Gamerscore=" + player._iGamerscore.ToString());

            // Equal totals end the scan with no game read and no database write.
            if (totalGamerscore == player._iGamerscore)
                return true;

            // Starts the running total from the stored score, so each newly recorded unlock moves
            // it toward the site total.
            player._iFloatingGamerscore = player._iGamerscore;

            // Recupere les info sur les jeux
            pattern = "<LI class=\"game.*?</LI>";
            MatchCollection mColl = Regex.Matches(html, pattern, RegexOptions.Singleline);

            // pour chaque jeu
            for (int i = 0; i < mColl.Count; i++)
            {
                Match mg = mColl[i];

                // Checked before each game. For example, with 1200 stored and 1250 on the site, a
                // game whose new unlocks add 50 reaches 1250, and the next iteration writes the
                // total and returns. With 1300 stored and 1250 on the site, the first iteration
                // already stops and writes 1250.
                if (player._iFloatingGamerscore >= totalGamerscore)
                {
                    DBInterface.updatePlayerGamerscore(player._iID, totalGamerscore);
                    return true;
                }

                // Info du jeu
                pattern = "<LI class=\"game ([0-9]*)?\".*?src=\"(.*)?\"></A>.*?<A class=gameTitle.*?>(.*)?</A></H3>.*?<DIV class=achievement><SPAN>([0-9]*)</SPAN>/<SPAN>([0-9]*)</SPAN>";
                Match gg = Regex.Match(mg.Groups[0].Value, pattern, RegexOptions.Singleline);

                if (gg.Groups.Count < 5)
                {
                    continue;
                }

                string gamemsid = gg.Groups[1].Value;
                string gameurl = gg.Groups[2].Value;
                string gamename = gg.Groups[3].Value;
                int gameachievementlen = int.Parse(gg.Groups[5].Value);
                int gameachievementunlocked = int.Parse(gg.Groups[4].Value);

                consoleWriteLine("--Game : " + gamename + " " + i.ToString() + "/" + mColl.Count.ToString());

                // Vérifier si le jeux est dans la db
                int gameId = DBInterface.getGameExists(gamemsid);
                if (gameId == -1)
                {
                    // Ajouter le jeu dans la db
                    consoleWriteLine("--New Game");
                    gameId = DBInterface.getNextValidIdForGame();
                    DBInterface.addNewGame(gameId, gamename, gameurl, gamemsid, gameachievementlen);
                    DBInterface.ftpCreateDirectory(Constant.FTP_ACHE_IMG + "/" + gameId.ToString());

                    // Scanner les succes du jeu
                    JSONData json = scanAchievements(int.Parse(gamemsid), player);
                    foreach (JSONAchievement acheInfo in json._achievements)
                    {
                        // les sauvegarder dans la db
                        int acheId = DBInterface.getNextValidIdForAchievement();
                        if (acheInfo.IsHidden)
                        {
                            DBInterface.addAchievementToGame(acheId, "Succès secret", "Ce succès est secret. Vous devez le déverrouiller pour en savoir plus.", main.UrlHiddenAchievement, acheInfo.Id, gameId);
                            consoleWriteLine("---New achievement : Succès secret");
                        }
                        else
                        {
                            DBInterface.addAchievementToGame(acheId, acheInfo.Name, acheInfo.Description, acheInfo.TileUrl, acheInfo.Id, gameId);
                            consoleWriteLine("---New achievement : " + acheInfo.Name);
                        }

                        // SI le succes est deverouille
                        if (acheInfo.Unlocked == false)
                            continue;

                        // Sauvegarder dans la db
                        DBInterface.addUnlockedAchievement(player._iID, acheId, acheInfo.Score, acheInfo.EarnedOn);

                        // Metre à jour le GAMERSCORE
                        player._iFloatingGamerscore += acheInfo.Score;
                        consoleWriteLine("---Unlocked achievement : " + acheInfo.Name);
                    }
                }
                else
                {
                    consoleWriteLine("--Old Game");

                    // Scanner les succes du jeu
                    JSONData json = scanAchievements(int.Parse(gamemsid), player);

                    // s il y' a de nouveau succes
                    int dbAchievementsCount = DBInterface.getGameAchievementsCount(gameId);
                    if (gameachievementlen > dbAchievementsCount)
                    {
                        // ajouter à la db
                        consoleWriteLine("---New achievements to the game");
                        updateAchievementsList(json, gameId);
                        DBInterface.updateGameAchievementsCount(gameId, gameachievementlen);
                    }

                    // Si il y a de nouveau succès debloqués
                    int dbAchievementsUnlocked = DBInterface.getAchievementsUnlockedCount(player._iID, gameId);
                    if (dbAchievementsUnlocked != gameachievementunlocked)
                    {
                        // Debloquer
                        consoleWriteLine("---New achievements unlocked");
                        unlockAchievements(json, gameId, player);
                    }
                }
            }

            // Modif du gamerscore
            DBInterface.updatePlayerGamerscore(player._iID, totalGamerscore);

            // Reached when the running total never reaches the site total, or when no game block
            // matched; the site total has already been written above.
            return true;
        }

        /// <summary>
        /// Without Singleline, `.` does not cross line breaks, so the image tag and the closing
        /// `&lt;/A&gt;` must sit on one line. Substring drops the first character and the last two:
        /// a capture of `"abc"&gt;` (length 6) gives `abc`. A capture shorter than three characters
        /// makes Substring throw.
        /// </summary>
        private void updateGamerPicture(string html, PlayerInfo player)
        {
            string pattern          = "<IMG class=gamerpic.*?src=(.*)? </A>";
            Match m                 = Regex.Match(html, pattern);

            if (m.Groups.Count != 2)
                return;

            string imgUrl       = m.Groups[1].Value.Substring(1, m.Groups[1].Value.Length - 3);            
            // The picture is saved under the player's numeric ID. On failure the scan image flag
            // is left set, so the next scan of that player tries again.
            bool bresult = DBInterface.getImg(imgUrl,  Constant.FTP_PLAYER_IMG + "/" + player._iID.ToString() + ".jpg");

            if (bresult)
            {
                DBInterface.resetPlayerScanImage(player._iID);
                consoleWriteLine("-Gamer Picture saved");
            }
            else
                consoleWriteLine("-Gamer Picture ERROR");
        }

        /// <summary>
        /// Skips locked achievements and those already recorded for this player and game. It maps
        /// the site Id to the database achievement id through getAchievementId, and adds each
        /// recorded score to the running total that scanIncPlayer's stop check reads.
        /// </summary>
        private void unlockAchievements(JSONData json, int gameId, PlayerInfo player)
        {
            foreach (JSONAchievement info in json._achievements)
            {
                if (info.Unlocked == false)
                    continue;

                bool bExists = DBInterface.getPlayerUnlockedAchievement(player._iID, gameId, info.Id);
                if (bExists == true)
                    continue;

                int achievementId = DBInterface.getAchievementId(gameId, info.Id);

                DBInterface.addUnlockedAchievement(player._iID, achievementId, info.Score, info.EarnedOn);

                player._iFloatingGamerscore += info.Score;

                consoleWriteLine("---Unlocked achievement : " + info.Name);

            }
        }

        /// <summary>
        /// Inserts only achievements whose Id is missing for the game, using the same hidden
        /// placeholder rule as a new game. It records no unlocks.
        /// </summary>
        private void updateAchievementsList(JSONData json, int gameId)
        {
            foreach (JSONAchievement info in json._achievements)
            {
                bool bExists = DBInterface.getAchievementExists(gameId, info.Id);
                if (bExists == true)
                    continue;

                int achievementId = DBInterface.getNextValidIdForAchievement();
                if (info.IsHidden)
                {
                    DBInterface.addAchievementToGame(achievementId, "Succès secret", "Ce succès est secret. Vous devez le déverrouiller pour en savoir plus.", main.UrlHiddenAchievement, info.Id, gameId);
                    consoleWriteLine("---New achievement : Succès secret");
                }
                else
                {
                    DBInterface.addAchievementToGame(achievementId, info.Name, info.Description, info.TileUrl, info.Id, gameId);
                    consoleWriteLine("---New achievement : " + info.Name);
                }
            }
        }

        /// <summary>
        /// The regex match only tests whether the details payload is present. The data itself comes
        /// from Extract.extractAchievements applied to the whole HTML.
        /// </summary>
        private JSONData scanAchievements(int gameMSID, PlayerInfo player)
        {
            // Delete last web page
            _browser.getWebPageAchievement("about:blank");
            // Link
            string url      = Constant.XBOX_LIVE + "/fr-FR/Activity/Details?titleId=" + gameMSID
                            + "&compareTo=" + player._strGamertag.Replace(" ", "%20");
            // Page loading
            string html     = _browser.getWebPageAchievement(url);
            // Recupération résultat
            string pattern  = "broker\\.publish\\(routes\\.activity\\.details\\.load, (.*)?\\);";
            Match m         = Regex.Match(html, pattern);
            // tries++ < 5 tests 1 through 4 before failing, so the page loads at most five times:
            // one initial load plus four retries. Extraction runs even if the pattern never
            // matched.
            int tries = 1;
            while (m.Groups.Count < 2 && tries++ < 5)
            {
                html = _browser.getWebPageAchievement(url);
                m = Regex.Match(html, pattern);
            }
            // Extraire les données du JSON
            JSONData ret = Extract.extractAchievements(html);
            // A null result becomes an empty array, so callers' loops run zero times; a new game
            // is still kept, with no achievements.
            if (ret == null)
            {
                consoleWriteLine("---No achievement");
                ret = new JSONData();
                ret._achievements = new JSONAchievement[0];
            }

            return ret;
        }
    }
}
