// Stand-in for the Windows Runtime host: app data (LocalFolder, TemporaryFolder, LocalSettings kept on
// disk) and storage files and folders over the machine's file system. One data folder holds it all;
// the PSEXPRESS_DATA environment variable moves it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Search;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }
    public enum NameCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists }
    public enum StorageDeleteOption { Default, PermanentDelete }
    public enum FileAccessMode { Read, ReadWrite }
    public enum ApplicationDataCreateDisposition { Always, Existing }

    public sealed partial class ApplicationData
    {
        internal static readonly string DataRoot = Environment.GetEnvironmentVariable("PSEXPRESS_DATA")
            ?? global::System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PSExpress");

        private static readonly Lazy<ApplicationData> current = new Lazy<ApplicationData>(() => new ApplicationData());
        public static ApplicationData Current { get { return current.Value; } }

        public StorageFolder LocalFolder { get; private set; }
        public StorageFolder TemporaryFolder { get; private set; }
        public ApplicationDataContainer LocalSettings { get; private set; }

        private ApplicationData()
        {
            LocalFolder = StorageFolder.Open(global::System.IO.Path.Combine(DataRoot, "LocalState"));
            TemporaryFolder = StorageFolder.Open(global::System.IO.Path.Combine(DataRoot, "TempState"));
            LocalSettings = SettingsFile.Load(global::System.IO.Path.Combine(DataRoot, "settings.json"));
        }
    }

    public sealed partial class ApplicationDataContainer
    {
        private readonly Dictionary<string, ApplicationDataContainer> containers = new Dictionary<string, ApplicationDataContainer>();
        private readonly Action save;

        internal ApplicationDataContainer(string name, Action save)
        {
            Name = name;
            this.save = save;
            Values = new PropertySet(save);
        }

        public string Name { get; private set; }
        public IPropertySet Values { get; private set; }
        public IReadOnlyDictionary<string, ApplicationDataContainer> Containers { get { return containers; } }

        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            lock (SettingsFile.Lock)
            {
                if (!containers.TryGetValue(name, out ApplicationDataContainer container))
                {
                    if (disposition == ApplicationDataCreateDisposition.Existing)
                        throw new KeyNotFoundException(name);
                    containers[name] = container = new ApplicationDataContainer(name, save);
                    save();
                }
                return container;
            }
        }

        internal JsonObject ToJson()
        {
            var values = new JsonObject();
            foreach (var pair in (PropertySet)Values)
                values[pair.Key] = new JsonObject { ["t"] = pair.Value.GetType().FullName, ["v"] = JsonSerializer.SerializeToNode(pair.Value, pair.Value.GetType()) };
            var children = new JsonObject();
            foreach (var pair in containers)
                children[pair.Key] = pair.Value.ToJson();
            return new JsonObject { ["values"] = values, ["containers"] = children };
        }

        internal void FromJson(JsonObject json)
        {
            foreach (var pair in json["values"].AsObject())
                ((PropertySet)Values).Load(pair.Key, pair.Value["v"].Deserialize(Type.GetType((string)pair.Value["t"])));
            foreach (var pair in json["containers"].AsObject())
            {
                var child = new ApplicationDataContainer(pair.Key, save);
                child.FromJson(pair.Value.AsObject());
                containers[pair.Key] = child;
            }
        }
    }

    /// <summary>The settings tree, written whole to its file after every change.</summary>
    internal static class SettingsFile
    {
        internal static readonly object Lock = new object();

        internal static ApplicationDataContainer Load(string file)
        {
            ApplicationDataContainer root = null;
            root = new ApplicationDataContainer("", () =>
            {
                lock (Lock) WriteWhole(file, root.ToJson().ToJsonString());
            });
            if (File.Exists(file))
                root.FromJson(JsonNode.Parse(File.ReadAllText(file)).AsObject());
            return root;
        }

        /// <summary>Writes a file whole through a file beside it, which then takes its place: a reader, or the
        /// next start after the process ended mid-write, finds the old contents or the new, never a part.</summary>
        internal static void WriteWhole(string file, string contents)
        {
            string part = file + "." + Guid.NewGuid().ToString("N") + ".part";
            File.WriteAllText(part, contents);
            File.Move(part, file, true);
        }
    }

    /// <summary>Setting values: a missing key reads as null, and storing null removes the key.</summary>
    internal sealed class PropertySet : IPropertySet
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Action save;

        internal PropertySet(Action save) { this.save = save; }

        internal void Load(string key, object value) { values[key] = value; }

        public object this[string key]
        {
            get { lock (SettingsFile.Lock) return values.TryGetValue(key, out object value) ? value : null; }
            set
            {
                lock (SettingsFile.Lock)
                {
                    // Any type of value is stored here and written as JSON under its type name,
                    // whereas the host accepts only Windows Runtime basic types and composite
                    // values and throws for others.
                    if (value == null) values.Remove(key); else values[key] = value;
                    save();
                }
            }
        }

        public ICollection<string> Keys { get { lock (SettingsFile.Lock) return values.Keys.ToList(); } }
        public ICollection<object> Values { get { lock (SettingsFile.Lock) return values.Values.ToList(); } }
        public int Count { get { lock (SettingsFile.Lock) return values.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(string key, object value) { this[key] = value; }
        public void Add(KeyValuePair<string, object> item) { this[item.Key] = item.Value; }
        public bool ContainsKey(string key) { lock (SettingsFile.Lock) return values.ContainsKey(key); }
        public bool Contains(KeyValuePair<string, object> item) { return ContainsKey(item.Key) && Equals(this[item.Key], item.Value); }
        public bool TryGetValue(string key, out object value) { lock (SettingsFile.Lock) return values.TryGetValue(key, out value); }

        public bool Remove(string key)
        {
            lock (SettingsFile.Lock)
            {
                bool removed = values.Remove(key);
                save();
                return removed;
            }
        }

        public bool Remove(KeyValuePair<string, object> item) { return Remove(item.Key); }

        public void Clear()
        {
            lock (SettingsFile.Lock)
            {
                values.Clear();
                save();
            }
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int index) { lock (SettingsFile.Lock) ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, index); }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { lock (SettingsFile.Lock) return values.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed partial class StorageFolder
    {
        private StorageFolder(string path) { Path = path; }

        internal static StorageFolder Open(string path)
        {
            Directory.CreateDirectory(path);
            return new StorageFolder(path);
        }

        /// <summary>The code builds Windows paths; the machine's separator stands in for the backslash.</summary>
        internal static string Native(string path) { return path.Replace('\\', '/'); }

        public string Path { get; private set; }
        public string Name { get { return global::System.IO.Path.GetFileName(Path.TrimEnd('/')); } }

        public static IAsyncOperation<StorageFolder> GetFolderFromPathAsync(string path)
        {
            string native = Native(path);
            return Operation.Run(() => Directory.Exists(native) ? new StorageFolder(native) : throw new FileNotFoundException(path));
        }

        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            return StorageFile.GetFileFromPathAsync(global::System.IO.Path.Combine(Path, Native(name)));
        }

        public IAsyncOperation<StorageFolder> GetFolderAsync(string name)
        {
            return GetFolderFromPathAsync(global::System.IO.Path.Combine(Path, Native(name)));
        }

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string name, CreationCollisionOption option)
        {
            string path = global::System.IO.Path.Combine(Path, Native(name));
            return Operation.Run(() =>
            {
                // GenerateUniqueName falls through to Open, so an existing folder is returned as
                // it is, as with OpenIfExists; the host instead creates a new folder with a number
                // added to its name.
                if (Directory.Exists(path) && option == CreationCollisionOption.FailIfExists)
                    throw new IOException("Cannot create a folder that already exists: " + path);
                if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting)
                    Directory.Delete(path, true);
                return Open(path);
            });
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = global::System.IO.Path.Combine(Path, Native(desiredName));
            return Operation.Run(() =>
            {
                if (File.Exists(path) && option == CreationCollisionOption.FailIfExists)
                    throw new IOException("Cannot create a file that already exists: " + path);
                // With GenerateUniqueName an existing file is left unchanged and returned, as with
                // OpenIfExists, whereas the host creates a new file under a numbered name; only
                // ReplaceExisting empties an existing file here.
                if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
                    File.WriteAllBytes(path, new byte[0]);
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            IReadOnlyList<StorageFile> files = Directory.GetFiles(Path).OrderBy(f => f).Select(f => new StorageFile(f)).ToList();
            return Task.FromResult(files).AsAsyncOperation();
        }

        public StorageFileQueryResult CreateFileQueryWithOptions(QueryOptions queryOptions)
        {
            return new StorageFileQueryResult(this, queryOptions);
        }
    }

    public static partial class FileIO
    {
        public static IAsyncAction AppendTextAsync(StorageFile file, string contents)
        {
            return Operation.Run(() => File.AppendAllText(file.Path, contents));
        }
    }

    public sealed partial class StorageFile
    {
        internal StorageFile(string path) { Path = path; }

        public string Path { get; private set; }
        public string Name { get { return global::System.IO.Path.GetFileName(Path); } }
        public DateTimeOffset DateCreated { get { return File.GetCreationTime(Path); } }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            string native = StorageFolder.Native(path);
            return Operation.Run(() => File.Exists(native) ? new StorageFile(native) : throw new FileNotFoundException("The system cannot find the file specified.", path));
        }

        public IAsyncOperation<StorageFile> CopyAsync(StorageFolder destinationFolder)
        {
            return CopyAsync(destinationFolder, Name, NameCollisionOption.FailIfExists);
        }

        public IAsyncOperation<StorageFile> CopyAsync(StorageFolder destinationFolder, string desiredNewName, NameCollisionOption option)
        {
            string target = global::System.IO.Path.Combine(destinationFolder.Path, StorageFolder.Native(desiredNewName));
            for (int i = 2; File.Exists(target) && option == NameCollisionOption.GenerateUniqueName; i++)
                target = global::System.IO.Path.Combine(destinationFolder.Path, global::System.IO.Path.GetFileNameWithoutExtension(desiredNewName) + " (" + i + ")" + global::System.IO.Path.GetExtension(desiredNewName));
            return Operation.Run(() =>
            {
                File.Copy(Path, target, option == NameCollisionOption.ReplaceExisting);
                return new StorageFile(target);
            });
        }

        public IAsyncAction DeleteAsync()
        {
            return Operation.Run(() => File.Delete(Path));
        }

        public IAsyncAction DeleteAsync(StorageDeleteOption option)
        {
            // The option is ignored and the file is always deleted for good, whereas with Default
            // the host may move it to the Recycle Bin.
            return DeleteAsync();
        }

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return Operation.Run<IRandomAccessStreamWithContentType>(() => new FileRandomAccessStream(File.OpenRead(Path)));
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return Operation.Run<IRandomAccessStream>(() => new FileRandomAccessStream(accessMode == FileAccessMode.Read
                ? File.OpenRead(Path) : File.Open(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite)));
        }

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync()
        {
            var info = new FileInfo(Path);
            return Task.FromResult(new BasicProperties(info.Length, info.LastWriteTime)).AsAsyncOperation();
        }
    }
}

