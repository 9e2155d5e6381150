/*
 * Wraps file and directory calls behind IFileSystemAccessor so engine services reach the disk
 * through one interface. It also supplies the log folder and the log file path.
 * InternalLogPathProvider builds its path from the folder an IDirectoryManager gives, and Logger
 * uses both when it opens its log.
 */
using System;
using System.IO;

namespace NationalInstruments.PackageBuilder.Engine
{
    public interface IFileSystemAccessor
    {
        string PathCombine(params string[] paths);
        string GetAssemblyDirectory();
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        void DeleteDirectory(string path);
        void CopyDirectory(string sourcePath, string destinationPath);
        string[] GetFiles(string path, string searchPattern);
        void WriteAllText(string path, string contents);
        TextWriter AppendText(string path);
        Stream OpenRead(string path);
        Stream Create(string path);
    }

    public sealed class FileSystemAccessor : IFileSystemAccessor
    {
        public string PathCombine(params string[] paths) => Path.Combine(paths);

        /// <summary>
        /// This is the folder of the assembly that holds FileSystemAccessor; the plugin loader
        /// looks for its Plugins folder here.
        /// </summary>
        public string GetAssemblyDirectory() => Path.GetDirectoryName(GetType().Assembly.Location);

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void DeleteDirectory(string path)
        {
            // A missing folder is ignored, so callers can delete without checking first; contents
            // are removed recursively.
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        public void CopyDirectory(string sourcePath, string destinationPath)
        {
            // Copies recursively, subfolders first and then files. File.Copy does not overwrite,
            // so copying onto a folder that already holds a same-named file throws IOException.
            Directory.CreateDirectory(destinationPath);
            foreach (var directory in Directory.GetDirectories(sourcePath))
            {
                CopyDirectory(directory, Path.Combine(destinationPath, Path.GetFileName(directory)));
            }
            foreach (var file in Directory.GetFiles(sourcePath))
            {
                File.Copy(file, Path.Combine(destinationPath, Path.GetFileName(file)));
            }
        }

        public string[] GetFiles(string path, string searchPattern) => Directory.GetFiles(path, searchPattern);

        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);

        /// <summary>
        /// Appends to an existing file or creates it. AutoFlush sends each WriteLine to the file
        /// without a separate Flush.
        /// </summary>
        public TextWriter AppendText(string path) => new StreamWriter(path, true) { AutoFlush = true };

        public Stream OpenRead(string path) => File.OpenRead(path);

        public Stream Create(string path) => File.Create(path);
    }

    public interface IDirectoryManager
    {
        string LogDirectory { get; }
    }

    public sealed class DirectoryManager : IDirectoryManager
    {
        /// <summary>
        /// The log folder sits under the user's local application data folder and is computed once
        /// per instance.
        /// </summary>
        public string LogDirectory { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalleVio", "Logs");
    }

    public interface IInternalLogPathProvider
    {
        string LogFilePath { get; }
    }

    public sealed class InternalLogPathProvider : IInternalLogPathProvider
    {
        public InternalLogPathProvider(IDirectoryManager directoryManager)
        {
            LogFilePath = Path.Combine(directoryManager.LogDirectory, "JalleVio.log");
        }

        public string LogFilePath { get; }
    }
}
