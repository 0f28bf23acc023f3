using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Zendanix.Belmerel.Shared.Storage
{
    public enum CollisionOptions
    {
        /// <summary>
        /// An existing file is emptied.
        /// </summary>
        ReplaceExisting,
        /// <summary>
        /// An existing file is kept as it is.
        /// </summary>
        OpenIfExists,
        /// <summary>
        /// A free name is chosen when the name is taken.
        /// </summary>
        GenerateUniqueName
    }

    public interface IStorageFolder
    {
        string FullPath { get; }
        Task<List<IStorageFile>> GetFilesAsync();
        Task<bool> FileExistsAsync(string name);
        /// <summary>
        /// Null when the folder holds no such file.
        /// </summary>
        Task<IStorageFile> GetFileAsync(string name);
        Task<IStorageFile> CreateFileAsync(string name, CollisionOptions options);
    }

    public interface IStorageFile
    {
        Task<Stream> OpenForReadingAsync();
        /// <summary>
        /// The content is kept; the stream starts at the beginning.
        /// </summary>
        Task<Stream> OpenForWritingAsync();
        Task DeleteAsync();
    }
}
