/*
 * Holds the site, FTP and sign-in base URLs, each taken from an environment variable or a built-in
 * default, plus FTP image folders built from the FTP base.
 */
using System;

namespace lanrotro
{
    class Constant
    {
        public static string SITE = Environment.GetEnvironmentVariable("LANROTRO_SITE") ?? "http://www.gamesite.example";
        public static string FTP = Environment.GetEnvironmentVariable("LANROTRO_FTP") ?? "ftp://ftp.gamesite.example";
        public static string XBOX_LIVE = Environment.GetEnvironmentVariable("LANROTRO_XBOX_LIVE") ?? "https://live.xbox.com";
        public static string LOGIN_LIVE = Environment.GetEnvironmentVariable("LANROTRO_LOGIN_LIVE") ?? "https://login.live.com";
        public static string FTP_ROOT = FTP + "/www";
        public static string FTP_ACHE_IMG = FTP + "/www/ache_img";
        public static string FTP_BOX_IMG = FTP + "/www/box_img";
        public static string FTP_PLAYER_IMG = FTP + "/www/player_img";
    }
}
