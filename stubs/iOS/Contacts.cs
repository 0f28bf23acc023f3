// Stands in for Xamarin.iOS' Contacts (the device's address book): the contacts are a list a test
// fills; a fetch hands them to the caller sorted by given name until the caller stops it.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace Contacts
{
    public static class CNContactKey
    {
        public static NSString GivenName { get; } = new NSString("givenName");
        public static NSString FamilyName { get; } = new NSString("familyName");
        public static NSString Nickname { get; } = new NSString("nickname");
        public static NSString NamePrefix { get; } = new NSString("namePrefix");
        public static NSString NameSuffix { get; } = new NSString("nameSuffix");
        public static NSString Birthday { get; } = new NSString("birthday");
        public static NSString EmailAddresses { get; } = new NSString("emailAddresses");
        public static NSString PostalAddresses { get; } = new NSString("postalAddresses");
        public static NSString PhoneNumbers { get; } = new NSString("phoneNumbers");
        public static NSString ImageDataAvailable { get; } = new NSString("imageDataAvailable");
        public static NSString ThumbnailImageData { get; } = new NSString("thumbnailImageData");
    }

    public enum CNContactSortOrder
    {
        GivenName
    }

    public class CNLabeledValue<ValueType> : NSObject
    {
        public ValueType Value { get; set; }
    }

    public class CNPhoneNumber : NSObject
    {
        public string StringValue { get; set; }
    }

    public class CNPostalAddress : NSObject
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    /// <summary>A contact with no entries of a kind has an empty array of them.</summary>
    public class CNContact : NSObject
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Nickname { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
        public NSDateComponents Birthday { get; set; }
        public CNLabeledValue<CNPhoneNumber>[] PhoneNumbers { get; set; } = new CNLabeledValue<CNPhoneNumber>[0];
        public CNLabeledValue<NSString>[] EmailAddresses { get; set; } = new CNLabeledValue<NSString>[0];
        public CNLabeledValue<CNPostalAddress>[] PostalAddresses { get; set; } = new CNLabeledValue<CNPostalAddress>[0];
        public bool ImageDataAvailable { get; set; }
        public NSData ThumbnailImageData { get; set; }
    }

    public class CNContactFetchRequest : NSObject
    {
        /// <summary>
        /// Ignores the keys, so every property of a returned contact can be read; in Apple's
        /// Contacts framework, reading a property whose key was not fetched throws.
        /// </summary>
        public CNContactFetchRequest(params NSString[] keysToFetch)
        {
        }

        public CNContactSortOrder SortOrder { get; set; }
    }

    public delegate void CNContactStoreListContactsHandler(CNContact contact, ref bool stop);

    public class CNContactStore : NSObject, IDisposable
    {
        /// <summary>The device's contacts.</summary>
        public static List<CNContact> Contacts { get; } = new List<CNContact>();

        /// <summary>
        /// Never asks for access and never fails: error is always null and the result is always
        /// true, where the real store returns false and sets error when, for example, access to
        /// contacts is denied.
        /// </summary>
        public bool EnumerateContacts(CNContactFetchRequest fetchRequest, out NSError error, CNContactStoreListContactsHandler block)
        {
            error = null;
            bool stop = false;
            foreach (CNContact contact in Contacts.OrderBy(c => c.GivenName, StringComparer.Ordinal))
            {
                block(contact, ref stop);
                if (stop)
                    break;
            }
            return true;
        }

        public void Dispose()
        {
        }
    }
}
