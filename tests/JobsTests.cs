/*
 * Runs each job class against the site database and an FTP folder under the directory named by
 * LANROTRO_STUB_DIR, then checks the database through DBInterface, the files uploaded to the FTP
 * folder, and the messages logged through the console list. Expected pictures are read from a
 * stubs folder next to the test output. Since xUnit builds a new instance for each test, the
 * constructor resets the database file and the picture folders before every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using lanrotro;
using lanrotroBrowserControl;
using Xunit;

namespace tests
{
    // Each menu job of main.cs, run through its own class against the stand-ins that stubs/run starts,
    // each from a fresh copy of the seed; what it left is read back through DBInterface and the FTP folder.
    public class JobsTests
    {
        /// <summary>
        /// This must be set, or the first Path.Combine in the constructor throws.
        /// </summary>
        private static readonly string Stand = Environment.GetEnvironmentVariable("LANROTRO_STUB_DIR");
        /// <summary>
        /// Four levels above the test output folder.
        /// </summary>
        private static readonly string Stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs");
        /// <summary>
        /// Each job logs by calling Add, so messages are kept in order and tests can check the last
        /// one.
        /// </summary>
        private readonly List<string> console = new List<string>();
        private readonly lanrotroBowserControl browser = new lanrotroBowserControl();

        public JobsTests()
        {
            // File.Delete ignores a missing file, but the recursive Directory.Delete on the next
            // line throws if www does not exist yet.
            File.Delete(Path.Combine(Stand, "site.db"));
            Directory.Delete(Path.Combine(Stand, "www"), true);
            Directory.CreateDirectory(Path.Combine(Stand, "www/ache_img/559"));
            Directory.CreateDirectory(Path.Combine(Stand, "www/box_img"));
            Directory.CreateDirectory(Path.Combine(Stand, "www/player_img"));
        }

        private static byte[] Ftp(string path)
        {
            return File.ReadAllBytes(Path.Combine(Stand, "www", path));
        }

        private static byte[] Picture(string name)
        {
            return File.ReadAllBytes(Path.Combine(Stubs, name));
        }

        [Fact]
        public void IncScanAllPlayersRecordsNewGamesAchievementsAndUnlocksThenStopsOnUnknownGamertag()
        {
            Scan scan = new Scan(console.Add, browser);
            // Wait returns false after 60 seconds, so a scan that never stops fails the test
            // instead of blocking it.
            Assert.True(Task.Run(() => scan.scanIncAllPlayer()).Wait(60000), "the scan did not stop");

            // Players are separated by commas and fields by semicolons; here every player ends
            // with 0, unlike the second player after the single-player scan.
            Assert.Equal("Hunter One;1;120;;0,Steady Two;2;100;;0,Ghost Three;3;0;;0", DBInterface.getPlayersList());
            Assert.Equal(Picture("blank.jpg"), Ftp("player_img/2.jpg"));
            Assert.DoesNotContain("--Game : Gamma Arena 0/1", console);
            Assert.Equal(4, DBInterface.getGameAchievementsCount(559));
            Assert.True(DBInterface.getAchievementExists(559, 4));
            Assert.Equal(3, DBInterface.getAchievementsUnlockedCount(1, 559));
            int newGame = DBInterface.getGameExists("1222222222");
            // The first new game takes id 561, after the games 559 and 560 that the other tests
            // use.
            Assert.Equal(561, newGame);
            Assert.Equal(2, DBInterface.getAchievementsUnlockedCount(1, newGame));
            Assert.Equal(Picture("blank.jpg"), Ftp("box_img/561.jpg"));
            Assert.Equal(Picture("blank.jpg"), Ftp("ache_img/561/1.jpg"));
            Assert.Equal(Picture("secret.jpg"), Ftp("ache_img/561/3.jpg"));
            Assert.Contains("---New achievement : Succès secret", console);
            Assert.Equal("Scan stoppé", console[console.Count - 1]);

            // Wait wraps any exception thrown inside the task in an AggregateException, so the
            // listing is expected to fail at this point.
            Task list = Task.Run(() => DBInterface.getGamesList());
            Assert.Throws<AggregateException>(() => list.Wait(60000));
        }

        [Fact]
        public void NoIncScanPlayerScansOnlyTheGamertagAskedAndKeepsThePictureToScanWhenItsUploadFails()
        {
            Scan scan = new Scan(console.Add, browser);
            Assert.True(Task.Run(() => scan.scanPlayer("Hunter One")).Wait(60000), "the scan did not stop");

            // The trailing 1 for the second player is what must survive the failed upload below.
            Assert.Equal("Hunter One;1;120;;0,Steady Two;2;100;;1,Ghost Three;3;0;;0", DBInterface.getPlayersList());
            Assert.Equal(3, DBInterface.getAchievementsUnlockedCount(1, 559));
            Assert.Equal(2, DBInterface.getAchievementsUnlockedCount(1, DBInterface.getGameExists("1222222222")));

            // This non-recursive delete only works if the first scan left the folder empty, and it
            // makes the next upload of a player picture fail.
            Directory.Delete(Path.Combine(Stand, "www/player_img"));
            // Called directly, so this scan has no timeout.
            scan.scanPlayer("Steady Two");
            Assert.Contains("-Gamer Picture ERROR", console);
            Assert.EndsWith("Steady Two;2;100;;1,Ghost Three;3;0;;0", DBInterface.getPlayersList());
        }

        [Fact]
        public void UpdateAchievementsPicturesUploadsEachGamesPicturesFromTheStartingId()
        {
            // Game 560 is the starting id, so it is uploaded and the lower id 559 is skipped, as
            // the next two asserts check.
            new UpdateAchievementsPictures(console.Add, browser).apply(560);

            Assert.Equal(Picture("blank.jpg"), Ftp("ache_img/560/2.jpg"));
            Assert.False(File.Exists(Path.Combine(Stand, "www/ache_img/559/1.jpg")));
        }

        [Fact]
        public void UpdateGameAchievementsPicturesUploadsTheSecretPictureForHiddenOnes()
        {
            UpdateAchievementsPictures job = new UpdateAchievementsPictures(console.Add, browser);
            // The three calls cover an existing game, a new one and one the site lacks; the final
            // message has to be "No achievement".
            job.apply("1111111111", "Hunter One");
            job.apply("1222222222", "Hunter One");
            job.apply("1333333333", "Hunter One");

            Assert.Equal(Picture("blank.jpg"), Ftp("ache_img/559/4.jpg"));
            Assert.Equal(Picture("secret.jpg"), Ftp("ache_img/559/3.jpg"));
            Assert.Contains("The game doesn't exists", console);
            Assert.Equal("No achievement", console[console.Count - 1]);
        }

        [Fact]
        public void AddGameAddsTheGameAndTheAchievementsTheSiteLacks()
        {
            AddGame job = new AddGame(console.Add, browser);
            job.apply("1222222222", "Hunter One");
            job.apply("1111111111", "Hunter One");
            // Only this last call is run under the 60-second limit.
            Assert.True(Task.Run(() => job.apply("1444444444", "Hunter One")).Wait(60000), "the job did not stop");
            Assert.Equal("No achievement", console[console.Count - 1]);

            int added = DBInterface.getGameExists("1222222222");
            Assert.True(DBInterface.getAchievementExists(added, 3));
            Assert.Equal(Picture("blank.jpg"), Ftp("box_img/" + added + ".jpg"));
            Assert.True(DBInterface.getAchievementExists(559, 4));
        }

        [Fact]
        public void ConnectSaysWhenTheSignInPageAsksToSignIn()
        {
            new Scan(console.Add, browser).connect();

            // Comparing the whole list requires that connect logs this one message and nothing
            // else.
            Assert.Equal(new[] { "Demande de connection" }, console);
        }

        [Fact]
        public void TestUploadsTheFixedTestFile()
        {
            // The blank picture is copied to this fixed source path first, overwriting any earlier
            // copy, so the upload has a known file to compare with.
            string src = "C:\\Users\\user\\Desktop\\img\\test.jpg";
            File.Copy(Path.Combine(Stubs, "blank.jpg"), src, true);

            Assert.True(DBInterface.ftpUpload(src, Constant.FTP_ACHE_IMG + "/" + "559" + "/" + "49" + ".jpg"));
            Assert.Equal(Picture("blank.jpg"), Ftp("ache_img/559/49.jpg"));
        }
    }
}
