/*
 * Maps the unattend root element to an array of settings blocks for XmlSerializer. Each block
 * holds its pass, its wasPassProcessed flag and its component elements.
 */
using System.Xml.Serialization;
using UnattendUtils.Components;

namespace UnattendUtils
{
    [XmlRoot(ElementName = "unattend")]
    public class UnattendSchema
    {
        [XmlElement("settings")]
        public Settings[] Settings { get; set; }
    }

    public class Settings
    {
        [XmlAttribute("wasPassProcessed")]
        public bool WasPassProcessed { get; set; }

        [XmlAttribute("pass")]
        public SettingType Pass { get; set; }

        [XmlElement("component")]
        public ComponentBase[] ComponentBases { get; set; }
    }
}
