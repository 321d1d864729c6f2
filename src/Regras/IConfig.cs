using SQLite.Net.Interop;

namespace AppRest.Regras
{
    /// <summary>
    /// What each platform supplies for the local database: its folder and its SQLite platform.
    /// </summary>
    public interface IConfig
    {
        string DiretorioSQLite { get; }
        ISQLitePlatform Plataforma { get; }
    }
}
