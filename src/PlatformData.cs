using UnityEngine;

public class PlatformData
{
    /// <summary>
    /// These are plain static fields, not constants, so other code can change the switches at
    /// runtime.
    /// </summary>
    public static bool EnableNotifications = true;
    public static bool EnableMoreGames = true;
    public static string StoreLink = ""; // unity only 
    public static bool EnableIAPs = true;
    public static bool EnableLeaderboards = true;
    public static bool EnableAchievements = true;
    public static bool EnableCloud = true;
    
    // Configure here if the app should use ads (P.ADS.YES)
    public static string ChartboostAppID = "CHARTBOOST_APP_ID";
    public static string ChartboostAppSignature = "CHARTBOOST_APP_SIGNATURE";
    
    // Configure here if the app should use analytics (P.ANALYTICS.YES)
    public static string FlurryApiKey = "FLURRY_API_KEY";
    
    // Configure here if the app should use Facebook (P.FACEBOOK.YES)
    public static bool EnableFacebook = true;
    
    // Configure here if your game uses In-AApPurchases
    public static string[] IAPs = new string[]{ 
        "rechargelives",
        "infinitelives",
        "newtablepoweruppack",
        "hammerpoweruppack",
        "jokerpoweruppack",
        "poweruppack",
        "outofmoves",
        "noads"
    };
    public static string PublicKey = "STORE_LICENSE_PUBLIC_KEY";
    
    // Supersonic cross promo
    public static string Supersonic_AppKey = "SUPERSONIC_APP_KEY";
    
    // Configure here if your game uses leaderboards
    public static string[] Leaderboards = new string[] { };
    
    // Configure here if your game uses achievements
    public static string[] Achievements = new string[] { 
    	"CgkIyrH3648VEAIQAA",
    	"CgkIyrH3648VEAIQAQ",
    	"CgkIyrH3648VEAIQAg",
    	"CgkIyrH3648VEAIQAw",
    	"CgkIyrH3648VEAIQBA",
    	"CgkIyrH3648VEAIQBQ",
    	"CgkIyrH3648VEAIQBg",
    	"CgkIyrH3648VEAIQBw",
    	"CgkIyrH3648VEAIQCA",
    	"CgkIyrH3648VEAIQCQ",
    	"CgkIyrH3648VEAIQCg",
    	"CgkIyrH3648VEAIQCw",
    	"CgkIyrH3648VEAIQDA",
    	"CgkIyrH3648VEAIQDQ",
    	"CgkIyrH3648VEAIQDg",
    	"CgkIyrH3648VEAIQDw",
    	"CgkIyrH3648VEAIQEA",
    	"CgkIyrH3648VEAIQEQ",
    	"CgkIyrH3648VEAIQEg",
    	"CgkIyrH3648VEAIQEw",
    	"CgkIyrH3648VEAIQFA",
    	"CgkIyrH3648VEAIQFQ",
    	"CgkIyrH3648VEAIQFg",
    	"CgkIyrH3648VEAIQFw",
    	"CgkIyrH3648VEAIQGA",
    	"CgkIyrH3648VEAIQGQ",
    	"CgkIyrH3648VEAIQGg",
    	"CgkIyrH3648VEAIQGw",
    	"CgkIyrH3648VEAIQHA",
    	"CgkIyrH3648VEAIQHQ"};

    /// <summary>
    /// True when the physical screen diagonal is at least 6 inches, computed from the pixel size
    /// and the reported dpi.
    /// </summary>
    public static bool IsBigScreen
    {
        get
        {
            // Screen.dpi is 0 when the device does not report it. Dividing by it would give
            // infinity and count every such device as big, so unknown density counts as small.
            if (Screen.dpi == 0)
                return false;

            float width = Screen.width;
            float height = Screen.height;
            float diagonalPixels = Mathf.Sqrt(width * width + height * height);
            // Example: 1080 x 1920 pixels gives a diagonal of about 2203 pixels, which at 400 dpi
            // is about 5.5 inches, so not big.
            float screenSize = diagonalPixels / Screen.dpi;
            return (screenSize >= 6);
        }
    }
}
