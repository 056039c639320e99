/*
 * Supplies the shared SQLite code, through IConfig, with the folder for the database file and the
 * SQLite.Net platform object for Android. Both values are created lazily on first read and cached
 * in fields for later reads.
 */
using System;
using ZenlaTix.BD.Model.Base;
using ZenlaTix.Droid.Services;
using SQLite.Net.Interop;
using SQLite.Net.Platform.XamarinAndroid;
using Xamarin.Forms;

[assembly: Dependency(typeof(ConfigService))]
namespace ZenlaTix.Droid.Services
{
    public class ConfigService : IConfig
    {

        private string directorioDB;
        public string DirectorioDB
        {
            get
            {
                // Resolves to the app's private Personal folder. An empty cached string is treated
                // as unset and computed again.
                if (string.IsNullOrEmpty(directorioDB))
                    directorioDB = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return directorioDB;
            }
        }

        private ISQLitePlatform plataforma;
        public ISQLitePlatform Plataforma
        {
            get
            {
                // The first read creates the platform object, and every later read on this service
                // returns that same instance.
                if (plataforma == null)
                    plataforma = new SQLitePlatformAndroidN();
                return plataforma;
            }
        }
    }
}
