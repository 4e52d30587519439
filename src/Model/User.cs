/*
 * Stores login users in a SQLite table with an auto-numbered Id; IsValid only checks that both
 * fields hold text.
 */
using SQLite;

namespace TalviBex.Model {
    
    /// <summary>
    /// Data Model representing a user.
    /// </summary>
    public class User {

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public User() {
        }

        public User(string Username, string Password) {
            this.Username = Username;
            this.Password = Password;
        }

        public bool IsValid() {
        
            // Null checks run first so Equals is never called on a null string.
            if (Username == null || Password == null || Username.Equals("") || Password.Equals("")) {
                return false;
            }
            return true;
        }

    }
}
