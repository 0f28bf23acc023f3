/*
 * Implements the storage interfaces directly on System.IO. LocalFS.Current hands out folder
 * objects for a path without touching the disk. Each folder lists, checks and creates files, and
 * each file opens and deletes itself. Every method does its IO synchronously and returns a
 * completed task, so file-system exceptions are thrown by the call itself. The caller owns every
 * returned stream and must dispose it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Zendanix.Belmerel.Shared.Storage.LocalFS
{
    /// <summary>
    /// Storage on the device's own file system.
    /// </summary>
    public class LocalFS
    {
        public static LocalFS Current { get; } = new LocalFS();

        /// <summary>
        /// The path is not checked, so the folder may not exist yet.
        /// </summary>
        public IStorageFolder GetFolderFromPath(string path)
        {
            return new LocalFSFolder(path);
        }
    }

    internal class LocalFSFolder : IStorageFolder
    {
        public LocalFSFolder(string path)
        {
            FullPath = path;
        }

        public string FullPath { get; }

        public Task<List<IStorageFile>> GetFilesAsync()
        {
            // A missing folder gives an empty list. Directory.GetFiles returns full paths of the
            // top level only.
            List<IStorageFile> files = Directory.Exists(FullPath)
                ? Directory.GetFiles(FullPath).Select(x => (IStorageFile)new LocalFSFile(x)).ToList()
                : new List<IStorageFile>();
            return Task.FromResult(files);
        }

        public Task<bool> FileExistsAsync(string name)
        {
            // Also false when the folder is missing or the name is a directory.
            return Task.FromResult(File.Exists(Path.Combine(FullPath, name)));
        }

        public Task<IStorageFile> GetFileAsync(string name)
        {
            string path = Path.Combine(FullPath, name);
            return Task.FromResult(File.Exists(path) ? (IStorageFile)new LocalFSFile(path) : null);
        }

        public Task<IStorageFile> CreateFileAsync(string name, CollisionOptions options)
        {
            // Creates missing parent folders and does nothing if the folder already exists.
            Directory.CreateDirectory(FullPath);
            string path = Path.Combine(FullPath, name);
            if (options == CollisionOptions.GenerateUniqueName)
            {
                // For example, a taken report.txt becomes report (2).txt, then report (3).txt.
                // Each candidate is built from the original name, not from the last one tried.
                for (int i = 2; File.Exists(path); i++)
                    path = Path.Combine(FullPath, string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(name), i, Path.GetExtension(name)));
            }

            // The empty using creates the file and closes it at once. FileMode.Create empties an
            // existing file; OpenOrCreate keeps its content.
            using (new FileStream(path, options == CollisionOptions.ReplaceExisting ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
            {
            }

            return Task.FromResult((IStorageFile)new LocalFSFile(path));
        }
    }

    internal class LocalFSFile : IStorageFile
    {
        public LocalFSFile(string path)
        {
            FullPath = path;
        }

        public string FullPath { get; }

        public Task<Stream> OpenForReadingAsync()
        {
            // FileShare.ReadWrite lets others read and write while this stream is open.
            return Task.FromResult((Stream)new FileStream(FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        public Task<Stream> OpenForWritingAsync()
        {
            // Writing starts at position 0 and the length is not cut. A caller writing less than
            // was there must set the length itself.
            return Task.FromResult((Stream)new FileStream(FullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read));
        }

        public Task DeleteAsync()
        {
            // File.Delete does not throw when the file is already gone.
            File.Delete(FullPath);
            return Task.CompletedTask;
        }
    }
}
