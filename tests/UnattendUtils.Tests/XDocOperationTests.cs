/*
 * Tests XDocOperation<T> on one temporary file. Each test writes an unattend document through Open
 * or OpenCommands (or starts with no file), performs one operation at an XPath and reloads the
 * file to check it. The cases cover creating a file from nothing, replacing a node, adding missing
 * settings and a component, and appending with a refresh callback. They also cover inserting
 * commands at several positions with Order renumbered, refusals that must leave the file alone,
 * and reading values and the component identity back.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnattendUtils.Components;
using Xunit;

namespace UnattendUtils.Tests
{
    public class XDocOperationTests : IDisposable
    {
        /// <summary>
        /// Paths are written without a namespace prefix. The auditUser pass and Deployment
        /// component match what OpenCommands writes.
        /// </summary>
        private const string RunSyncXPath = "//settings[@pass='auditUser']/component[@name='Microsoft-Windows-Deployment']/RunSynchronous";
        private const string OobeXPath = "//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']/OOBE";
        private static readonly XNamespace Ns = "urn:schemas-microsoft-com:unattend";
        /// <summary>
        /// Only a random name is chosen here. The file appears on the first write, and Dispose
        /// removes it.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose() => File.Delete(file);

        /// <summary>
        /// Every seeded command has Order 9, so an Order sequence of 1 to 4 can only come from
        /// renumbering.
        /// </summary>
        private static string Command(string description) =>
            "<RunSynchronousCommand wcm:action='add'><Description>" + description + "</Description><Order>9</Order><Path>p</Path><WillReboot>Never</WillReboot></RunSynchronousCommand>";

        /// <summary>
        /// The root declares the wcm prefix that the seeded commands use for action. Init must
        /// succeed before any operation is called.
        /// </summary>
        private XDocOperation<T> Open<T>(string settings) where T : class
        {
            File.WriteAllText(file, "<unattend xmlns='urn:schemas-microsoft-com:unattend' xmlns:wcm='http://schemas.microsoft.com/WMIConfig/2002/State'>" + settings + "</unattend>");
            XDocOperation<T> operation = new XDocOperation<T>(file);
            Assert.True(operation.Init());
            return operation;
        }

        /// <summary>
        /// Seeds an x86 Deployment component in auditUser with token abc and one command per
        /// description, in the given order.
        /// </summary>
        private XDocOperation<RunSynchronous> OpenCommands(params string[] descriptions) => Open<RunSynchronous>(
            "<settings pass='auditUser'><component name='Microsoft-Windows-Deployment' processorArchitecture='x86' publicKeyToken='abc' language='neutral' versionScope='nonSxS'><RunSynchronous>" +
            string.Concat(descriptions.Select(Command)) + "</RunSynchronous></component></settings>");

        /// <summary>
        /// The new command leaves Order unset, so whatever Order it ends with is set by the
        /// operation or by the callback.
        /// </summary>
        private static RunSynchronousCommand[] New() => new[] { new RunSynchronousCommand { Description = "New", Path = "n" } };

        private XElement[] Commands() => XDocument.Load(file).Descendants(Ns + "RunSynchronousCommand").ToArray();

        [Fact]
        public void Create_WritesUnattendFileWithComponentResealAndCommands()
        {
            RunSynchronous node = new RunSynchronous { RunSynchronousCommands = New().ToList() };

            // Create is called before any file exists at that path.
            Assert.True(new XDocOperation<RunSynchronous>(file).Create(RunSyncXPath, node));

            XElement root = XDocument.Load(file).Root;
            Assert.Equal(Ns + "unattend", root.Name);
            XElement settings = root.Element(Ns + "settings");
            Assert.Equal("auditUser", (string)settings.Attribute("pass"));
            XElement component = settings.Element(Ns + "component");
            Assert.Equal("Microsoft-Windows-Deployment", (string)component.Attribute("name"));
            // With no identity to copy, the component gets amd64 and the token shown. A Reseal
            // with Mode Audit is added, which matches the Audit mode the converter gives
            // auditUser.
            Assert.Equal("amd64", (string)component.Attribute("processorArchitecture"));
            Assert.Equal("31bf3856ad364e35", (string)component.Attribute("publicKeyToken"));
            Assert.Equal("Audit", (string)component.Element(Ns + "Reseal").Element(Ns + "Mode"));
            Assert.Equal("New", (string)component.Element(Ns + "RunSynchronous").Element(Ns + "RunSynchronousCommand").Element(Ns + "Description"));
        }

        [Fact]
        public void Update_ReplacesExistingNode()
        {
            XDocOperation<OobeBehavior> operation = Open<OobeBehavior>(
                "<settings pass='oobeSystem'><component name='Microsoft-Windows-Shell-Setup'><OOBE><HideEULAPage>false</HideEULAPage><SkipMachineOOBE>true</SkipMachineOOBE></OOBE></component></settings>");

            // Only ProtectYourPC is set on the new object. HideEULAPage is still expected to
            // become true and SkipMachineOOBE to vanish, so the whole OOBE element is rebuilt from
            // the object rather than merged.
            Assert.True(operation.Update(OobeXPath, new OobeBehavior { ProtectYourPC = 1 }));

            XElement oobe = XDocument.Load(file).Descendants(Ns + "OOBE").Single();
            Assert.Equal("true", (string)oobe.Element(Ns + "HideEULAPage"));
            Assert.Equal("1", (string)oobe.Element(Ns + "ProtectYourPC"));
            Assert.Null(oobe.Element(Ns + "SkipMachineOOBE"));
        }

        [Fact]
        public void Update_AddsMissingSettingsAndComponentWithFirstComponentIdentity()
        {
            XDocOperation<RunSynchronous> operation = Open<RunSynchronous>(
                "<settings pass='oobeSystem'><component name='Microsoft-Windows-Shell-Setup' processorArchitecture='arm64' publicKeyToken='abc' language='en-US' versionScope='SxS' /></settings>");

            // No auditUser settings exist yet, so both settings and a Deployment component are
            // created. The new component's identity is expected to be copied from the only
            // component already in the file, not taken from defaults.
            Assert.True(operation.Update(RunSyncXPath, new RunSynchronous { RunSynchronousCommands = New().ToList() }));

            XElement component = XDocument.Load(file).Root.Elements(Ns + "settings")
                .Single(s => (string)s.Attribute("pass") == "auditUser").Element(Ns + "component");
            Assert.Equal("Microsoft-Windows-Deployment", (string)component.Attribute("name"));
            Assert.Equal("arm64", (string)component.Attribute("processorArchitecture"));
            Assert.Equal("abc", (string)component.Attribute("publicKeyToken"));
            Assert.Equal("en-US", (string)component.Attribute("language"));
            Assert.Equal("SxS", (string)component.Attribute("versionScope"));
            Assert.Equal("New", (string)component.Descendants(Ns + "Description").Single());
        }

        [Fact]
        public void Update_AppendsAndReportsCurrentChildCount()
        {
            XDocOperation<RunSynchronous> operation = OpenCommands("A", "B");
            int count = -1;
            // The callback gets the number of children already under RunSynchronous and the new
            // node by reference before it is written. With A and B present, children is 2, so
            // Order becomes 3.
            operation.RefreshEventHandled = (int children, ref RunSynchronous node) =>
            {
                count = children;
                node.RunSynchronousCommands[0].Order = (uint)children + 1;
            };

            // With false, commands A and B stay in place and the new command follows them.
            Assert.True(operation.Update(RunSyncXPath, false, new RunSynchronous { RunSynchronousCommands = New().ToList() }));

            Assert.Equal(2, count);
            XElement[] commands = Commands();
            Assert.Equal(new[] { "A", "B", "New" }, commands.Select(c => (string)c.Element(Ns + "Description")));
            Assert.Equal("3", (string)commands[2].Element(Ns + "Order"));
        }

        /// <summary>
        /// The seed is A,B,OOBE. By description, New goes before or after B. Index 2 means before
        /// or after the zero-based third command, and first puts New at the front. Last and an
        /// unknown description both place New just ahead of the trailing OOBE command. In every
        /// case Order is rewritten to 1 to 4.
        /// </summary>
        [Theory]
        [InlineData("before", "A,New,B,OOBE")]
        [InlineData("after", "A,B,New,OOBE")]
        [InlineData("index", "A,B,New,OOBE")]
        [InlineData("afterIndex", "A,B,OOBE,New")]
        [InlineData("first", "New,A,B,OOBE")]
        [InlineData("last", "A,B,New,OOBE")]
        [InlineData("unknown", "A,B,New,OOBE")]
        public void Insert_PlacesCommandsAndRenumbersOrder(string where, string expected)
        {
            XDocOperation<RunSynchronous> operation = OpenCommands("A", "B", "OOBE");

            bool inserted = where switch
            {
                "before" => operation.InsertSubNodes(RunSyncXPath, "B", New()),
                "after" => operation.InsertSubNodesAfter(RunSyncXPath, "B", New()),
                "index" => operation.InsertSubNodes(RunSyncXPath, 2, New()),
                "afterIndex" => operation.InsertSubNodesAfter(RunSyncXPath, 2, New()),
                "first" => operation.InsertSubNodesFirst(RunSyncXPath, New()),
                "last" => operation.InsertSubNodesLast(RunSyncXPath, New()),
                _ => operation.InsertSubNodes(RunSyncXPath, "Z", New())
            };

            Assert.True(inserted);
            XElement[] commands = Commands();
            Assert.Equal(expected, string.Join(",", commands.Select(c => (string)c.Element(Ns + "Description"))));
            Assert.Equal(new[] { "1", "2", "3", "4" }, commands.Select(c => (string)c.Element(Ns + "Order")));
        }

        [Fact]
        public void InsertSubNodesLast_AppendsWhenNoClosingCommand()
        {
            // With no OOBE command at the end, last simply appends after B.
            XDocOperation<RunSynchronous> operation = OpenCommands("A", "B");

            Assert.True(operation.InsertSubNodesLast(RunSyncXPath, New()));

            Assert.Equal(new[] { "A", "B", "New" }, Commands().Select(c => (string)c.Element(Ns + "Description")));
        }

        [Fact]
        public void Insert_RefusesEmptyMissingOrUnheldSubNodes()
        {
            XDocOperation<RunSynchronous> operation = OpenCommands("A");

            // These are three refusals: an empty array, a pass the file lacks, and a
            // SynchronousCommand, which RunSynchronous does not hold. The Single check then
            // confirms the file still has only A.
            Assert.False(operation.InsertSubNodesFirst(RunSyncXPath, new RunSynchronousCommand[0]));
            Assert.False(operation.InsertSubNodesFirst(RunSyncXPath.Replace("auditUser", "specialize"), New()));
            Assert.False(operation.InsertSubNodesFirst(RunSyncXPath, new[] { new SynchronousCommand { Description = "New" } }));
            Assert.Single(Commands());
        }

        [Fact]
        public void Update_WithoutLoopLeavesFileAloneWhenNodeIsMissing()
        {
            XDocOperation<RunSynchronous> operation = OpenCommands("A");
            string before = File.ReadAllText(file);

            // With these two flags, a missing specialize path gives false and the file text must
            // stay exactly as it was.
            Assert.False(operation.Update(RunSyncXPath.Replace("auditUser", "specialize"), true, false, new RunSynchronous()));

            Assert.Equal(before, File.ReadAllText(file));
        }

        [Fact]
        public void Find_And_GetComponentBase_ReadTheFile()
        {
            XDocOperation<RunSynchronous> operation = OpenCommands("A");

            // Find returns what the full XPath selects, here read as text.
            Assert.Equal("A", (string)operation.Find(RunSyncXPath + "/RunSynchronousCommand/Description"));
            ComponentBase component = operation.GetComponentBase();
            Assert.Equal("x86", component.ProcessorArchitecture);
            Assert.Equal("abc", component.PublicKeyToken);

            // A settings element with no component makes GetComponentBase fall back to amd64 and
            // the same token that Create writes.
            operation = Open<RunSynchronous>("<settings pass='auditUser' />");
            component = operation.GetComponentBase();
            Assert.Equal("amd64", component.ProcessorArchitecture);
            Assert.Equal("31bf3856ad364e35", component.PublicKeyToken);
        }
    }
}
