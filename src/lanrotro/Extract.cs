/*
 * Reads one player's profile and achievement list out of a fetched page's source text. A regular
 * expression captures the JSON object passed to broker.publish for routes.activity.details.load,
 * and Json.NET parses it. The values are then copied into a JSONData holding a JSONPlayer and an
 * array of JSONAchievement. Only the first entry of Players is read. An achievement is marked
 * unlocked when its EarnDates object has a key equal to that player's gamertag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

namespace lanrotro
{
    static class Extract
    {
        public static JSONData extractAchievements(string input)
        {
            // This regex will find the "broker.publish" call containing the JSON we are looking for.
            string regex = @"broker\.publish\(routes\.activity\.details\.load, (\{.*?\})\);";

            // Find our match.
            Match match = Regex.Match(input, regex);
            if (match.Groups.Count < 2)
                return null;

            JSONData data = new JSONData();

            // The lazy .*? ends at the first "}" that is followed by ");". Because "." does not
            // match newlines here, the captured object has to sit on a single line of the input.
            JObject json = (JObject)JsonConvert.DeserializeObject(match.Groups[1].Value);

            // Get the player data.
            JArray players = (JArray)json["Players"];
            // Only the first player is used, and an empty Players array throws.
            JObject player = (JObject)players[0];

            JSONPlayer jplayer = new JSONPlayer();
            jplayer.Gamertag = (string)player["Gamertag"];
            jplayer.Gamerpic = (string)player["Gamerpic"];
            // (int) casts throw when the key is missing or its value is null, whereas (string)
            // casts yield null.
            jplayer.Gamerscore = (int)player["Gamerscore"];
            jplayer.GameCount = (int)player["GameCount"];
            jplayer.PercentComplete = (int)player["PercentComplete"];

            data._player = jplayer;

            // Find our achievements.
            JArray achievements = (JArray)json["Achievements"];

            int achievementCount = achievements.Count;
            JSONAchievement[] JSONachievements = new JSONAchievement[achievementCount];
            for (int i = 0; i < achievementCount; i++)
            {
                JObject achievement = (JObject)achievements[i];

                JSONAchievement achieve = new JSONAchievement();

                achieve.Id = (int)achievement["Id"];
                achieve.TileUrl = (string)achievement["TileUrl"];
                achieve.Name = (string)achievement["Name"];
                achieve.Description = (string)achievement["Description"];
                achieve.Score = (int)achievement["Score"];
                achieve.IsHidden = (bool)achievement["IsHidden"];
                // Every achievement starts as locked, and the earn fields keep their defaults
                // unless a matching entry is found below.
                achieve.Unlocked = false;

                JObject earnDates = (JObject)achievement["EarnDates"];
                // EarnDates is keyed by gamertag, so a missing key gives null and the achievement
                // stays locked.
                JObject EarnDate = (JObject)earnDates[jplayer.Gamertag];
                if (EarnDate != null)
                {
                    // The (DateTime) cast accepts either a token Json.NET already parsed as a date
                    // or a string it can convert.
                    achieve.EarnedOn = (DateTime)EarnDate["EarnedOn"];
                    achieve.IsOffline = (bool)EarnDate["IsOffline"];
                    achieve.Unlocked = true;
                }

                // The array keeps the order of the JSON Achievements list.
                JSONachievements[i] = achieve;
            }

            data._achievements = JSONachievements;

            return data;
        }
    }
}
