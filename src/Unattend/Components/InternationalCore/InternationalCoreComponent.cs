namespace UnattendUtils.Components
{
    /// <summary>
    /// Components for Microsoft-Windows-International-Core component.
    /// </summary>
    public class InternationalCoreComponent : ComponentBase
    {
        /// <summary>
        /// Gets or sets the SystemLocale value.
        /// </summary>        
        public string SystemLocale { get; set; }

        /// <summary>
        /// Gets or sets the UILanguage value.
        /// </summary>        
        public string UILanguage { get; set; }

        /// <summary>
        /// Gets or sets the UserLocale value.
        /// </summary>        
        public string UserLocale { get; set; }

        /// <summary>
        /// Gets or sets the InputLocale value.
        /// </summary>        
        public string InputLocale { get; set; }

        /// <summary>
        /// XmlSerializer calls this constructor, so attributes absent from the XML keep these
        /// preset values.
        /// </summary>
        public InternationalCoreComponent()
        {
            ComponentType = ComponentType.InternationalCore;
            ProcessorArchitecture = Constants.Component_ProArc_Pro_Value;
            PublicKeyToken = Constants.Component_PubKeyToken_Pro_Value;
            VersionScope = Constants.Component_VerScope_Pro_Value;
            Language = Constants.Component_Language_Pro_Value;
        }

        /// <summary>
        /// Returns null unless node is an InternationalCoreComponent. Otherwise the node's own base
        /// attributes are overwritten from component, cleared if component is null, and the same
        /// instance is returned.
        /// </summary>
        public InternationalCoreComponent GetComponent(ComponentBase component, object node)
        {
            var coreComponent = node as InternationalCoreComponent;
            if (!(node is InternationalCoreComponent))
            {
                return coreComponent;
            }
            coreComponent.SetComponentBase(component);
            return coreComponent;
        }

        public override ComponentType GetComponentType()
        {
            return ComponentType.InternationalCore;
        }
    }
}
