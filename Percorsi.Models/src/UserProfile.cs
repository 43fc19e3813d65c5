/*
 * Plain user profile data; MemberSince, Credits and YearOfValidity are stored as integers.
 */
using System;

namespace Percorsi.Models
{
    public class UserProfile
    {
        public string Email { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Left unset, this holds DateTime.MinValue, the type's default.
        /// </summary>
        public DateTime Birthdate { get; set; }
        public string PhoneNumber { get; set; }
        public int MemberSince { get; set; }
        public int Credits { get; set; }
        public int YearOfValidity { get; set; }
    }
}
