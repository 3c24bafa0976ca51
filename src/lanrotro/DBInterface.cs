/*
 * Handles every call this program makes to its web back end and FTP store. Query helpers append a
 * PHP script name and a query string to _serverName and send the URL through request. They then
 * parse the plain-text reply with int.Parse or bool.Parse, or return it unchanged for the list
 * calls. Images take two hops: download saves the remote file locally, then ftpUpload pushes it to
 * an FTP path built from Constant values. addNewGame and addAchievementToGame run that image copy
 * before registering the row. Every member is static and shares the fixed credentials and base
 * addresses, so no setup call is needed first.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Web; //pour UrlEncode()


namespace lanrotro
{
    class DBInterface
    {
        //Les informations du ftptserver
        private static string _ftpURL = Constant.FTP; //ADRESSE DU FTP
        /// <summary>
        /// Login sent by ftpUpload and ftpCreateDirectory on each FTP request, together with
        /// _ftpPwd.
        /// </summary>
        private static string _ftpUser = "<FTP_USER>"; //LE LOGIN
        private static string _ftpPwd = "<FTP_PASSWORD>"; //LE MOT DE PASS

        //L'adresse de la BD
        private static string _serverName = Constant.SITE + "/backdoor/";

        //Permet d'effectuée une requete au serveur (PHP + SQL)
        private static string request(string url)
        {
            // Stays null until a GetResponse succeeds; the loop below exits only with a response
            // or by rethrowing.
            WebResponse response = null;

            bool connected = false;
            // Counts failed attempts, so the request is tried at most five times.
            int tries = 0;
            while (!connected)
            {
                try
                {
                    // Send the request to the server.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                    // Set the user agent.
                    request.UserAgent = "PLAYBOT";

                    // Get the response.
                    response = request.GetResponse();
                    connected = true;
                }
                catch (Exception)
                {
                    // Pre-increment means failures 1 to 4 sleep one second and retry, while the
                    // fifth rethrows the original exception. That throw reaches the query helpers'
                    // callers, because none of the helpers catch it.
                    if (++tries == 5)
                        throw;
                    System.Threading.Thread.Sleep(1000);
                }
            }

            // The whole body is read as one string. int.Parse and bool.Parse in the callers accept
            // surrounding whitespace, but any other extra text makes them throw FormatException.
            StreamReader myStreamReader = new StreamReader(response.GetResponseStream());

            // Read the character data.
            string message = myStreamReader.ReadToEnd();

            // Close the dump stream
            myStreamReader.Close();

            return message;
        }

        //Permet de chercher une image sur le net
        public static bool download(string src, string dest)
        {
            // Any failure, such as a bad URL, an HTTP error or an unwritable destination, is
            // caught and reported as false. DownloadFile replaces dest if it already exists.
            try
            {
                WebClient webClient = new WebClient();

                webClient.DownloadFile(src, dest);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //Permet de télécharger un fichiers vers le ftpserver
        public static bool ftpUpload(string src, string dest)
        {
            // chargement du fichier à envoyer dans un tableau de byte
            FileStream fileStream = new FileStream(src, FileMode.Open, FileAccess.Read);
            // src is opened outside any try, so a missing or locked file throws to the caller
            // instead of returning false. The file is buffered whole so ContentLength can be set
            // before sending.
            long fileLength = fileStream.Length;
            byte[] tabFileContent = new byte[fileLength];
            fileStream.Read(tabFileContent, 0, (int)fileLength);
            fileStream.Close();

            // Création de la requête
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(dest);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            // Active mode makes the server open the data connection back to this machine. Binary
            // mode keeps image bytes unaltered, and KeepAlive false drops the control connection
            // after this request.
            request.UsePassive = false;
            request.UseBinary = true;
            request.KeepAlive = false;


            // Identification
            request.Credentials = new NetworkCredential(_ftpUser, _ftpPwd);

            // Taille du fichier avant envoi
            request.ContentLength = tabFileContent.Length;

            Stream ftpStream = null;

            try
            {
                ftpStream = request.GetRequestStream();
                ftpStream.Write(tabFileContent, 0, tabFileContent.Length);
                // Closing the request stream ends the upload. GetResponse then makes a server-side
                // rejection surface as an exception, which becomes false.
                ftpStream.Close();

                WebResponse response = request.GetResponse();
                response.Close();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //Charge une image du net vers le ftpserver
        public static bool getImg(string src, string dest)
        {
            // Every call reuses and overwrites this one file in the current working directory, and
            // it is left on disk afterwards.
            string localfile = "./temp.jpg";
            bool dl = download(src, localfile);
            if (!dl)
                return false;

            // The upload is skipped when the download fails, so false can come from either step.
            return ftpUpload(localfile, dest);
        }

        public static bool ftpCreateDirectory(string directory)
        {
            WebRequest request = WebRequest.Create(directory);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = new NetworkCredential(_ftpUser, _ftpPwd);

            try
            {
                request.GetResponse().Close();

                return true;

            }
            catch (WebException ex)
            {
                // ex.Response is null when no FTP reply arrived at all, for example on a
                // connection failure.
                FtpWebResponse response = (FtpWebResponse)ex.Response;
                // A 550 reply counts as success, so asking for a directory that may already exist
                // does not report failure.
                if (response != null && response.StatusCode ==
                    FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    response.Close();
                    return true;
                }
                if (response != null)
                    response.Close();
                // Any other FTP error is shown in a message box and the method returns false.
                // Exceptions other than WebException are not caught here.
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }

            return false;
        }

        //Renvoie le nombre d'achevements débloqués par un joueur pour un jeu
        public static int getAchievementsUnlockedCount(int playerID, int gameID)
        {
            string cmd = "getAchievementsUnlockedCount.php";
            // Integer IDs are concatenated as decimal text. For example, playerID 12 and gameID
            // 559 give _serverName + "getAchievementsUnlockedCount.php?playerID=12&gameID=559".
            string url = _serverName + cmd + "?playerID=" + playerID + "&gameID=" + gameID;
            string res = request(url);
            return int.Parse(res);
        }

        public static bool updatePlayerGamerscore(int playerID, int gamerscore)
        {
            string cmd = "updatePlayerGamerscore.php";
            string url = _serverName + cmd + "?playerID=" + playerID + "&gamerscore=" + gamerscore;
            string res = request(url);
            // The reply must read true or false in any letter case. Anything else throws
            // FormatException.
            return bool.Parse(res);
        }

        public static bool updateGameAchievementsCount(int gameID, int acheCount)
        {
            string cmd = "updateGameAchievementsCount.php";
            string url = _serverName + cmd + "?gameID=" + gameID + "&acheCount=" + acheCount;
            string res = request(url);
            return bool.Parse(res);
        }


        //Renvoie l'id d'un jeu si le jeu existe sinon 0
        public static int getGameExists(string msid)
        {
            string cmd = "getGameExists.php";
            // msid is appended without URL encoding, so it must already be valid inside a query
            // string.
            string url = _serverName + cmd + "?msid=" + msid;
            string res = request(url);
            return int.Parse(res);
        }
        //Renvoie le prochain id valide pour un jeu
        public static int getNextValidIdForGame()
        {
            string cmd = "getNextValidIdForGame.php";
            string url = _serverName + cmd;
            string res = request(url);
            return int.Parse(res);
        }
        //Renvoie le prochain id valide pour un achievements
        public static int getNextValidIdForAchievement()
        {
            string cmd = "getNextValidIdForAchievement.php";
            string url = _serverName + cmd;
            string res = request(url);
            return int.Parse(res);
        }
        //Permet d'ajouter un jeu a la bd
        public static bool addNewGame(int gameID, string gameName, string gameImg, string gameMsid, int gameAcheCount)
        {
            // link keeps the raw image address for the download, because gameImg is rewritten for
            // the query string below.
            string link = gameImg; //Pour le ftp

            gameName = HttpUtility.UrlEncode(gameName);
            gameImg = HttpUtility.UrlEncode(gameImg);

            // The box art is stored as the game ID plus ".jpg", so gameID 559 gives
            // Constant.FTP_BOX_IMG + "/559.jpg". The boolean result of the copy is not used, so
            // the database call below runs whether or not the copy succeeded.
            getImg(link, Constant.FTP_BOX_IMG+"/" + gameID + ".jpg");

            gameImg = HttpUtility.UrlPathEncode(gameImg);

            string cmd = "addNewGame.php";
            string url = _serverName + cmd + "?gameID=" + gameID + "&gameName=" + gameName + "&gameImg=" + gameImg + "&gameMsid=" + gameMsid + "&gameAcheCount=" + gameAcheCount;
            string res = request(url);
            return bool.Parse(res);
        }
        //Permet d'ajouter un achevement a la BD
        public static bool addAchievementToGame(int acheID, string acheName, string acheDesc, string acheImg, int acheRank, int gameID)
        {
            // Name and description are encoded before the image step, so spaces and ampersands in
            // them cannot split the query string.
            acheName = HttpUtility.UrlEncode(acheName);
            acheDesc = HttpUtility.UrlEncode(acheDesc);

            string link = acheImg; //Pour le ftp

            // Each game gets its own folder with files named by rank, so gameID 559 and rank 49
            // give Constant.FTP_ACHE_IMG + "/559/49.jpg". That folder has to exist on the server
            // for the upload to succeed.
            getImg(link, Constant.FTP_ACHE_IMG + "/" + gameID + "/" + acheRank + ".jpg");

            acheImg = HttpUtility.UrlPathEncode(acheImg);

            string cmd = "addAchievementToGame.php";
            string url = _serverName + cmd + "?acheName=" + acheName + "&acheDesc=" + acheDesc + "&acheImg=" + acheImg + "&acheRank=" + acheRank + "&gameID=" + gameID + "&acheID=" + acheID;
            string res = request(url);
            return bool.Parse(res);
        }

        //Permet de rajouter un achievements aux achievements comleters
        public static bool addUnlockedAchievement(int playerID, int acheID, int score, DateTime date)
        {
            //Send bd
            string cmd = "addUnlockedAchievement.php";
            string url = _serverName + cmd;
            string res;

            // The date travels as three integer fields, so the time of day and the DateTime kind
            // are not sent.
            url += "?playerID=" + playerID + "&acheID=" + acheID + "&score=" + score + "&dateDay=" + date.Day + "&dateMonth=" + date.Month + "&dateYear=" + date.Year;
            res = request(url);

            return bool.Parse(res);
        }

    
        //Permet de reseter une image fournie en cas d'erreur
        public static bool resetPlayerScanImage(int playerID)
        {
            string cmd = "resetPlayerScanImage.php";
            string url = _serverName + cmd;

            url += "?playerID=" + playerID;
            string res = request(url);

            return bool.Parse(res);
        }

        //Permet de savoir si un joueur a un certain achievements
        public static bool getPlayerUnlockedAchievement(int playerID, int gameID, int acheRank)
        {
            string cmd = "getPlayerUnlockedAchievement.php";
            // Identifies the achievement by game and rank rather than by its ID. getAchievementId
            // turns the same pair into an ID.
            string url = _serverName + cmd + "?playerID=" + playerID + "&gameID=" + gameID + "&acheRank=" + acheRank;
            string res = request(url);
            return bool.Parse(res);
        }
        //Renvoie l'id de l'achevement
        public static int getAchievementId(int gameID, int acheRank)
        {
            string cmd = "getAchievementId.php";
            string url = _serverName + cmd + "?gameID=" + gameID + "&acheRank=" + acheRank;
            string res = request(url);
            return int.Parse(res);
        }

        //Renvoie le nombre d'achievements d'un jeu
        public static int getGameAchievementsCount(int gameID)
        {
            string cmd = "getGameAchievementCount.php";
            string url = _serverName + cmd + "?gameID=" + gameID;
            string res = request(url);
            return int.Parse(res);
        }
        //Savoir si l'achievements existe
        public static bool getAchievementExists(int gameID, int acheRank)
        {
            string cmd = "getAchievementExists.php";
            string url = _serverName + cmd + "?gameID=" + gameID + "&acheRank=" + acheRank;
            string res = request(url);
            return bool.Parse(res);
        }

        //Renvoie la liste des joueurs connus
        public static string getPlayersList()
        {
            string cmd = "getPlayersList.php";
            string url = _serverName + cmd;
            // The reply is returned unparsed, so the caller owns its format.
            string res = request(url);
            return res;
        }

        //Renvoie les infos sur les jeux
        public static string getGamesList()
        {
            string cmd = "getGamesList.php";
            string url = _serverName + cmd;
            string res = request(url);
            return res;
        }
        public static string getGamesListPerPlayer(int startGameID)
        {
            // Here the query string is built into cmd before the base address is prepended, which
            // yields the same URL shape as the other helpers.
            string cmd = "getGamesListPerPlayer.php" + "?gameID=" + startGameID;
            string url = _serverName + cmd;
            string res = request(url);
            return res;
        }
    }
}
