// Stand-in for the Windows Runtime host: the installed package (the app's output folder) and the
// string resources of its Strings/en-US/Resources.resw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        private static readonly Lazy<Package> current = new Lazy<Package>(() => new Package());
        public static Package Current { get { return current.Value; } }

        public StorageFolder InstalledLocation { get; } = StorageFolder.GetFolderFromPathAsync(AppContext.BaseDirectory).AsTask().Result;

        /// <summary>The identity the package's AppxManifest.xml declares.</summary>
        public PackageId Id { get; } = new PackageId(Version.Parse((string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AppxManifest.xml"))
            .Descendants().First(e => e.Name.LocalName == "Identity").Attribute("Version")));
    }

    public sealed class PackageId
    {
        internal PackageId(Version version)
        {
            Version = new PackageVersion { Major = (ushort)version.Major, Minor = (ushort)version.Minor, Build = (ushort)version.Build, Revision = (ushort)version.Revision };
        }

        public PackageVersion Version { get; private set; }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}

namespace Windows.ApplicationModel.Resources
{
    public sealed class ResourceLoader
    {
        private readonly Lazy<Dictionary<string, string>> strings = new Lazy<Dictionary<string, string>>(() =>
        {
            // Only the en-US file is read whatever the user's language, unlike the host, which
            // picks resources for the current language.
            string file = Path.Combine(Package.Current.InstalledLocation.Path, "Strings", "en-US", "Resources.resw");
            return File.Exists(file)
                ? XDocument.Load(file).Root.Elements("data").ToDictionary(d => (string)d.Attribute("name"), d => (string)d.Element("value"))
                : new Dictionary<string, string>();
        });

        /// <summary>Empty for a key the resources do not hold, as the host gives it.</summary>
        public string GetString(string resource)
        {
            return strings.Value.TryGetValue(resource, out string value) ? value : "";
        }
    }
}