namespace Windows.Storage.FileProperties
{
    public sealed class BasicProperties
    {
        internal BasicProperties(long size, DateTimeOffset dateModified) { Size = (ulong)size; DateModified = dateModified; }
        public ulong Size { get; private set; }
        public DateTimeOffset DateModified { get; private set; }
    }
}

namespace Windows.Storage.Search
{
    public enum FolderDepth { Shallow, Deep }

    public sealed class QueryOptions
    {
        public IList<string> FileTypeFilter { get; } = new List<string>();
        public FolderDepth FolderDepth { get; set; }
    }

    public sealed class StorageFileQueryResult
    {
        private readonly StorageFolder folder;
        private readonly QueryOptions options;

        internal StorageFileQueryResult(StorageFolder folder, QueryOptions options) { this.folder = folder; this.options = options; }

        public IAsyncOperation<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            SearchOption depth = options.FolderDepth == FolderDepth.Deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // An empty FileTypeFilter takes every file, and each entry is compared with the whole
            // extension, ignoring case, so an entry of "*" matches nothing; the host reads "*" as
            // any type.
            IReadOnlyList<StorageFile> files = Directory.GetFiles(folder.Path, "*", depth)
                .Where(f => options.FileTypeFilter.Count == 0 || options.FileTypeFilter.Contains(global::System.IO.Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                .OrderBy(f => f).Select(f => StorageFile.GetFileFromPathAsync(f).AsTask().Result).ToList();
            return Task.FromResult(files).AsAsyncOperation();
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    public interface IInputStream : IDisposable
    {
    }

    public interface IRandomAccessStream : IDisposable
    {
        ulong Size { get; }
        IInputStream GetInputStreamAt(ulong position);
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
    }

    /// <summary>Bytes behind an IBuffer.</summary>
    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] data) { Data = data; }
        internal byte[] Data { get; private set; }
        public uint Length { get { return (uint)Data.Length; } }
    }

