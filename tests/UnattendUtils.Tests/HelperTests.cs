/*
 * Tests the helper layer with small fixed inputs and no files: XPath string parsing, enum lookup
 * from XPath attributes or from node types, XML serialization round trips, the pass-to-reseal-mode
 * converter and string comparison. Every test stands alone and shares only the component XPath
 * constant. The assembly-level attribute makes every test in the assembly run one after another.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using UnattendUtils.Components;
using UnattendUtils.Helper;
using Xunit;

// One test counts the loaded assemblies, so no other test may load one meanwhile.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnattendUtils.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// This relative path has a pass filter on settings and a name filter on component, but no
        /// language filter. The negative lookup below relies on that.
        /// </summary>
        private const string ComponentXPath = "//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-International-Core']";

        [Fact]
        public void XPathHelper_ParsesPathsAndRefusesBadInput()
        {
            // A path starting with // is expected to be anchored under /unattend. An already
            // absolute path such as /a/b is expected to come back unchanged.
            Assert.Equal("/unattend/settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-International-Core']",
                XPathHelper.ParseToXmlXPath(ComponentXPath, Constants.EntireXPath, Constants.RootXPaths));
            Assert.Equal("/a/b", XPathHelper.ParseToXmlXPath("/a/b", Constants.EntireXPath, Constants.RootXPaths));

            // Each step gets the given prefix and a colon. A whitespace-only prefix is expected to
            // leave the path untouched.
            Assert.Equal("//ns:settings/ns:component", XPathHelper.ParseToXElement("//settings/component", "ns"));
            Assert.Equal("//settings", XPathHelper.ParseToXElement("//settings", " "));

            // The parent is the path without its last step. A single-step path has no parent, so
            // false is expected.
            Assert.True(XPathHelper.ParseToParent("/unattend/settings", out string parent));
            Assert.Equal("/unattend", parent);
            Assert.False(XPathHelper.ParseToParent("/unattend", out parent));

            // The node name is the last step with its predicate kept. A trailing slash leaves an
            // empty last step, so false is expected.
            Assert.True(XPathHelper.GetNodeName(ComponentXPath, out string name));
            Assert.Equal("component[@name='Microsoft-Windows-International-Core']", name);
            Assert.False(XPathHelper.GetNodeName("/unattend/", out name));

            // The bracketed predicate is cut off. A bare name with no slash is expected to fail.
            Assert.True(XPathHelper.GetNodeNameWithoutProperty(ComponentXPath, out name));
            Assert.Equal("component", name);
            Assert.False(XPathHelper.GetNodeNameWithoutProperty("unattend", out name));

            // The pass filter is found on the settings step even though the path ends at
            // component. Language appears nowhere in the path, so false is expected.
            Assert.True(XPathHelper.GetXPathPropertyValue(ComponentXPath, "pass", out string value));
            Assert.Equal("oobeSystem", value);
            Assert.False(XPathHelper.GetXPathPropertyValue(ComponentXPath, "language", out value));
        }

        [Fact]
        public void EnumHelper_MatchesExactlyByContainsAndByTypeName()
        {
            // The attribute text oobeSystem has to resolve to OOBESystem even though the letter
            // case differs.
            EnumHelper<SettingType>.GetEnumValue(ComponentXPath, "pass", out SettingType pass);
            Assert.Equal(SettingType.OOBESystem, pass);

            // The trailing true selects the contains-style match named in the test, so the full
            // component name resolves to InternationalCore.
            EnumHelper<ComponentType>.GetEnumValue(ComponentXPath, "name", out ComponentType component, true);
            Assert.Equal(ComponentType.InternationalCore, component);

            // The overload that takes a node picks the enum member from the node's type.
            Assert.Equal(NodeType.Reseal, EnumHelper<NodeType>.GetEnumValue(new Reseal()));
        }

        [Fact]
        public void SerializerHelper_RoundTripsNodeAndDeserializesNullToNull()
        {
            // All fields of the command are set, so the round trip can compare each one.
            var node = new RunSynchronous { RunSynchronousCommands = new List<RunSynchronousCommand> { new RunSynchronousCommand { Description = "D", Order = 2, Path = "p", WillReboot = WillReboot.Always } } };

            // The same default namespace is used to serialize and to read back, and the second
            // argument is null.
            XElement element = SerializerHelper.Serialize(node, null, Constants.DefaultNS);
            RunSynchronousCommand back = SerializerHelper.Deserialize<RunSynchronous>(element, Constants.DefaultNS).RunSynchronousCommands[0];

            // Action was never set on the command, yet add is expected after the round trip.
            Assert.Equal(("add", "D", 2u, "p", WillReboot.Always), (back.Action, back.Description, back.Order, back.Path, back.WillReboot));
            // A null element is expected to give null, not an exception.
            Assert.Null(SerializerHelper.Deserialize<RunSynchronous>(null));

            // The same type is serialized a second time, and the assembly count before and after
            // must match. This checks that a repeated Serialize loads no further assembly.
            int assemblies = System.AppDomain.CurrentDomain.GetAssemblies().Length;
            SerializerHelper.Serialize(node, null, Constants.DefaultNS);
            Assert.Equal(assemblies, System.AppDomain.CurrentDomain.GetAssemblies().Length);
        }

        [Fact]
        public void SerializerHelper_DeserializesComponentsDirectlyUnderSettings()
        {
            // The component sits directly inside settings and has only two attributes. Its type
            // must therefore come from the name attribute alone.
            XElement file = XElement.Parse("<unattend xmlns='urn:schemas-microsoft-com:unattend'><settings pass='specialize'>" +
                "<component name='Microsoft-Windows-Deployment' processorArchitecture='amd64' /></settings></unattend>");

            ComponentBase component = SerializerHelper.Deserialize<UnattendSchema>(file, Constants.DefaultNS).Settings[0].ComponentBases[0];

            Assert.Equal((ComponentType.Deployment, "amd64"), (component.ComponentType, component.ProcessorArchitecture));
        }

        /// <summary>
        /// Only OOBESystem maps to OOBE. Every other pass listed, Specialize included, is expected
        /// to give Audit.
        /// </summary>
        [Theory]
        [InlineData(SettingType.AuditSystem, ResealMode.Audit)]
        [InlineData(SettingType.AuditUser, ResealMode.Audit)]
        [InlineData(SettingType.OOBESystem, ResealMode.OOBE)]
        [InlineData(SettingType.Specialize, ResealMode.Audit)]
        public void Converter_GetResealMode(SettingType setting, ResealMode mode)
        {
            Assert.Equal(mode, Converter.GetResealMode(setting));
        }

        /// <summary>
        /// Two nulls count as equal, and a value against null does not. With ignoreWhiteSpace the
        /// spaces around " A " are dropped, so the case-insensitive comparison with "a" succeeds;
        /// without it the spaces make the strings differ.
        /// </summary>
        [Theory]
        [InlineData(null, null, true, true)]
        [InlineData("a", null, true, false)]
        [InlineData(" A ", "a", true, true)]
        [InlineData(" A ", "a", false, false)]
        public void Common_Equal(string first, string second, bool ignoreWhiteSpace, bool expected)
        {
            Assert.Equal(expected, Common.Equal(first, second, System.StringComparison.CurrentCultureIgnoreCase, ignoreWhiteSpace));
        }
    }
}
