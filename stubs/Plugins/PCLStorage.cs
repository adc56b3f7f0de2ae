// Stand-in for the PCLStorage package (not served here): the calls the app makes, done on System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Only two values are defined for each of these enums here. PCLStorage's
    /// CreationCollisionOption also has GenerateUniqueName and FailIfExists, and its
    /// NameCollisionOption also has GenerateUniqueName, so the numeric values differ too.
    /// </summary>
    public enum CreationCollisionOption { ReplaceExisting, OpenIfExists }
    public enum NameCollisionOption { ReplaceExisting, FailIfExists }
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }
    public enum FileAccess { Read, ReadAndWrite }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task DeleteAsync();
        Task RenameAsync(string newName, NameCollisionOption collisionOption = NameCollisionOption.FailIfExists);
        Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<IList<IFile>> GetFilesAsync();
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFile> GetFileFromPathAsync(string path);
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();
    }

    public static class PortablePath
    {
        public static string Combine(params string[] paths) => System.IO.Path.Combine(paths);
    }

    public static class FileExtensions
    {
        public static async Task<string> ReadAllTextAsync(this IFile file)
        {
            using (var reader = new StreamReader(await file.OpenAsync(FileAccess.Read)))
                return await reader.ReadToEndAsync();
        }

        /// <summary>Replaces the whole content of the file.</summary>
        public static async Task WriteAllTextAsync(this IFile file, string contents)
        {
            using (var stream = await file.OpenAsync(FileAccess.ReadAndWrite))
            {
                stream.SetLength(0);
                var bytes = Encoding.UTF8.GetBytes(contents);
                await stream.WriteAsync(bytes, 0, bytes.Length);
            }
        }
    }

    class DiskFileSystem : IFileSystem
    {
        public IFolder LocalStorage => new DiskFolder(Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create)).FullName);

        public Task<IFile> GetFileFromPathAsync(string path)
            => Task.FromResult<IFile>(File.Exists(path) ? new DiskFile(path) : null);

        public Task<IFolder> GetFolderFromPathAsync(string path)
            => Task.FromResult<IFolder>(Directory.Exists(path) ? new DiskFolder(path) : null);
    }

    class DiskFolder : IFolder
    {
        public DiskFolder(string path) { Path = path; }
        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
                File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            // A missing file throws System.IO.FileNotFoundException in this stub. PCLStorage
            // throws its own FileNotFoundException from PCLStorage.Exceptions, so a catch written
            // for one type does not catch the other.
            if (!File.Exists(path)) throw new FileNotFoundException("File not found: " + path, path);
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IList<IFile>> GetFilesAsync()
            => Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new DiskFile(f)).ToList());

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
            return Task.FromResult<IFolder>(new DiskFolder(Directory.CreateDirectory(path).FullName));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }
    }

    class DiskFile : IFile
    {
        public DiskFile(string path) { Path = path; }
        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; private set; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
            => Task.FromResult<Stream>(fileAccess == FileAccess.Read
                ? File.Open(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)
                : File.Open(Path, FileMode.Open, System.IO.FileAccess.ReadWrite));

        public Task DeleteAsync()
        {
            // As in GetFileAsync, deleting a missing file raises the System.IO exception type
            // here, not the one from PCLStorage.Exceptions.
            if (!File.Exists(Path)) throw new FileNotFoundException("File not found: " + Path, Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task RenameAsync(string newName, NameCollisionOption collisionOption = NameCollisionOption.FailIfExists)
            => MoveAsync(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), newName), collisionOption);

        public Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting)
        {
            if (File.Exists(newPath))
            {
                if (collisionOption == NameCollisionOption.FailIfExists) throw new IOException("File already exists: " + newPath);
                File.Delete(newPath);
            }
            File.Move(Path, newPath);
            Path = newPath;
            return Task.CompletedTask;
        }
    }
}