    internal sealed class StreamInput : IInputStream
    {
        internal StreamInput(Stream stream) { Stream = stream; }
        internal Stream Stream { get; private set; }
        public void Dispose() { Stream.Dispose(); }
    }

    internal sealed class FileRandomAccessStream : IRandomAccessStreamWithContentType
    {
        private readonly Stream stream;
        internal FileRandomAccessStream(Stream stream) { this.stream = stream; }
        public ulong Size { get { return (ulong)stream.Length; } }

        /// <summary>
        /// The input handed out shares this stream and its position, so disposing it, or a
        /// DataReader over it, closes this stream too, and a later call moves the position under an
        /// earlier input; the host gives an input stream that can be closed on its own.
        /// </summary>
        public IInputStream GetInputStreamAt(ulong position)
        {
            stream.Position = (long)position;
            return new StreamInput(stream);
        }

        public void Dispose() { stream.Dispose(); }
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        private readonly MemoryStream stream = new MemoryStream();

        public ulong Size { get { return (ulong)stream.Length; } }

        public IInputStream GetInputStreamAt(ulong position)
        {
            // Each call reads a copy of the bytes written so far, so later writes through
            // AsStreamForWrite never reach an input stream already handed out.
            return new StreamInput(new MemoryStream(stream.ToArray()) { Position = (long)position });
        }

