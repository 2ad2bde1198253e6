// Stand-in for the WP7RootToolsSDK library, which cannot be had here: the members that
// StorageAnalyzer calls. The phone's file system is the folder named by the PHONE_ROOT environment
// variable, so "\My Documents" is PHONE_ROOT/My Documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WP7RootToolsSDK
{
    public static class Environment
    {
        internal static string PhonePath(string path)
        {
            return Path.Combine(System.Environment.GetEnvironmentVariable("PHONE_ROOT") ?? "", path.Replace('\\', '/').TrimStart('/'));
        }

        public static bool HasRootAccess()
        {
            string root = System.Environment.GetEnvironmentVariable("PHONE_ROOT");
            return !string.IsNullOrEmpty(root) && Directory.Exists(root);
        }
    }

    public abstract class FileSystemEntry
    {
        internal string FullPath;

        public string Name
        {
            get { return Path.GetFileName(FullPath); }
        }

        public bool IsFolder
        {
            get { return this is Folder; }
        }

        public bool IsFile
        {
            get { return this is File; }
        }
    }

    public class Folder : FileSystemEntry
    {
        /// <summary>
        /// Its folders, then its files, by name; a folder that does not exist lists nothing.
        /// </summary>
        public List<FileSystemEntry> GetSubItems()
        {
            List<FileSystemEntry> items = new List<FileSystemEntry>();
            if (Directory.Exists(FullPath))
            {
                items.AddRange(Directory.GetDirectories(FullPath).OrderBy(p => p, StringComparer.Ordinal).Select(p => new Folder { FullPath = p }));
                items.AddRange(Directory.GetFiles(FullPath).OrderBy(p => p, StringComparer.Ordinal).Select(p => new File { FullPath = p }));
            }
            return items;
        }
    }

    public class File : FileSystemEntry
    {
        public long Size
        {
            get { return new FileInfo(FullPath).Length; }
        }

        /// <summary>
        /// Files in ROM cannot be written: here, the read-only ones.
        /// </summary>
        public bool IsInRom
        {
            get { return new FileInfo(FullPath).IsReadOnly; }
        }
    }

    public static class FileSystem
    {
        public static Folder GetFolder(string path)
        {
            return new Folder { FullPath = Environment.PhonePath(path) };
        }
    }

    public static class Applications
    {
        /// <summary>
        /// The Title of the App element in \Applications\Install\{app}\Install\WMAppManifest.xml.
        /// </summary>
        public static string GetApplicationName(Guid applicationId)
        {
            Guid id;
            string folder = Directory.GetDirectories(Environment.PhonePath("\\Applications\\Install"))
                .First(p => Guid.TryParse(Path.GetFileName(p), out id) && id == applicationId);
            XDocument manifest = XDocument.Load(Path.Combine(folder, "Install", "WMAppManifest.xml"));
            return (string)manifest.Descendants().First(e => e.Name.LocalName == "App").Attribute("Title");
        }
    }
}
