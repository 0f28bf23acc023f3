/*
 * Implements the contact, account, browser and alert members of the iOS platform class.
 * GetContacts reads the device address book through CNContactStore. It copies each record's names,
 * birthday, phone numbers, email addresses, postal addresses and thumbnail into the shared Contact
 * model, in given-name order. The user-info and account lookups are not implemented on iOS and
 * fail with NotImplementedException. The message-box overloads and the browser launch hand
 * straight off to Xamarin.Forms and Xamarin.Essentials.
 */
using Foundation;
using Security;
using UIKit;
using Zendanix.Belmerel.XF;
using Zendanix.Belmerel.Shared;
using System.Collections.Generic;
using System.Linq;
using Contacts;
using Zendanix.Belmerel.Shared.Storage;
using Zendanix.Belmerel.Shared.Storage.LocalFS;
using System.Threading.Tasks;
using Zendanix.Belmerel.Mobile.UserAccountData;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XFiOSPlatform
{
    public partial class XFiOSImplementation
    {
        /// <summary>
        /// Because the method is async, the NotImplementedException is not thrown at call time; it
        /// is stored in the returned task and surfaces when the task is awaited.
        /// </summary>
        public async Task<UserInfo> GetUserInfo()
        {
            throw new System.NotImplementedException("Not implemented at iOS.");
        }

        public async Task<List<Contact>> GetContacts()
        {
            var result = new List<Contact>();

            // Only the keys listed here are fetched, and reading any other CNContact property from
            // these results raises an exception. A new field mapped below therefore needs its key
            // added to this array.
            CNContactFetchRequest fetchRequest = new CNContactFetchRequest(new NSString[]{
                CNContactKey.GivenName,
                CNContactKey.FamilyName,
                CNContactKey.Nickname,
                CNContactKey.NamePrefix,
                CNContactKey.NameSuffix,
                CNContactKey.Birthday,
                CNContactKey.EmailAddresses,
                CNContactKey.PostalAddresses,
                CNContactKey.PhoneNumbers,
                CNContactKey.ImageDataAvailable,
                CNContactKey.ThumbnailImageData});
            fetchRequest.SortOrder = CNContactSortOrder.GivenName;

            using (var store = new CNContactStore())
            {
                NSError eStore;
                // If access is denied or the fetch fails, null is returned rather than an empty or
                // partial list.
                store.EnumerateContacts(fetchRequest, out eStore, (CNContact c, ref bool stop) => {
                    // DisplayName drops the family name when it is null or empty. For example,
                    // given name Ann with no family name shows as "Ann", while Ann with family
                    // name Lee gives "Ann Lee".
                    var contact = new Contact()
                    {
                        DisplayName = string.IsNullOrEmpty(c.FamilyName) ? c.GivenName : $"{c.GivenName} {c.FamilyName}",
                        FirstName = c.GivenName,
                        LastName = c.FamilyName,
                        NickName = c.Nickname,
                        NamePrefix = c.NamePrefix,
                        NameSuffix = c.NameSuffix,
                        Birthday = c.Birthday?.Date.ToDateTimeOffset(),
                        Image = null
                    };
                    // Labelled entries whose wrapper or value is null are skipped. The label is
                    // never read, so every number is stored with kind Other.
                    contact.PhoneNumbers.AddRange(c.PhoneNumbers?.Where((p) => { return (p != null && p.Value != null); }).Select((p) =>
                    {
                        return new PhoneNumber() { Number = p.Value.StringValue, Kind = PhoneNumberKind.Other };
                    }));
                    contact.Emails.AddRange(c.EmailAddresses?.Where((p) => { return (p != null && p.Value != null); }).Select((p) =>
                    {
                        // The address is taken from the NSString value through an explicit cast to
                        // string, and every email gets kind Other.
                        return new EmailAddress() { Email = (string)p.Value, Kind = EmailAddressKind.Other };
                    }));
                    contact.PostalAddresses.AddRange(c.PostalAddresses?.Where((p) => { return (p != null && p.Value != null); }).Select((p) =>
                    {
                        // Only street, city, country and postal code are copied. POBox is set to
                        // null and the state or region field is not carried over.
                        return new PostalAddress()
                        {
                            StreetAddress = p.Value.Street,
                            City = p.Value.City,
                            Country = p.Value.Country,
                            PostCode = p.Value.PostalCode,
                            POBox = null,
                            Kind = PostalAddressKind.Other
                        };
                    }));

                    // The thumbnail bytes are copied into a new MemoryStream and rewound to
                    // position 0, so a reader starts at the first byte. The Contact keeps that
                    // stream, so it remains open after this method returns.
                    if (c.ImageDataAvailable && c.ThumbnailImageData != null)
                    {
                        System.IO.MemoryStream oStream = new System.IO.MemoryStream();
                        using (var nStream = c.ThumbnailImageData.AsStream())
                        {
                            nStream.CopyTo(oStream);
                            oStream.Seek(0, System.IO.SeekOrigin.Begin);
                            contact.Image = oStream;
                            nStream.Close();
                        }
                    }
                    result.Add(contact);
                });
                if (eStore != null)
                    return null;
            }

            return result;
        }

        public async Task<List<Account>> GetAccounts()
        {
            throw new System.NotImplementedException("Not implemented at iOS.");
        }

        public async Task StartWebBrowser(WebBrowserRequestArgs args)
        {
            await Xamarin.Essentials.Browser.OpenAsync(args.Url);
        }

        /// <summary>
        /// Shows a message box
        /// </summary>
        /// <param name="page">Page that shows the message box</param>
        /// <param name="caption">Title of the message box</param>
        /// <param name="message">Text of the message box</param>
        /// <param name="buttoncaption">Title of the button</param>
        public async Task ShowMessageBox(Page page, string caption, string message, string buttoncaption)
        {
            await page.DisplayAlert(caption, message, buttoncaption);
        }

        /// <summary>
        /// Shows a message box, that has an accept and a cancel button
        /// </summary>
        /// <param name="page">Page that shows the message box</param>
        /// <param name="caption">Title of the message box</param>
        /// <param name="message">Text of the message box</param>
        /// <param name="acceptcaption">Title of the accept button</param>
        /// <param name="cancelcaption">Title of the cancel button</param>
        public async Task<bool> ShowMessageBox(Page page, string caption, string message, string acceptcaption, string cancelcaption)
        {
            // Resolves to true when the accept button is tapped and false when the cancel button
            // is tapped.
            return await page.DisplayAlert(caption, message, acceptcaption, cancelcaption);
        }
    }
}