        internal MemoryStream Stream { get { return stream; } }

        public void Dispose() { stream.Dispose(); }
    }

    public sealed partial class DataReader : IDisposable
    {
        private IInputStream input;
        private readonly Queue<byte> loaded = new Queue<byte>();

        public DataReader(IInputStream inputStream) { input = inputStream; }

        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            return Task.Run(async () =>
            {
                byte[] chunk = new byte[count];
                int total = 0, read;
                while (total < count && (read = await ((StreamInput)input).Stream.ReadAsync(chunk, total, (int)count - total)) > 0)
                    total += read;
                for (int i = 0; i < total; i++) loaded.Enqueue(chunk[i]);
                return (uint)total;
            }).AsAsyncOperation();
        }

        public void ReadBytes(byte[] value)
        {
            for (int i = 0; i < value.Length; i++) value[i] = loaded.Dequeue();
        }

        /// <summary>Reads that many bytes of UTF-8 text.</summary>
        public string ReadString(uint codeUnitCount)
        {
            byte[] value = new byte[codeUnitCount];
            ReadBytes(value);
            return global::System.Text.Encoding.UTF8.GetString(value);
        }

        /// <summary>Leaves the stream open for its owner instead of closing it with the reader.</summary>
        public IInputStream DetachStream()
        {
            IInputStream detached = input;
            input = null;
            return detached;
        }

        public void Dispose() { input?.Dispose(); }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this StorageFile file)
        {
            return Task.Run(() => (Stream)File.OpenRead(file.Path));
        }

        public static Task<Stream> OpenStreamForWriteAsync(this StorageFile file)
        {
            return Task.Run(() => (Stream)File.Open(file.Path, FileMode.OpenOrCreate, FileAccess.Write));
        }
    }

    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForRead(this IRandomAccessStream stream)
        {
            return ((StreamInput)stream.GetInputStreamAt(0)).Stream;
        }

        public static Stream AsStreamForWrite(this IRandomAccessStream stream)
        {
            // Only an InMemoryRandomAccessStream can be cast here, so a stream opened from a file
            // throws InvalidCastException, whereas the host wraps any writable random-access
            // stream.
            return ((InMemoryRandomAccessStream)stream).Stream;
        }
    }
}

namespace Windows.Storage
{
    public static partial class FileIO
    {
        public static IAsyncOperation<string> ReadTextAsync(StorageFile file)
        {
            return Operation.Run(() => File.ReadAllText(file.Path));
        }

        public static IAsyncAction WriteTextAsync(StorageFile file, string contents)
        {
            return Operation.Run(() => SettingsFile.WriteWhole(file.Path, contents));
        }
    }
}
