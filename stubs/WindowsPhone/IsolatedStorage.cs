/*
 * Stand-in of the phone's isolated storage: one folder chosen by the host, where '\' and '/'
 * both separate path parts as on the phone. ApplicationSettings live in that store, in
 * __ApplicationSettings, written on every change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using WindowsPhone;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The empty Dispose is the one place here that differs from the phone: this store holds
    /// nothing to release, while the phone's IsolatedStorageFile frees its store on Dispose.
    /// </summary>
    public sealed class IsolatedStorageFile : IDisposable
    {
        IsolatedStorageFile() { }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            Directory.CreateDirectory(Device.StoreFolder);
            return new IsolatedStorageFile();
        }

        internal static string FullPath(string path) => Path.Combine(Device.StoreFolder, path.Replace('\\', '/').TrimStart('/'));

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode) => new IsolatedStorageFileStream(FullPath(path), mode);
        public bool FileExists(string path) => File.Exists(FullPath(path));
        public bool DirectoryExists(string path) => Directory.Exists(FullPath(path));
        public void CreateDirectory(string dir) => Directory.CreateDirectory(FullPath(dir));
        public void DeleteFile(string file) => File.Delete(FullPath(file));
        public void DeleteDirectory(string dir) => Directory.Delete(FullPath(dir));
        public string[] GetFileNames() => GetFileNames("*");
        public string[] GetFileNames(string searchPattern) => Find(searchPattern, Directory.GetFiles);
        public string[] GetDirectoryNames() => GetDirectoryNames("*");
        public string[] GetDirectoryNames(string searchPattern) => Find(searchPattern, Directory.GetDirectories);

        // The pattern's last part is matched against the names in the folder before it.
        static string[] Find(string pattern, Func<string, string, string[]> find)
        {
            pattern = pattern.Replace('\\', '/');
            int cut = pattern.LastIndexOf('/');
            string folder = FullPath(cut < 0 ? "" : pattern.Substring(0, cut));
            if (!Directory.Exists(folder)) return new string[0];
            return find(folder, pattern.Substring(cut + 1)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public void Remove()
        {
            if (Directory.Exists(Device.StoreFolder)) Directory.Delete(Device.StoreFolder, true);
        }

        public void Dispose() { }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        internal IsolatedStorageFileStream(string path, FileMode mode) : base(path, mode) { }
    }

    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings current;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => current ?? (current = Load());

        internal static void Reset() => current = null;

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            string file = IsolatedStorageFile.FullPath(FileName);
            if (!File.Exists(file)) return settings;
            foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)))
            {
                JsonElement v = pair.Value;
                // Only strings, whole numbers that fit an int and booleans come back from the
                // file; a long or double goes through GetInt32 and any other JSON kind through
                // GetBoolean, and both throw. The phone's settings keep any serializable type.
                settings.values[pair.Key] = v.ValueKind == JsonValueKind.String ? v.GetString()
                    : v.ValueKind == JsonValueKind.Number ? (object)v.GetInt32() : v.GetBoolean();
            }
            return settings;
        }

        public object this[string key]
        {
            get { return values[key]; }
            // The file is written on every set, while the phone writes its settings only on Save
            // or when the app closes.
            set { values[key] = value; Save(); }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            bool found = values.TryGetValue(key, out object stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }

        public bool Remove(string key)
        {
            bool removed = values.Remove(key);
            Save();
            return removed;
        }

        public void Clear()
        {
            values.Clear();
            Save();
        }

        public void Save()
        {
            Directory.CreateDirectory(Device.StoreFolder);
            File.WriteAllText(IsolatedStorageFile.FullPath(FileName), JsonSerializer.Serialize(values));
        }
    }
}
