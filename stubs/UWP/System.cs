// Stands in for the device's user accounts as the Windows Runtime reports them (Windows.System):
// the users and their properties and pictures are plain state a test fills.
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.System
{
    public class User
    {
        /// <summary>The device's locally authenticated local users, the signed-in one first.</summary>
        public static List<User> LocalUsers { get; } = new List<User>();

        public static Task<IReadOnlyList<User>> FindAllAsync(UserType type, UserAuthenticationStatus status)
        {
            return Task.FromResult<IReadOnlyList<User>>(LocalUsers.ToArray());
        }

        /// <summary>The user's properties by KnownUserProperties name.</summary>
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IRandomAccessStreamReference Picture { get; set; }

        public Task<object> GetPropertyAsync(string value)
        {
            object property;
            Properties.TryGetValue(value, out property);
            return Task.FromResult(property);
        }

        public Task<IRandomAccessStreamReference> GetPictureAsync(UserPictureSize desiredSize)
        {
            return Task.FromResult(Picture);
        }
    }

    public static class KnownUserProperties
    {
        public static string DisplayName => "DisplayName";
        public static string FirstName => "FirstName";
        public static string LastName => "LastName";
        public static string DomainName => "DomainName";
    }

    public enum UserType
    {
        LocalUser
    }

    public enum UserAuthenticationStatus
    {
        LocallyAuthenticated
    }

    public enum UserPictureSize
    {
        Size424x424
    }
}
