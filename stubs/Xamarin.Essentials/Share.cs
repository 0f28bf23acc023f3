// Stands in for Xamarin.Essentials' Share, ShareFile, ShareFileRequest and ShareMultipleFilesRequest
// (the device's share sheet): it prints what it was asked to share and keeps the last request's title
// and file paths for a test to read.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        /// <summary>The title of the last request, null before the first.</summary>
        public static string LastTitle { get; set; }

        /// <summary>The full paths of the files of the last request, null before the first.</summary>
        public static IReadOnlyList<string> LastFiles { get; set; }

        public static Task RequestAsync(ShareFileRequest request)
        {
            return Record(request.Title, new[] { request.File });
        }

        public static Task RequestAsync(ShareMultipleFilesRequest request)
        {
            return Record(request.Title, request.Files ?? new List<ShareFile>());
        }

        static Task Record(string title, IEnumerable<ShareFile> files)
        {
            LastTitle = title;
            LastFiles = files.Select(f => f?.FullPath).ToList();
            Console.WriteLine($"[Share] \"{title}\": {string.Join(", ", LastFiles)}");
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }

        public Rectangle PresentationSourceBounds { get; set; }
    }

    public class ShareMultipleFilesRequest
    {
        public string Title { get; set; }

        public List<ShareFile> Files { get; set; }

        public Rectangle PresentationSourceBounds { get; set; }
    }
}
