// Stand-in for the PCLStorage package over System.IO. LocalStorage is the app data folder
// (Xamarin.Essentials.FileSystem.AppDataDirectory). The work is done at once and returned as
// completed tasks, so callers that block with .Result cannot deadlock.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Only two of the library's options exist here; PCLStorage also has GenerateUniqueName and
    /// FailIfExists, so the numeric values of these two differ from the real enum.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        OpenIfExists
    }

    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage
        {
            get { return new FileSystemFolder(Xamarin.Essentials.FileSystem.AppDataDirectory); }
        }
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task DeleteAsync();
    }

    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
        }

        public string Name { get; }
        public string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting)
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
            {
                using (new FileStream(path, FileMode.Create, System.IO.FileAccess.Write))
                {
                }
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        /// <summary>Fails with FileNotFoundException when there is no such file.</summary>
        public Task<IFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                return Task.FromException<IFile>(new FileNotFoundException("File does not exist: " + path, path));
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (File.Exists(path))
            {
                return Task.FromResult(ExistenceCheckResult.FileExists);
            }
            if (Directory.Exists(path))
            {
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            }
            return Task.FromResult(ExistenceCheckResult.NotFound);
        }
    }

    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
        }

        public string Name { get; }
        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            try
            {
                Stream stream = fileAccess == FileAccess.Read
                    ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read)
                    : new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.None);
                return Task.FromResult(stream);
            }
            catch (Exception ex)
            {
                return Task.FromException<Stream>(ex);
            }
        }

        /// <summary>Fails with FileNotFoundException when the file is already gone.</summary>
        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
            {
                return Task.FromException(new FileNotFoundException("File does not exist: " + Path, Path));
            }
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}
