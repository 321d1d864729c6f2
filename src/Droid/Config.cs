/*
 * Android implementation of IConfig, registered with the Xamarin.Forms DependencyService by the
 * assembly attribute. It supplies the SQLite folder and the Android SQLite platform, and each
 * value is created on first read and then cached.
 */
using AppRest.Regras;
using SQLite.Net.Interop;
using SQLite.Net.Platform.XamarinAndroid;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(AppRest.Droid.Config))]

namespace AppRest.Droid
{
    public class Config : IConfig
    {
        private string _diretorioSQLite;
        private ISQLitePlatform _plataforma;
        public string DiretorioSQLite
        {
            get
            {
                // An empty cached path is looked up again on the next read.
                if (string.IsNullOrEmpty(_diretorioSQLite))
                {
                    _diretorioSQLite = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                return _diretorioSQLite;
            }
        }

        public ISQLitePlatform Plataforma
        {
            get
            {
                if (_plataforma == null)
                {
                    _plataforma = new SQLitePlatformAndroid();
                }
                return _plataforma;
            }
        }
    }
}
