/*
 * Holds fixed Facebook login settings: the app id, the requested permission scopes, and the
 * redirect pages for login success and logout.
 */
namespace FacebookComponent
{
    class FBConstants
    {
        public const string FACEBOOKAPPID = "YOUR_FACEBOOK_APP_ID";
        /// <summary>
        /// All scopes sit in one string, separated by commas with no spaces.
        /// </summary>
        public const string PERMISSIONS = "public_profile,email,publish_actions";
        public const string LOGIN_REDIRECT = "https://www.facebook.com/connect/login_success.html";

        public const string LOGOUT_REDIRECT = "https://www.facebook.com/logout.php";
    }
}
