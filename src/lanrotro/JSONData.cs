/*
 * Plain data holders with public fields and no logic: one root object pairing a player summary
 * with an array of achievements.
 */
using System;

namespace lanrotro
{
    class JSONData
    {
        public JSONPlayer _player;
        /// <summary>
        /// Null until assigned, since nothing here creates the array.
        /// </summary>
        public JSONAchievement[] _achievements;

    }

    class JSONPlayer
    {
        public string Gamertag;
        public string Gamerpic;
        public int Gamerscore;
        public int GameCount;
        public int PercentComplete;
    }

    class JSONAchievement
    {
        public int Id;
        public string TileUrl;
        public string Name;
        public string Description;
        public int Score;
        public bool IsHidden;
        /// <summary>
        /// This DateTime field is what needs the System import.
        /// </summary>
        public DateTime EarnedOn;
        public bool IsOffline;
        public bool Unlocked;
    }
}
