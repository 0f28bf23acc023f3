// Stands in for Xamarin.iOS' Security keychain: generic-password records kept in a list a test can
// read or clear; a query finds the record of the same kind, service and account.
using System.Collections.Generic;
using Foundation;

namespace Security
{
    public enum SecKind
    {
        GenericPassword
    }

    public enum SecAccessible
    {
        AfterFirstUnlock
    }

    public enum SecStatusCode
    {
        Success,
        ItemNotFound,
        DuplicateItem
    }

    public class SecRecord
    {
        public SecRecord(SecKind secKind)
        {
            Kind = secKind;
        }

        internal SecKind Kind { get; }
        public string Service { get; set; }
        public string Account { get; set; }
        public NSData Generic { get; set; }
        public SecAccessible Accessible { get; set; }

        internal bool Matches(SecRecord other) => other.Kind == Kind && other.Service == Service && other.Account == Account;
    }

    public static class SecKeyChain
    {
        /// <summary>The device's keychain items.</summary>
        public static List<SecRecord> Records { get; } = new List<SecRecord>();

        public static SecRecord QueryAsRecord(SecRecord query, out SecStatusCode result)
        {
            SecRecord found = Records.Find(query.Matches);
            result = found == null ? SecStatusCode.ItemNotFound : SecStatusCode.Success;
            return found;
        }

        public static SecStatusCode Add(SecRecord record)
        {
            if (Records.Exists(record.Matches))
                return SecStatusCode.DuplicateItem;
            Records.Add(record);
            return SecStatusCode.Success;
        }
    }
}
