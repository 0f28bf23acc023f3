/*
 * Plain data types returned by GetUserInfo, GetContacts and GetAccounts of the mobile base. Each
 * holds only settable properties with no logic. Contact also owns three lists, which are created
 * empty with the object.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zendanix.Belmerel.Mobile.UserAccountData
{
    public class UserInfo
    {
        public string DisplayName { get; set; }
        public string LoginName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Holds a stream rather than bytes.
        /// </summary>
        public Stream UserPicture { get; set; }
    }

    /// <summary>
    /// This enum has a single member, so every Account reports Other, including a new one whose
    /// Kind is never set.
    /// </summary>
    public enum AccountKind
    {
        Other
    }

    public class Account
    {
        public string Name { get; set; }
        public AccountKind Kind { get; set; }
    }

    public class Contact
    {
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
        public string NickName { get; set; }
        /// <summary>
        /// Nullable, so a contact without a birthday keeps null.
        /// </summary>
        public DateTimeOffset? Birthday { get; set; }
        public Stream Image { get; set; }
        /// <summary>
        /// These lists are get-only and created with the contact, so they are never null. Callers
        /// add entries to them instead of replacing them.
        /// </summary>
        public List<PhoneNumber> PhoneNumbers { get; } = new List<PhoneNumber>();
        public List<EmailAddress> Emails { get; } = new List<EmailAddress>();
        public List<PostalAddress> PostalAddresses { get; } = new List<PostalAddress>();
    }

    /// <summary>
    /// Unknown is first and has the value 0, so a new PhoneNumber reports Unknown until Kind is
    /// set. EmailAddressKind and PostalAddressKind follow the same rule.
    /// </summary>
    public enum PhoneNumberKind
    {
        Unknown,
        Home,
        Mobile,
        Work,
        Office,
        Private,
        Other
    }

    public class PhoneNumber
    {
        public string Number { get; set; }
        public PhoneNumberKind Kind { get; set; }
    }

    public enum EmailAddressKind
    {
        Unknown,
        Home,
        Work,
        Private,
        Other
    }

    public class EmailAddress
    {
        public string Email { get; set; }
        public EmailAddressKind Kind { get; set; }
    }

    public enum PostalAddressKind
    {
        Unknown,
        Home,
        Work,
        Office,
        Private,
        Other
    }

    public class PostalAddress
    {
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public string POBox { get; set; }
        public string Description { get; set; }
        public PostalAddressKind Kind { get; set; }
    }
}
