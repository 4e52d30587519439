/*
 * Stores ApiRequest rows in a local SQLite table and reads them back, either whole or filtered by
 * type or sync status. Each instance asks the registered ISQLite service for a connection and
 * creates the table when it is constructed, so it can be used as soon as it is created. Every
 * public method holds one class-wide lock while it uses the connection, so calls through any
 * instance of this controller run one at a time.
 */
using System;
using System.Collections.Generic;
using TalviBex.Model;
using Microsoft.Extensions.DependencyInjection;

namespace TalviBex.Data.Local
{
    public class ApiRequestDatabaseController
    {
        /// <summary>
        /// Static, so all instances of this controller share one lock; the other controller classes
        /// each use their own lock object.
        /// </summary>
        static object locker = new object();

        SQLite.SQLiteConnection database;

        public ApiRequestDatabaseController()
        {
            // CreateTable adds the ApiRequest table only if it does not exist yet, so the reads
            // below need no earlier setup.
            database = ServiceProvider.Current.GetRequiredService<ISQLite>().GetConnection();
            database.CreateTable<ApiRequest>();
        }

        /// <summary>
        /// Upsert an APIRequest entity. Insert if ID not present or 0, update otherwise.
        /// Returns the ID of the entity on update, the number of inserted rows on insert.
        /// </summary>
        public int UpsertRequest(ApiRequest apiRequest)
        {
            lock (locker)
            {
                // Id 0 marks a request that was never stored; any other value is treated as an
                // existing row and overwritten.
                if (apiRequest.Id != 0)
                {
                    database.Update(apiRequest);
                    return apiRequest.Id;
                }
                else
                {
                    return database.Insert(apiRequest);
                }
            }
        }

        public ApiRequest GetRequest(int requestId)
        {
            lock (locker)
            {
                // An empty table returns null before the lookup query runs; a non-empty table with
                // no matching id also gives null through FirstOrDefault.
                if (database.Table<ApiRequest>().Count() == 0)
                {
                    // Table is empty, no ApiRequests stored
                    return null;
                }
                else
                {
                    return database.Table<ApiRequest>().FirstOrDefault(req => req.Id == requestId);
                }
            }
        }

        public List<ApiRequest> GetAllRequests()
        {
            lock (locker)
            {
                return database.Table<ApiRequest>().ToList();
            }
        }

        public List<ApiRequest> GetUnsyncedRequests()
        {
            lock (locker)
            {
                // ToList reads every row into memory and FindAll then filters there; the
                // Get...Requests methods below work the same way with a different predicate.
                return database.Table<ApiRequest>().ToList().FindAll(request => request.requestStatus == RequestStatus.UNSYNCED);
            }
        }

        public List<ApiRequest> GetKnockRequests()
        {
            lock (locker)
            {
                return database.Table<ApiRequest>().ToList().FindAll(request => request.type == Constants.KNOCK);
            }
        }

        public List<ApiRequest> GetLoginRequests()
        {
            lock (locker)
            {
                return database.Table<ApiRequest>().ToList().FindAll(request => request.type == Constants.LOGIN);
            }
        }

        public List<ApiRequest> GetLogoutRequests()
        {
            lock (locker)
            {
                return database.Table<ApiRequest>().ToList().FindAll(request => request.type == Constants.LOGOUT);
            }
        }

        public List<ApiRequest> GetGpsRequests()
        {
            lock (locker)
            {
                return database.Table<ApiRequest>().ToList().FindAll(request => request.type == Constants.GPS);
            }
        }

        public List<ApiRequest> GetFailedRequests()
        {
            lock (locker)
            {
                return database.Table<ApiRequest>().ToList().FindAll(request => request.requestStatus == RequestStatus.FAILED);
            }
        }

        public List<ApiRequest> GetPetitionAnswersRequests()
        {
            lock (locker)
            {
                return database.Table<ApiRequest>().ToList().FindAll(request => request.type == Constants.ANSWERS);
            }
        }

        public int DeleteAllRequests()
        {
            lock (locker)
            {
                // Returns the number of rows removed, which is 0 for an empty table.
                return database.DeleteAll<ApiRequest>();
            }
        }
    }
}
