using System;

namespace Zendanix.Belmerel.Shared
{
    public static class Crypt
    {
        /// <summary>
        /// A new string that no earlier call gave.
        /// </summary>
        public static string GenerateUniqueString()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
