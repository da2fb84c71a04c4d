using System.Xml.Serialization;

namespace UnattendUtils.Components
{
    /// <summary>
    /// XmlInclude lets the serializer write and read the derived components where a ComponentBase
    /// is declared.
    /// </summary>
    [XmlRoot(ElementName = "component")]
    [XmlInclude(typeof(DeploymentComponent))]
    [XmlInclude(typeof(InternationalCoreComponent))]
    [XmlInclude(typeof(ShellSetupComponent))]
    public class ComponentBase
    {
        /// <summary>
        /// Gets or sets the processorArchitecture attribute value.
        /// </summary>
        [XmlAttribute("processorArchitecture")]
        public string ProcessorArchitecture { get; set; }

        /// <summary>
        /// Gets or sets the publicKeyToken attribute value.
        /// </summary>
        [XmlAttribute("publicKeyToken")]
        public string PublicKeyToken { get; set; }

        /// <summary>
        /// Gets or sets the versionScope attribute value.
        /// </summary>
        [XmlAttribute("versionScope")]
        public string VersionScope { get; set; }

        /// <summary>
        /// Gets or sets the component type attribute value.
        /// </summary>
        [XmlAttribute("name")]
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// Gets or sets the language value.
        /// </summary>
        [XmlAttribute("language")]
        public string Language { get; set; }

        /// <summary>
        /// Overridden by each component. The base type reports UnKnown.
        /// </summary>
        public virtual ComponentType GetComponentType()
        {
            return ComponentType.UnKnown;
        }

        /// <summary>
        /// Copies the shared attributes, and a null source clears them to null. ComponentType comes
        /// from this instance's override, never from the source.
        /// </summary>
        public void SetComponentBase(ComponentBase component)
        {
            ProcessorArchitecture = component?.ProcessorArchitecture;
            PublicKeyToken = component?.PublicKeyToken;
            VersionScope = component?.VersionScope;
            Language = component?.Language;

            ComponentType = GetComponentType();
        }
    }
}
