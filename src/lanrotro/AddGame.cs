/*
 * Imports one game's achievements for a gamertag into the database. apply reads the activity page
 * through the shared browser control, finds the game block whose id equals msid, and adds the game
 * if the database lacks it. It then calls scanAchievements for the details page and inserts each
 * achievement not yet stored. Progress goes to the console delegate given at construction.
 */
using System;
using System.Text.RegularExpressions;

namespace lanrotro
{
    class AddGame
    {
        public delegate void consoleWriteLineDelegate(string str);
        private consoleWriteLineDelegate _delConsole;
        private lanrotroBrowserControl.lanrotroBowserControl _browser;

        public AddGame(consoleWriteLineDelegate del, lanrotroBrowserControl.lanrotroBowserControl b)
        {
            _delConsole = del;
            _browser = b;
        }

        private void log(string str)
        {
            _delConsole(str);
        }

        /// <summary>
        /// Only the first block whose id equals msid is handled, since the loop returns after it;
        /// if none matches, nothing is written.
        /// </summary>
        public void apply(string msid, string gamertag)
        {
            string query = Constant.XBOX_LIVE + "/fr-FR/Activity?compareTo=" + gamertag.Replace(" ", "%20");
            string html = _browser.getWebPageActivity(query, gamertag);
            string pattern = "<LI class=\"game.*?</LI>";
            MatchCollection col = Regex.Matches(html, pattern, RegexOptions.Singleline);
            for (int i = 0; i < col.Count; i++)
            {
                Match m = col[i];
                // Group 1 is the game id, 2 the box image URL, 3 the title, and 4 and 5 the two
                // achievement counts.
                pattern = "<LI class=\"game ([0-9]*)?\".*?src=\"(.*)?\"></A>.*?<A class=gameTitle.*?>(.*)?</A></H3>.*?<DIV class=achievement><SPAN>([0-9]*)</SPAN>/<SPAN>([0-9]*)</SPAN>";
                Match mLI = Regex.Match(m.Groups[0].Value, pattern, RegexOptions.Singleline);
                if (mLI.Groups[1].Value != msid) continue;

                string gameMSID = mLI.Groups[1].Value, gameBoxUrl = mLI.Groups[2].Value, gameName = mLI.Groups[3].Value;
                // The stored achievement count is the second number in the block, so "12/50"
                // stores 50.
                int gameAcheCount = int.Parse(mLI.Groups[5].Value);

                int idGame = DBInterface.getGameExists(msid);
                if (idGame == -1)
                {
                    log("--New Game");
                    idGame = DBInterface.getNextValidIdForGame();
                    DBInterface.addNewGame(idGame, gameName, gameBoxUrl, gameMSID, gameAcheCount);
                }

                JSONData data = this.scanAchievements(msid, gamertag);
                if (data == null)
                {
                    log("No achievement");
                    return;
                }

                // The folder is named after the database id, not msid.
                DBInterface.ftpCreateDirectory(Constant.FTP_ACHE_IMG + "/" + idGame.ToString());
                foreach (JSONAchievement achiev in data._achievements)
                {
                    bool existAch = DBInterface.getAchievementExists(idGame, achiev.Id);
                    if (existAch) continue;

                    int id = DBInterface.getNextValidIdForAchievement();
                    // Hidden achievements keep their real Id but get fixed placeholder text and
                    // image, not the data returned for them.
                    if (achiev.IsHidden)
                    {
                        DBInterface.addAchievementToGame(id, "Succès secret", "Ce succès est secret. Vous devez le déverrouiller pour en savoir plus.", main.UrlHiddenAchievement, achiev.Id, idGame);
                        log("---New achievement : Succès secret");
                        continue;
                    }
                    DBInterface.addAchievementToGame(id, achiev.Name, achiev.Description, achiev.TileUrl, achiev.Id, idGame);
                    log("---New achievement : " + achiev.Name);
                }
                return;
            }
        }

        private JSONData scanAchievements(string gameMSID, string gamertag)
        {
            _browser.getWebPageAchievement("about:blank");
            string query = Constant.XBOX_LIVE + "/fr-FR/Activity/Details?titleId=" + gameMSID + "&compareTo=" + gamertag.Replace(" ", "%20");
            string html = _browser.getWebPageAchievement(query);
            string pattern = "broker\\.publish\\(routes\\.activity\\.details\\.load, (.*)?\\);";

            Match m = Regex.Match(html, pattern);
            int tries = 1;
            // tries starts at 1 and is tested before it increments, so there are up to four
            // refetches, five loads in all.
            while (!m.Success && tries++ < 5)
            {
                html = _browser.getWebPageAchievement(query);
                m = Regex.Match(html, pattern);
            }

            // Extraction runs on the last page even when the pattern never matched; the match only
            // decides whether to fetch again.
            JSONData data = Extract.extractAchievements(html);
            return data;
        }


    }
}
