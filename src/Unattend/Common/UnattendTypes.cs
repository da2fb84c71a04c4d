/*
 * Enums for the component names, node kinds and configuration passes of an unattend file, plus a
 * small internal node-access interface.
 */
using System.Xml.Serialization;

namespace UnattendUtils
{
    /// <summary>
    /// Names of the supported unattend components.
    /// </summary>
    public enum ComponentType
    {
        /// <summary>
        /// The XmlEnum names are the exact text written to and read from the component's "name"
        /// attribute. UnKnown must stay 0, because EnumHelper treats default(TEnum) as "not found".
        /// TryParseWithContains matches "Microsoft-Windows-Shell-Setup" to ShellSetup by removing
        /// the hyphens and checking containment.
        /// </summary>
        [XmlEnum(Name = "UnKnown")]
        UnKnown = 0,

        [XmlEnum(Name = "Microsoft-Windows-Deployment")]
        Deployment = 1,

        [XmlEnum(Name = "Microsoft-Windows-International-Core")]
        InternationalCore = 2,

        [XmlEnum(Name = "Microsoft-Windows-Shell-Setup")]
        ShellSetup = 3
    }

    internal interface IGetNodes
    {
        object GetTNodes();
    }

    /// <summary>
    /// Types of nodes in an unattend file.
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// These members carry no XmlEnum names; ShellSetupComponent.GetComponent uses them to
        /// choose how to wrap a node.
        /// </summary>
        UnKnown = 0,
        Unattend = 1,
        Settings = 2,
        Deployment = 3,
        Reseal = 4,
        InternationalCore = 5,
        ShellSetup = 6,
        UserAccounts = 7,
        OOBE = 8,
        AutoLogon = 9,
        RunSynchronous = 10
    }

    /// <summary>
    /// Configuration passes of an unattend file.
    /// </summary>
    public enum SettingType
    {
        [XmlEnum(Name = "UnKnown")]
        UnKnown = 0,

        /// <summary>
        /// Each name is the lower-camel pass name used in unattend files.
        /// </summary>
        [XmlEnum(Name = "auditSystem")]
        AuditSystem = 1,

        [XmlEnum(Name = "auditUser")]
        AuditUser = 2,

        [XmlEnum(Name = "generalize")]
        Generalize = 3,

        [XmlEnum(Name = "offlineServicing")]
        OfflineServicing = 4,

        [XmlEnum(Name = "oobeSystem")]
        OOBESystem = 5,

        [XmlEnum(Name = "specialize")]
        Specialize = 6,

        [XmlEnum(Name = "windowsPE")]
        WindowsPE = 7
    }
}
