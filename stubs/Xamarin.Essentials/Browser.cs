// Stands in for Xamarin.Essentials' Browser (the device's web browser): it prints the address it
// was asked to open and keeps it for a test to read.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        /// <summary>The address of the last OpenAsync call, null before the first.</summary>
        public static string LastOpenedUri { get; set; }

        public static Task OpenAsync(string uri)
        {
            LastOpenedUri = uri;
            Console.WriteLine($"[Browser] open {uri}");
            return Task.CompletedTask;
        }
    }
}
