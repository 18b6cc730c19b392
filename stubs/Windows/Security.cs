// Stand-in for the Windows Runtime host: the credential vault, kept on disk in the data folder, and
// hashing and hex encoding over System.Security.Cryptography.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Windows.Storage.Streams;

namespace Windows.Security.Credentials
{
    public sealed class PasswordCredential
    {
        private string password;

        /// <summary>
        /// The password goes only to the private field, so Password reads null until
        /// RetrievePassword copies it in; the host's constructor sets Password itself, and Add here
        /// falls back to the stored value.
        /// </summary>
        public PasswordCredential(string resource, string userName, string password)
        {
            Resource = resource;
            UserName = userName;
            this.password = password;
        }

        public string Resource { get; set; }
        public string UserName { get; set; }

        /// <summary>Empty on a credential found by a search until RetrievePassword fills it in.</summary>
        public string Password { get; set; }

        public void RetrievePassword() { Password = password; }

        internal string Stored { get { return password; } }
    }

    public sealed class PasswordVault
    {
        private static readonly object Lock = new object();
        private static string File { get { return Path.Combine(Windows.Storage.ApplicationData.DataRoot, "vault.json"); } }

        private static List<string[]> Read()
        {
            return global::System.IO.File.Exists(File) ? JsonSerializer.Deserialize<List<string[]>>(global::System.IO.File.ReadAllText(File)) : new List<string[]>();
        }

        private static void Write(List<string[]> entries) { Windows.Storage.SettingsFile.WriteWhole(File, JsonSerializer.Serialize(entries)); }

        public void Add(PasswordCredential credential)
        {
            lock (Lock)
            {
                var entries = Read();
                entries.RemoveAll(e => e[0] == credential.Resource && e[1] == credential.UserName);
                entries.Add(new[] { credential.Resource, credential.UserName, credential.Password ?? credential.Stored });
                Write(entries);
            }
        }

        /// <summary>Throws when the vault holds nothing for the resource, as the host does.</summary>
        public IReadOnlyList<PasswordCredential> FindAllByResource(string resource)
        {
            lock (Lock)
            {
                var found = Read().Where(e => e[0] == resource).Select(e => new PasswordCredential(e[0], e[1], e[2])).ToList();
                if (found.Count == 0)
                    throw new Exception("Element not found.");
                return found;
            }
        }

        public void Remove(PasswordCredential credential)
        {
            lock (Lock)
            {
                var entries = Read();
                entries.RemoveAll(e => e[0] == credential.Resource && e[1] == credential.UserName);
                Write(entries);
            }
        }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static IBuffer CreateFromByteArray(byte[] value) { return new ByteBuffer((byte[])value.Clone()); }
        public static string EncodeToHexString(IBuffer buffer) { return Convert.ToHexString(((ByteBuffer)buffer).Data).ToLowerInvariant(); }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Sha256 { get { return "SHA256"; } }
    }

    public sealed class HashAlgorithmProvider
    {
        private readonly global::System.Security.Cryptography.HashAlgorithmName name;

        private HashAlgorithmProvider(string algorithm) { name = new global::System.Security.Cryptography.HashAlgorithmName(algorithm); }

        /// <summary>
        /// Any name is accepted here, and an unknown one fails only when HashData or HashLength
        /// runs, whereas the host's OpenAlgorithm throws for it.
        /// </summary>
        public static HashAlgorithmProvider OpenAlgorithm(string algorithm) { return new HashAlgorithmProvider(algorithm); }

        public uint HashLength { get { return (uint)HashData(new ByteBuffer(new byte[0])).Length; } }

        public IBuffer HashData(IBuffer data)
        {
            using (var hash = global::System.Security.Cryptography.IncrementalHash.CreateHash(name))
            {
                hash.AppendData(((ByteBuffer)data).Data);
                return new ByteBuffer(hash.GetHashAndReset());
            }
        }
    }
}
