using System;
using System.Collections.Generic;
using System.Linq;
using GlobalLibrary;

namespace DAEIOBoard.BasicData
{
    /// <summary>
    /// A person on the status board: contact, user, current status, locations, groups and the mark
    /// in the relevant roll call (RollCallValue; the same value is also returned as 1 or 0 in the
    /// RollCallStatus column of the query's table).
    /// </summary>
    public class BDUsersStatuses
    {
        public int ContactSys { get; set; }

        public int UserSys { get; set; }

        /// <summary>The badge or user id.</summary>
        public string UserID { get; set; }

        /// <summary>The PIN that a person may enter instead of the user id.</summary>
        public string UserPin { get; set; }

        /// <summary>1 for an active user.</summary>
        public int UserActive { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>The phone extension.</summary>
        public string Ext { get; set; }

        public int StatusSys { get; set; }

        public int StatusTypeSys { get; set; }

        /// <summary>The status name.</summary>
        public string Status { get; set; }

        /// <summary>The status colour as hex text without "#".</summary>
        public string ColorCode { get; set; }

        /// <summary>The status location.</summary>
        public int LocationSys { get; set; }

        public string LocationName { get; set; }

        /// <summary>The user's own (organization) location.</summary>
        public int OrganizationLocationSys { get; set; }

        public string OrganizationLocationName { get; set; }

        /// <summary>The user's groups as pipe-separated keys, for example "3|7|12".</summary>
        public string GroupSysList { get; set; }

        /// <summary>The user's group names.</summary>
        public string GroupList { get; set; }

        public int UserTypeSys { get; set; }

        /// <summary>True when present, false when not present, null when not answered yet.</summary>
        public bool? RollCallValue { get; set; }

        public DateTime? DateUpdated { get; set; }

        public DateTime? DateReturning { get; set; }

        public string EmailAddress { get; set; }

        public string Phone { get; set; }

        public string Cell { get; set; }

        public string Comment { get; set; }

        public string ContactPictureLocation { get; set; }

        /// <summary>The display name, in the order of the query's name sort.</summary>
        public string Name { get; set; }

        /// <summary>Set when this device moved the person on "present"; the move is sent, and the flag stays until the roll call's marks are cleared.</summary>
        public bool GroupChanged { get; set; }

        /// <summary>Set when the status location was changed on this device and is still to be sent.</summary>
        public bool LocationChanged { get; set; }

        /// <summary>Set when a change made on this device is still to be sent by the sync engine.</summary>
        public bool SyncRequired { get; set; }

        /// <summary>The keys parsed from GroupSysList; empty pieces are dropped.</summary>
        public List<int> GroupSysCollection
        {
            get
            {
                if (string.IsNullOrWhiteSpace(GroupSysList))
                    return new List<int>();

                return GroupSysList.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => Convert.ToInt32(x.Trim())).ToList();
            }
        }

        public string FirstNameLastName
        {
            get { return FormatFullName(FirstName, LastName, UserNameSortOrderModes.FirstNameLastName); }
        }

        public string LastNameFirstName
        {
            get { return FormatFullName(FirstName, LastName, UserNameSortOrderModes.LastNameFirstName); }
        }

        /// <summary>The returning date as display text; empty when there is none.</summary>
        public string DateReturningText
        {
            get { return DateReturning.HasValue ? DateReturning.Value.ToString(Global.DateTimeEBFormat) : string.Empty; }
        }

        /// <summary>The full name in the given order; None gives "First Last".</summary>
        public string FormatFullName(UserNameSortOrderModes mode = UserNameSortOrderModes.None)
        {
            return FormatFullName(FirstName, LastName, mode);
        }

        /// <summary>
        /// "Last, First" for LastNameFirstName, otherwise "First Last". A missing part is left out
        /// together with its separator.
        /// </summary>
        public static string FormatFullName(string firstName, string lastName, UserNameSortOrderModes mode)
        {
            firstName = firstName?.Trim() ?? string.Empty;
            lastName = lastName?.Trim() ?? string.Empty;

            if (firstName.Length == 0)
                return lastName;
            if (lastName.Length == 0)
                return firstName;

            if (mode == UserNameSortOrderModes.LastNameFirstName)
                return lastName + ", " + firstName;

            return firstName + " " + lastName;
        }
    }
}
