/*
 * Stores the app's user in a local SQLite table and treats it as one record: GetUser returns the
 * first row found, and SaveUser inserts or updates depending on whether Id is 0. All methods share
 * one class-wide lock.
 */
using System;
using TalviBex.Model;
using Microsoft.Extensions.DependencyInjection;

namespace TalviBex.Data.Local
{
    public class UserDatabaseController
    {
        static object locker = new object();
        SQLite.SQLiteConnection database;

        public UserDatabaseController()
        {
            database = ServiceProvider.Current.GetRequiredService<ISQLite>().GetConnection();
            database.CreateTable<User>();
        }

        public User GetUser()
        {
            lock (locker)
            {
                if (database.Table<User>().Count() == 0)
                {
                    return null;
                }
                else
                {
                    return database.Table<User>().FirstOrDefault();
                }
            }
        }

        public int SaveUser(User user)
        {
            lock (locker)
            {
                // Id 0 means the user is not yet stored, so it is inserted and the count of
                // inserted rows is returned rather than the Id.
                if (user.Id != 0)
                {
                    database.Update(user);
                    return user.Id;
                }
                else
                {
                    return database.Insert(user);
                }
            }
        }

        public int DeleteUser(int id)
        {
            lock (locker)
            {
                // Deletes by primary key and returns the number of rows removed, 0 when no user
                // has that id.
                return database.Delete<User>(id);
            }
        }

        public int DeleteAllUsers()
        {
            lock (locker)
            {
                return database.DeleteAll<User>();
            }
        }
    }
}
