// Stands in for Xamarin.iOS' Foundation (the app bundle's Info.plist and Apple's object, string, data
// and date types): plain values; the bundle's info dictionary is state a test fills.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Foundation
{
    public class NSObject
    {
    }

    public class NSString : NSObject
    {
        private readonly string _value;

        public NSString(string value)
        {
            _value = value;
        }

        public static explicit operator string(NSString str) => str?._value;

        public override string ToString() => _value;
    }

    /// <summary>Bytes; ToString reads them as UTF-8 text.</summary>
    public class NSData : NSObject
    {
        private readonly byte[] _bytes;

        private NSData(byte[] bytes)
        {
            _bytes = bytes;
        }

        public static NSData FromString(string s) => new NSData(Encoding.UTF8.GetBytes(s));

        public Stream AsStream() => new MemoryStream(_bytes, false);

        public override string ToString() => Encoding.UTF8.GetString(_bytes);
    }

    /// <summary>An instant as seconds from 2001-01-01 00:00 UTC.</summary>
    public class NSDate : NSObject
    {
        public double SecondsSinceReferenceDate { get; set; }
    }

    public class NSDateComponents : NSObject
    {
        public NSDate Date { get; set; }
    }

    /// <summary>Null for a missing key.</summary>
    public class NSDictionary : NSObject
    {
        private readonly Dictionary<string, NSObject> _items = new Dictionary<string, NSObject>();

        public NSObject this[string key]
        {
            get { return _items.TryGetValue(key, out var value) ? value : null; }
            set { _items[key] = value; }
        }
    }

    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; set; } = new NSBundle();

        /// <summary>The Info.plist entries (CFBundleIdentifier, CFBundleShortVersionString…).</summary>
        public NSDictionary InfoDictionary { get; set; } = new NSDictionary();

        public NSObject ObjectForInfoDictionary(string key) => InfoDictionary[key];
    }

    public class NSError : NSObject
    {
    }

    public class NSUuid : NSObject
    {
        private readonly string _value;

        public NSUuid(string value)
        {
            _value = value;
        }

        public string AsString() => _value;
    }
}
