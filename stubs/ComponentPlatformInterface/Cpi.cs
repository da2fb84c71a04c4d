// Stand-in for the Windows System Image Manager's Component Platform Interface (Windows ADK).
// It is not the real API: it loads answer files with System.Xml.Linq and reads a plain XML catalog
// (component elements with name, publicKeyToken, version, processorArchitecture, language, versionScope).
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.ComponentStudio.ComponentPlatformInterface
{
    /// <summary>
    /// Opens answer files and image catalogs.
    /// </summary>
    public class Cpi
    {
        public static Cpi Instance { get; } = new Cpi();

        public AnswerFile OpenAnswerFile(string path)
        {
            return new AnswerFile(XDocument.Load(path));
        }

        /// <summary>
        /// This stub ignores the catalog path, while the Component Platform Interface opens the
        /// answer file against that catalog.
        /// </summary>
        public AnswerFile OpenAnswerFile(string path, string catalogPath)
        {
            return OpenAnswerFile(path);
        }

        public OfflineImage OpenImageCatalog(string catalogPath)
        {
            return new OfflineImage(XDocument.Load(catalogPath));
        }
    }

    /// <summary>
    /// An image catalog, read from its plain XML form.
    /// </summary>
    public class OfflineImage
    {
        private readonly XDocument catalog;

        internal OfflineImage(XDocument catalog)
        {
            this.catalog = catalog;
        }

        public Identity FindComponentIdentity(string name)
        {
            XElement component = catalog.Descendants().FirstOrDefault(e => e.Name.LocalName == "component" && (string)e.Attribute("name") == name);
            if (component == null)
            {
                return null;
            }
            return new Identity(name, (string)component.Attribute("publicKeyToken"), Version.Parse((string)component.Attribute("version")),
                (string)component.Attribute("processorArchitecture"), (string)component.Attribute("language"), (string)component.Attribute("versionScope"));
        }
    }

    /// <summary>
    /// The identity of a component.
    /// </summary>
    public class Identity
    {
        public Identity(string name, string publicKeyToken, Version version, string processorArchitecture, string language, string versionScope)
        {
            Name = name;
            PublicKeyToken = publicKeyToken;
            Version = version;
            ProcessorArchitecture = processorArchitecture;
            Language = language;
            VersionScope = versionScope;
        }

        public string Name { get; }

        public string PublicKeyToken { get; }

        public Version Version { get; }

        public string ProcessorArchitecture { get; }

        public string Language { get; }

        public string VersionScope { get; }
    }
}
