// Stands in for Android's contacts provider contract (Android.Provider.ContactsContract): the content
// URIs and column names of the contacts, their data rows, phones, e-mails and postal addresses.
using Android.Net;

namespace Android.Provider
{
    /// <summary>
    /// Holds the contacts provider's content URIs and column names as fixed strings. Queries read
    /// contacts from the contacts table, pick data rows by mimetype, and read phones, e-mails and
    /// postal addresses from their own URIs, matched to a contact by contact_id. Only the members
    /// used here are present.
    /// </summary>
    public static class ContactsContract
    {
        public static class Contacts
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/contacts");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
                public const string PhotoThumbnailUri = "photo_thumb_uri";
            }
        }

        public static class Data
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/data");

            public static class InterfaceConsts
            {
                public const string ContactId = "contact_id";
                public const string Mimetype = "mimetype";
            }
        }

        public static class CommonDataKinds
        {
            public static class StructuredName
            {
                public const string ContentItemType = "vnd.android.cursor.item/name";
                public const string GivenName = "data2";
                public const string FamilyName = "data3";
                public const string Prefix = "data4";
                public const string Suffix = "data6";
            }

            public static class Nickname
            {
                public const string ContentItemType = "vnd.android.cursor.item/nickname";
                public const string Name = "data1";
            }

            public static class Phone
            {
                public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/data/phones");
                public const string Type = "data2";

                public static class InterfaceConsts
                {
                    public const string ContactId = "contact_id";
                    public const string Data1 = "data1";
                }
            }

            public static class Email
            {
                public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/data/emails");
                public const string Type = "data2";

                public static class InterfaceConsts
                {
                    public const string ContactId = "contact_id";
                    public const string Data1 = "data1";
                }
            }

            public static class StructuredPostal
            {
                public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/data/postals");
                public const string Type = "data2";
                public const string Street = "data4";
                public const string Pobox = "data5";
                public const string City = "data7";
                public const string Postcode = "data9";
                public const string Country = "data10";

                public static class InterfaceConsts
                {
                    public const string ContactId = "contact_id";
                }
            }
        }
    }
}
