/*
 * Returns the version of the assembly containing this class.
 */
namespace ZenlaTix.Util
{
    public class DeviceMovilInfo
    {
        public static string getAppVersion()
        {
            return typeof(DeviceMovilInfo).Assembly.GetName().Version.ToString();
        }
    }
}
