/*
 * Keeps a user's names and avatar and derives the full name and initials from the names on every
 * read. Each name setter raises its own event and the full-name and initials events; the avatar
 * setter raises only its own.
 */
using System;
using UnifiedUI.Models.Interfaces;
using System.Windows.Controls;

namespace UnifiedUI.Models
{
    public class User : IUser
    {
        private const string defaultFirstName = "Unknown";
        private const string defaultLastName = "User";
        private string firstName;
        private string lastName;
        private ContentControl avatar;
        /// <summary>
        /// Fires even when the value is unchanged; the derived events follow because both are
        /// recomputed from the names.
        /// </summary>
        public string FirstName { get { return firstName; } set { firstName = value; FirstNameChanged?.Invoke(this, EventArgs.Empty); FullNameChanged?.Invoke(this, EventArgs.Empty); InitialsChanged?.Invoke(this, EventArgs.Empty); } }
        public string LastName { get { return lastName; } set { lastName = value; LastNameChanged?.Invoke(this, EventArgs.Empty); FullNameChanged?.Invoke(this, EventArgs.Empty); InitialsChanged?.Invoke(this, EventArgs.Empty); } }
        public ContentControl Avatar { get { return avatar; } set { avatar = value; AvatarChanged?.Invoke(this, EventArgs.Empty); } }
        /// <summary>
        /// Trim removes the joining space when one name is empty, e.g. "" and "User" give "User".
        /// </summary>
        public string FullName { get { return (FirstName + " " + LastName).Trim(' '); } }
        /// <summary>
        /// Both names set: first letter of each ("Ann", "Lee" → "AL"); one set: up to its first two
        /// letters ("Jo" → "JO"); neither: empty.
        /// </summary>
        public string Initials { get { if (string.IsNullOrEmpty(FirstName)) { if (string.IsNullOrEmpty(LastName)) return string.Empty; if (LastName.Length > 1) return LastName.Substring(0, 2).ToUpperInvariant(); else return LastName.Substring(0, 1).ToUpperInvariant(); } else if (string.IsNullOrEmpty(LastName)) { if (FirstName.Length > 1) return FirstName.Substring(0, 2).ToUpperInvariant(); else return FirstName.Substring(0, 1).ToUpperInvariant(); } else return (FirstName.Substring(0, 1) + LastName.Substring(0, 1)).ToUpperInvariant(); } }

        public event EventHandler FirstNameChanged;
        public event EventHandler LastNameChanged;
        public event EventHandler AvatarChanged;
        public event EventHandler FullNameChanged;
        public event EventHandler InitialsChanged;

        public User() { FirstName = defaultFirstName; LastName = defaultLastName; }

        public User(string firstName, string lastName)
        {
            // Defaults apply only when both names are null or empty; a single empty name is kept.
            if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
            {
                FirstName = defaultFirstName;
                LastName = defaultLastName;
            }
            else
            {
                FirstName = firstName;
                LastName = lastName;
            }
        }

        public User(string firstName, string lastName, ContentControl avatar) : this(firstName, lastName) { Avatar = avatar; }
    }
}
