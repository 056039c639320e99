/*
 * Holds static push-notification state: the device platform and registration id, which other code
 * sets and reads.
 */
namespace ZenlaTix.Util
{
    public class SNSUtils
    {
        public enum Platform
        {
            Android = 1,
            IOS = 2,
            WindowsPhone = 3
        }

        public static Platform PlatformDevice;
        public static string RegistrationId;
    }

    public class SNSConstants
    {
        public const string GoogleConsoleProjectId = "YOUR_GOOGLE_PROJECT_ID";
    }
}
