// Stands in for the Windows Runtime's app data folders and streams (Windows.Storage,
// Windows.Storage.Streams, and System.IO's stream helpers for them): the folders are real
// directories under a temp root, a stored picture is bytes read through a memory stream.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        /// <summary>The directory the app's folders are made in.</summary>
        public static string Root { get; set; } = Path.Combine(Path.GetTempPath(), "Windows.Stub");

        public StorageFolder LocalFolder => new StorageFolder(Path.Combine(Root, "LocalState"));

        public StorageFolder TemporaryFolder => new StorageFolder(Path.Combine(Root, "TempState"));
    }

    public class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public string Path { get; }
    }
}

namespace Windows.Storage.Streams
{
    public interface IInputStream : IDisposable
    {
    }

    public interface IRandomAccessStream : IDisposable
    {
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream, IInputStream
    {
    }

    public interface IRandomAccessStreamReference
    {
        Task<IRandomAccessStreamWithContentType> OpenReadAsync();
    }

    /// <summary>Bytes kept on the device, such as a picture; each read opens a new stream.</summary>
    public class StoredData : IRandomAccessStreamReference
    {
        private readonly byte[] _bytes;

        public StoredData(byte[] bytes)
        {
            _bytes = bytes;
        }

        public Task<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return Task.FromResult<IRandomAccessStreamWithContentType>(new StoredDataStream(_bytes));
        }

        private class StoredDataStream : MemoryStream, IRandomAccessStreamWithContentType
        {
            public StoredDataStream(byte[] bytes) : base(bytes, false)
            {
            }
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream)
        {
            return (Stream)windowsRuntimeStream;
        }

        public static Stream AsStream(this IRandomAccessStream windowsRuntimeStream)
        {
            return (Stream)windowsRuntimeStream;
        }
    }
}
