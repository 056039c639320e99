// Stands in for SQLite.Net-PCL's platform abstraction and its Xamarin.Android platform (sqlite-net-pcl needs none).
namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroidN : SQLite.Net.Interop.ISQLitePlatform
    {
    }
}
