// Stands in for the Windows Runtime's app package identity and the device's address book
// (Windows.ApplicationModel, Windows.ApplicationModel.Contacts): plain state a test fills.
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.ApplicationModel
{
    /// <summary>
    /// Holds the package version and the address book as settable state. RequestStoreAsync hands
    /// back ContactManager.Store as it stands, null included. FindContactsAsync returns a copy of
    /// the Contacts list made at the call, so later changes to that list do not reach results
    /// already returned.
    /// </summary>
    public class Package
    {
        public static Package Current { get; } = new Package();

        public PackageId Id { get; } = new PackageId();
    }

    public class PackageId
    {
        public PackageVersion Version { get; set; }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}

namespace Windows.ApplicationModel.Contacts
{
    public static class ContactManager
    {
        /// <summary>The address book the app is given; null when it is not available.</summary>
        public static ContactStore Store { get; set; } = new ContactStore();

        public static Task<ContactStore> RequestStoreAsync()
        {
            return Task.FromResult(Store);
        }
    }

    public class ContactStore
    {
        public List<Contact> Contacts { get; } = new List<Contact>();

        public Task<IReadOnlyList<Contact>> FindContactsAsync()
        {
            return Task.FromResult<IReadOnlyList<Contact>>(Contacts.ToArray());
        }
    }

    public class Contact
    {
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Nickname { get; set; }
        public string HonorificNamePrefix { get; set; }
        public string HonorificNameSuffix { get; set; }
        public IList<ContactDate> ImportantDates { get; } = new List<ContactDate>();
        public IList<ContactPhone> Phones { get; } = new List<ContactPhone>();
        public IList<ContactEmail> Emails { get; } = new List<ContactEmail>();
        public IList<ContactAddress> Addresses { get; } = new List<ContactAddress>();
        public IRandomAccessStreamReference SourceDisplayPicture { get; set; }
    }

    public class ContactDate
    {
        public ContactDateKind Kind { get; set; }
        public int? Year { get; set; }
        public uint? Month { get; set; }
        public uint? Day { get; set; }
    }

    public enum ContactDateKind
    {
        Birthday
    }

    public class ContactPhone
    {
        public string Number { get; set; }
        public ContactPhoneKind Kind { get; set; }
    }

    public enum ContactPhoneKind
    {
        Home,
        Mobile,
        Work,
        Other
    }

    public class ContactEmail
    {
        public string Address { get; set; }
        public ContactEmailKind Kind { get; set; }
    }

    public enum ContactEmailKind
    {
        Personal,
        Work,
        Other
    }

    public class ContactAddress
    {
        public string StreetAddress { get; set; }
        public string Locality { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string Description { get; set; }
        public ContactAddressKind Kind { get; set; }
    }

    public enum ContactAddressKind
    {
        Home,
        Work,
        Other
    }
}
