/*
 * Keeps KnockStatus rows in a local SQLite table, with a batch insert, a lookup by LocalId and a
 * full clear. Each method holds a class-wide lock and uses a connection taken from the ISQLite
 * service at construction.
 */
using System;
using System.Collections.Generic;
using TalviBex.Model;
using Microsoft.Extensions.DependencyInjection;

namespace TalviBex.Data.Local.DatabaseControllers
{
    public class KnockStatusDatabaseController
    {
        static object locker = new object();
        SQLite.SQLiteConnection database;

        public KnockStatusDatabaseController()
        {
            database = ServiceProvider.Current.GetRequiredService<ISQLite>().GetConnection();
            database.CreateTable<KnockStatus>();
        }

        public int InsertKnockstatuses(List<KnockStatus> knockStatuses)
        {
            lock (locker)
            {
                // A null list writes nothing and returns -1, which callers can tell apart from an
                // empty list, which returns 0.
                if (knockStatuses != null)
                {
#pragma warning disable CS8604 // Possible null reference argument.
                    // The true argument runs all the inserts in one transaction; the result is the
                    // number of rows inserted.
                    return database.InsertAll(knockStatuses, true);
#pragma warning restore CS8604 // Possible null reference argument.
                }
                else
                {
                    return -1;
                }
            }
        }

        public KnockStatus GetKnockFromLocalId(int localId)
        {
            lock (locker)
            {
                // An empty table returns null at once; a LocalId with no match also yields null.
                if (database.Table<KnockStatus>().Count() == 0)
                {
                    // Table is empty, no KnockStatuses stored
                    return null;
                }
                else
                {
                    return database.Table<KnockStatus>().FirstOrDefault(knock => knock.LocalId == localId);
                }
            }
        }

        public int DeleteAllKnockStatuses()
        {
            lock (locker)
            {
                return database.DeleteAll<KnockStatus>();
            }
        }
    }
}
