/*
 * Checks that Extract.extractAchievements reads the player and achievement JSON published inside a
 * page script, and that each achievement is marked unlocked only when its EarnDates hold the
 * page's own player.
 */
using lanrotro;
using Xunit;

namespace tests
{
    public class ExtractTests
    {
        [Fact]
        public void UnlockedAndHiddenAchievementsAreReadForThePlayerOfThePage()
        {
            // The player list holds one gamertag, and of the two achievements only the first has
            // an earn date under that gamertag.
            string page = "<SCRIPT>\nbroker.publish(routes.activity.details.load, {\"Players\": [{\"Gamertag\": \"Hunter One\", "
                + "\"Gamerpic\": \"p.jpg\", \"Gamerscore\": 120, \"GameCount\": 2, \"PercentComplete\": 66}], \"Achievements\": ["
                + "{\"Id\": 3, \"TileUrl\": \"3.jpg\", \"Name\": \"Photo Finish\", \"Description\": \"Win.\", \"Score\": 35, \"IsHidden\": true, "
                + "\"EarnDates\": {\"Hunter One\": {\"EarnedOn\": \"2012-04-11T22:45:00\", \"IsOffline\": true}}}, "
                + "{\"Id\": 2, \"TileUrl\": \"2.jpg\", \"Name\": \"Pole\", \"Description\": \"First.\", \"Score\": 25, \"IsHidden\": false, "
                + "\"EarnDates\": {\"Steady Two\": {\"EarnedOn\": \"2012-01-01T00:00:00\", \"IsOffline\": false}}}]});\n</SCRIPT>";

            JSONData data = Extract.extractAchievements(page);

            Assert.Equal(120, data._player.Gamerscore);
            Assert.True(data._achievements[0].Unlocked && data._achievements[0].IsHidden && data._achievements[0].IsOffline);
            Assert.Equal(new System.DateTime(2012, 4, 11, 22, 45, 0), data._achievements[0].EarnedOn);
            // The second achievement was earned only by another gamertag, so it must stay locked
            // here.
            Assert.False(data._achievements[1].Unlocked);
            // Adding another call after the publish statement must still yield both achievements.
            Assert.Equal(2, Extract.extractAchievements(page.Replace(");\n", ");details.show();\n"))._achievements.Length);
        }
    }
}
