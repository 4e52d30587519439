/*
 * Keeps walklist Subject rows in a local SQLite table and answers lookups by address, last name,
 * knock status and street, and builds map pins. Inserts use insert-or-replace, so saving a subject
 * whose key already exists overwrites it. The query methods hold a class-wide lock;
 * GetSubjectMapPins takes it only through GetAllSubjects, and HasSubjects does not take it. Street
 * filters are bound as parameters, while knock numbers are written into the SQL text as integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TalviBex.Model;
using Microsoft.Extensions.DependencyInjection;
using MvvmHelpers;

namespace TalviBex.Data.Local
{
    public class WalklistDatabaseController
    {
        private SQLite.SQLiteConnection database;
        private static object locker = new object();
        /// <summary>
        /// Runs a COUNT query on every read, so the value reflects the table at that moment.
        /// </summary>
        public bool HasSubjects => database.ExecuteScalar<int>("SELECT COUNT(*) FROM SUBJECT") > 0;

        public WalklistDatabaseController()
        {
            database = ServiceProvider.Current.GetRequiredService<ISQLite>().GetConnection();
            database.CreateTable<Subject>();
        }

        public int InsertSubjects(List<Subject> subjects)
        {
            lock (locker)
            {
                if (subjects != null)
                {
                    // Adds up the rows written by each InsertOrReplace: for example, three
                    // subjects give 3, an empty list gives 0 and a null list gives -1. Each call
                    // is a separate statement, so a failure partway through leaves the earlier
                    // subjects stored.
                    int returnCode = 0;
                    foreach (Subject subject in subjects)
                    {
                        returnCode += database.InsertOrReplace(subject);
                    }
                    return returnCode;
                }
                else
                {
                    return -1;
                }
            }
        }

        public int InsertSubject(Subject subject)
        {
            lock (locker)
            {
                if (subject != null)
                {
                    return database.InsertOrReplace(subject);
                }
                else
                {
                    return -1;
                }
            }
        }

        public List<Subject> GetAllSubjects()
        {
            lock (locker)
            {
                return new List<Subject>(database.Table<Subject>().ToList());
            }
        }

        public ObservableRangeCollection<Subject> GetSubjectsWithDistinctLastName()
        {
            // SQLite returns one row per LastName here and fills the other columns from one row of
            // that group, giving one representative subject per surname sorted A to Z.
            string queryString = "SELECT * FROM Subject GROUP BY LastName ORDER BY LastName ASC";
            lock (locker)
            {
                return new ObservableRangeCollection<Subject>(database.Query<Subject>(queryString).ToList());
            }
        }

        /// <summary>
        /// Creates a list of subjects who are at the same address, optionally in the same location and
        /// optionally at the same apartment number.
        /// </summary>
        public List<Subject> GetSubjectsAtAddress(string address, string apartment, string location = "")
        {
            lock (locker)
            {
                string queryString = "";
                List<object> queryArgs = new List<object>();
                // Apartment is filtered only when it has non-blank text, but location is added
                // whenever it is non-empty, so a location of only spaces still becomes a filter.
                // For example, address "a", apartment " " and location "L" give "SELECT * FROM
                // Subject WHERE Address = ? AND Location = ?" with the arguments ("a", "L").
                if (!string.IsNullOrWhiteSpace(apartment))
                {
                    queryString = "SELECT * FROM Subject WHERE Address = ? AND Apartment = ?";
                    queryArgs.Add(address);
                    queryArgs.Add(apartment);
                }
                else
                {
                    queryString = "SELECT * FROM Subject WHERE Address = ?";
                    queryArgs.Add(address);
                }
                if (!string.IsNullOrEmpty(location))
                {
                    queryString += " AND Location = ?";
                    queryArgs.Add(location);
                }
                return new List<Subject>(database.Query<Subject>(queryString, queryArgs.ToArray()).ToList());
            }
        }

        public int UpdateSubject(Subject subject)
        {
            lock (locker)
            {
                // A subject without an Id is not written and yields -1; otherwise the row with
                // that key is updated and the Id is returned.
                if (subject.Id != null)
                {
                    database.Update(subject);
                    return (int)subject.Id;
                }
                return -1;
            }
        }

        public int DeleteSubject(Subject subject)
        {
            lock (locker)
            {
                return database.Delete(subject);
            }
        }

        public int DeleteAllSubjects()
        {
            lock (locker)
            {
                return database.DeleteAll<Subject>();
            }
        }

        public static Subject highestStatus(Subject subj1, Subject subj2)
        {
            // Status is text, and TryParse leaves 0 for any value that is not an integer. Ties
            // keep subj1, so "3" against "5" returns subj2, while "x" against "0" returns subj1.
            int status1 = 0;
            int status2 = 0;
            Int32.TryParse(subj1.Status, out status1);
            Int32.TryParse(subj2.Status, out status2);

            if (status1 < status2)
            {
                return subj2;
            }
            else
            {
                return subj1;
            }
        }

        public List<MyPin> GetSubjectMapPins()
        {
            List<MyPin> pins = new();
            List<Subject> subjects = GetAllSubjects();
            // Records each coordinate pair that already has a pin, so subjects sharing a location
            // collapse into one pin.
            HashSet<(double, double)> latitudeLongitudePairs = new HashSet<(double, double)>();

            foreach (Subject subject in subjects)
            {
                double latitude;
                double longitude;

                // Subjects whose latitude or longitude does not parse as a number get no pin.
                if (Double.TryParse(subject.Latitude, out latitude) && Double.TryParse(subject.Longitude, out longitude))
                {
                    (double, double) pair = (latitude, longitude);
                    if (!latitudeLongitudePairs.Contains(pair))
                    {
                        latitudeLongitudePairs.Add(pair);
                        MyPin pin = new MyPin();
                        pin.Location = new Microsoft.Maui.Devices.Sensors.Location(latitude, longitude);
                        pin.Address = subject.Address;
                        pin.Label = subject.FullName;
                        pin.BackgroundColor = subject.SubjectPinColor;
                        pin.Subject = subject;
                        pins.Add(pin);

                    }
                    else
                    {
                        // There is already a subject with the same lat and long
                        MyPin duplicatePin = pins.Find(x => x.Location.Latitude == latitude && x.Location.Longitude == longitude);

                        if (duplicatePin != null)
                        {
                            Console.WriteLine(subject.Address);
                            Console.WriteLine($"{subject.FirstName}: {subject.Status} - {subject.SubjectPinColor.ToString()}");

                            Console.WriteLine($"{duplicatePin.Subject.FirstName}: {duplicatePin.Subject.Status} - {duplicatePin.Subject.SubjectPinColor.ToString()}");

                            // The merged pin keeps the subject with the higher parsed status and
                            // takes that subject's pin colour; its label changes from a full name
                            // to the address.
                            duplicatePin.Subject = highestStatus(duplicatePin.Subject, subject);
                            duplicatePin.Label = duplicatePin.Subject.Address;
                            duplicatePin.BackgroundColor = duplicatePin.Subject.SubjectPinColor;

                            Console.WriteLine($"{duplicatePin.Subject.FirstName}: {duplicatePin.Subject.Status} - {duplicatePin.BackgroundColor.ToString()}");
                        }
                    }
                }
            }

            return pins;
        }

        public List<Subject> GetDistinctAddressesWithFilteredKnocks(List<int> selectedKnocks)
        {
            lock (locker)
            {
                StringBuilder knockNumberString = new StringBuilder();
                knockNumberString.Append("(");
                // Joins the knock numbers into a parenthesised list. For example, [1, 3, 4]
                // becomes "(1,3,4)", and an empty list becomes "()", which SQLite accepts and
                // which matches no row.
                for (int i = 0; i < selectedKnocks.Count; i++)
                {
                    if (i != selectedKnocks.Count - 1)
                    {
                        knockNumberString.Append(selectedKnocks[i]).Append(",");
                    }
                    else
                    {
                        knockNumberString.Append(selectedKnocks[i]);
                    }
                }
                knockNumberString.Append(")");
                string knockNumbers = knockNumberString.ToString();

                // Grouping by Address and Apartment returns one row for each address and apartment
                // pair among the subjects whose Status is in the list.
                string queryString = $"SELECT * FROM Subject WHERE Status IN " +
                    $"{knockNumbers} GROUP BY Address,Apartment ORDER BY Address,Apartment";

                return database.Query<Subject>(queryString).ToList();
            }
        }

        /// <summary>
        /// Has the same name as the int overload; the element type of the list selects this street
        /// filter.
        /// </summary>
        public List<Subject> GetDistinctAddressesWithFilteredKnocks(List<string> selectedStreets)
        {
            lock(locker)
            {
                StringBuilder streetSubstring = new StringBuilder();
                List<object> streetArgs = new List<object>();
                // Builds one LIKE clause per street, joined by OR, and binds each street as
                // "%street%" so it matches anywhere in Address. For example, ["Oak", "Elm"] gives
                // "Address LIKE ? OR Address LIKE ?" with the arguments "%Oak%" and "%Elm%".
                for (int i = 0; i < selectedStreets.Count; i++)
                {
                    if (i != selectedStreets.Count - 1)
                    {
                        streetSubstring.Append("Address LIKE ?").Append(" OR ");
                    }
                    else
                    {
                        streetSubstring.Append("Address LIKE ?");
                    }
                    streetArgs.Add("%" + selectedStreets[i] + "%");
                }
                string streetString = streetSubstring.ToString();

                // Returns one row per address and apartment pair, ordered by Status.
                string queryString = $"SELECT * FROM Subject WHERE {streetString} GROUP BY Address,Apartment ORDER BY Status";
                return database.Query<Subject>(queryString, streetArgs.ToArray()).ToList();
            }
        }

        public List<Subject> GetDistinctAddressesWithFilteredKnocksAndStreets(List<string> selectedStreets, List<int> selectedKnocks)
        {
            lock (locker)
            {
                StringBuilder streetSubstring = new StringBuilder();
                List<object> streetArgs = new List<object>();
                for (int i = 0; i < selectedStreets.Count; i++)
                {
                    if (i != selectedStreets.Count - 1)
                    {
                        streetSubstring.Append("Address LIKE ?").Append(" OR ");
                    }
                    else
                    {
                        streetSubstring.Append("Address LIKE ?");
                    }
                    streetArgs.Add("%" + selectedStreets[i] + "%");
                }

                StringBuilder knockNumberString = new StringBuilder();
                knockNumberString.Append("(");
                for (int i = 0; i < selectedKnocks.Count; i++)
                {
                    if (i != selectedKnocks.Count - 1)
                    {
                        knockNumberString.Append(selectedKnocks[i]).Append(",");
                    }
                    else
                    {
                        knockNumberString.Append(selectedKnocks[i]);
                    }
                }
                knockNumberString.Append(")");

                string streets = streetSubstring.ToString();
                string knockNumbers = knockNumberString.ToString();

                string streetQuery = $"SELECT * FROM Subject WHERE {streets}";
                string knockQuery = $"SELECT * FROM Subject WHERE Status IN {knockNumbers} GROUP BY Address,Apartment ORDER BY Status";
                // INTERSECT keeps only rows found in both results with every column equal, so a
                // grouped row from the knock query survives only if that same subject row also
                // matches a street. The final ORDER BY Status sorts the combined result.
                string jointQuery = $"{streetQuery} INTERSECT {knockQuery}";

                // Only the street patterns are bound here, because the knock numbers are already
                // written into the query text.
                return database.Query<Subject>(jointQuery, streetArgs.ToArray()).ToList();
            }
        }
    }
}
