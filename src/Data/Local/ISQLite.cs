namespace TalviBex.Data.Local
{
    /// <summary>
    /// Gives the database controllers their connection to the app's database.
    /// </summary>
    public interface ISQLite
    {
        SQLite.SQLiteConnection GetConnection();
    }
}
