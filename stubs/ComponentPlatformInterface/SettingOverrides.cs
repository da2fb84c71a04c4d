// Stand-in for the Windows System Image Manager's Component Platform Interface (Windows ADK).
// It is not the real API: settings are created as elements of the answer file's XML.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.ComponentStudio.ComponentPlatformInterface
{
    /// <summary>
    /// Creates settings in a component of a configuration pass.
    /// </summary>
    public class AnswerFileSettingOverrides
    {
        private readonly XElement root;

        internal AnswerFileSettingOverrides(XElement root)
        {
            this.root = root;
        }

        public AnswerFileSettingOverride Create(Identity identity, string path, ConfigurationPass pass, CreateOptions options)
        {
            XElement component = AnswerFileXml.Component(root, identity, pass, null);
            return new SettingOverrides(component).Create(path, options);
        }
    }

    /// <summary>
    /// Creates components in a configuration pass.
    /// </summary>
    public class AnswerFileComponentSettings
    {
        private readonly XElement root;

        internal AnswerFileComponentSettings(XElement root)
        {
            this.root = root;
        }

        public AnswerFileComponentSetting Create(Identity identity, ConfigurationPass pass, CreateOptions options)
        {
            return new AnswerFileComponentSetting(AnswerFileXml.Component(root, identity, pass, options));
        }
    }

    /// <summary>
    /// A component of the answer file.
    /// </summary>
    public class AnswerFileComponentSetting
    {
        internal AnswerFileComponentSetting(XElement element)
        {
            SettingOverrides = new SettingOverrides(element);
        }

        public SettingOverrides SettingOverrides { get; }
    }

    /// <summary>
    /// Creates settings below a component or setting along a slash-separated path.
    /// </summary>
    public class SettingOverrides
    {
        private readonly XElement parent;

        internal SettingOverrides(XElement parent)
        {
            this.parent = parent;
        }

        public AnswerFileSettingOverride Create(string path, CreateOptions options)
        {
            XElement element = parent;
            string[] steps = path.Split('/');
            for (int i = 0; i < steps.Length; i++)
            {
                element = AnswerFileXml.Step(element, new XElement(parent.Name.Namespace + steps[i]), i == steps.Length - 1 ? options : (CreateOptions?)null);
            }
            return new AnswerFileSettingOverride(element);
        }
    }

    public class SettingOverride
    {
        public enum ActionType
        {
            Add
        }
    }

    /// <summary>
    /// A setting of the answer file.
    /// </summary>
    public class AnswerFileSettingOverride : SettingOverride
    {
        private readonly XElement element;

        internal AnswerFileSettingOverride(XElement element)
        {
            this.element = element;
            SettingOverrides = new SettingOverrides(element);
        }

        public SettingOverrides SettingOverrides { get; }

        public ActionType Action
        {
            set { element.SetAttributeValue(AnswerFileXml.Wcm + "action", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Sets the setting's text; null leaves the setting out of the file and throws.
        /// </summary>
        public string Value
        {
            set
            {
                if (value == null)
                {
                    element.Remove();
                    throw new ArgumentNullException(nameof(Value));
                }
                element.Value = value;
            }
        }
    }

    internal static class AnswerFileXml
    {
        internal static readonly XNamespace Wcm = "http://schemas.microsoft.com/WMIConfig/2002/State";
        internal static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Finds or creates settings[@pass], then finds (options null) or creates the identity's component in it.
        /// </summary>
        internal static XElement Component(XElement root, Identity identity, ConfigurationPass pass, CreateOptions? options)
        {
            XNamespace ns = root.Name.Namespace;
            string passName = pass.ToString();
            passName = char.ToLowerInvariant(passName[0]) + passName.Substring(1);
            XElement settings = Step(root, new XElement(ns + "settings", new XAttribute("pass", passName)), null, "pass");
            XElement component = new XElement(ns + "component",
                new XAttribute("name", identity.Name),
                new XAttribute("processorArchitecture", identity.ProcessorArchitecture),
                new XAttribute("publicKeyToken", identity.PublicKeyToken),
                new XAttribute("language", identity.Language),
                new XAttribute("versionScope", identity.VersionScope),
                new XAttribute(XNamespace.Xmlns + "wcm", Wcm),
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi));
            return Step(settings, component, options, "name", "processorArchitecture");
        }

        /// <summary>
        /// Adds the created element to the parent, matched on its name and key attributes:
        /// no options finds an existing one first; Fail throws if one exists; Default replaces one
        /// without wcm:action, while list items stay and the new element follows them.
        /// </summary>
        internal static XElement Step(XElement parent, XElement created, CreateOptions? options, params string[] keys)
        {
            XElement[] same = parent.Elements(created.Name).Where(e => keys.All(k => (string)e.Attribute(k) == (string)created.Attribute(k))).ToArray();
            if (options == null && same.Length > 0)
            {
                return same[0];
            }
            if (options == CreateOptions.Fail && same.Length > 0)
            {
                throw new InvalidOperationException(created.Name.LocalName + " already exists.");
            }
            XElement plain = same.FirstOrDefault(e => e.Attribute(Wcm + "action") == null);
            if (plain != null)
            {
                plain.ReplaceWith(created);
            }
            else
            {
                parent.Add(created);
            }
            return created;
        }
    }
}
