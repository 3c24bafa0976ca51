namespace lanrotro
{
    class Constant
    {
        public static string FTP_ROOT = "ftp://ftp.gamesite.example/www";
        public static string FTP_ACHE_IMG = "ftp://ftp.gamesite.example/www/ache_img";
        public static string FTP_BOX_IMG = "ftp://ftp.gamesite.example/www/box_img";
        public static string FTP_PLAYER_IMG = "ftp://ftp.gamesite.example/www/player_img";
    }
}
