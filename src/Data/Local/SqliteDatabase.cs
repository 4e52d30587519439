using SQLite;
using System;
using System.IO;
using Microsoft.Maui.Storage;

namespace TalviBex.Data.Local
{
    /// <summary>
    /// Every call opens a new connection to the same file in the app data folder.
    /// </summary>
    public sealed class SqliteDatabase : ISQLite
    {
        private const string DatabaseFileName = "grassroots.db3";
        private const SQLiteOpenFlags Flags =
           SQLiteOpenFlags.ReadWrite | // open the database in read/write mode
           SQLiteOpenFlags.Create | // create the database if it doesn't exist
           SQLiteOpenFlags.SharedCache; // enable multi-threaded database access

        private string DatabasePath => Path.Combine(FileSystem.Current.AppDataDirectory, DatabaseFileName);

        public SQLiteConnection GetConnection()
        {
            // The true argument stores DateTime values as ticks.
            return new SQLiteConnection(DatabasePath, Flags, true);
        }
    }
}
