/*
 * Runs UnattendApi end to end against files in a fresh temporary folder. A template answer file is
 * written, a filled UnattendElement is passed to CreateAnswerFile, and the saved result is
 * reloaded and inspected with LINQ to XML. Element builds the shared input, Create runs the call
 * and asserts success, and Component finds one component by pass and name. The tests check the
 * full output with hidden passwords, component identities taken from a catalog, the en-US fallback
 * for a null locale, failure on a missing template, and ChangeEncryptFlag on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using UnattendUtils.Components;
using Xunit;

namespace UnattendUtils.Tests
{
    public class UnattendApiTests : IDisposable
    {
        private static readonly XNamespace Ns = "urn:schemas-microsoft-com:unattend";
        private static readonly XNamespace Wcm = "http://schemas.microsoft.com/WMIConfig/2002/State";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder.
        /// Dispose deletes the folder with all its files.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// This overwrites any file of the same name. That lets the template and an optional
        /// catalog sit side by side in the folder.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// In the shared input the template holds a ProductKey and a TimeZone under oobeSystem. One
        /// account has a plain-text password and the other has none, and all four locales are
        /// de-DE. The catalog stays null unless a test passes one.
        /// </summary>
        private UnattendElement Element(string catalog = null) => new UnattendElement
        {
            TemplateUnattendFile = Write("template.xml",
                "<unattend xmlns='urn:schemas-microsoft-com:unattend'><settings pass='oobeSystem'>" +
                "<component name='Microsoft-Windows-Shell-Setup' processorArchitecture='amd64' publicKeyToken='31bf3856ad364e35' language='neutral' versionScope='nonSxS'>" +
                "<ProductKey>XXXXX</ProductKey><TimeZone>UTC</TimeZone></component></settings></unattend>"),
            ImageCatalogFile = catalog,
            LocalAccountList = new List<LocalAccount>
            {
                new LocalAccount { Name = "Admin", Group = "Administrators", Password = new AccountPassword { Value = "P@ss", PlainText = true } },
                new LocalAccount { Name = "Guest1", Group = "Users" }
            },
            AutoLogon_OOBESystem = new AutoLogon { Username = "Admin", Password = new AccountPassword { Value = "P@ss", PlainText = true } },
            OobeBehavior = new OobeBehavior(),
            FirstLogonCommands = { new SynchronousCommand { CommandLine = "first.cmd", Description = "First", Order = 1 } },
            LogonCommands = { new AsynchronousCommand { CommandLine = "logon.cmd", Description = "Logon", Order = 1 } },
            InputLocale = "de-DE",
            SystemLocale = "de-DE",
            UserLocale = "de-DE",
            UILanguage = "de-DE",
            RunSynchronousCommandList = { new RunSynchronousCommand { Description = "Specialize", Order = 1, Path = "special.cmd" } }
        };

        /// <summary>
        /// The error text is ignored and only success is asserted. result.xml is then read back
        /// from disk, so the assertions see exactly what was saved.
        /// </summary>
        private XElement Create(UnattendElement element)
        {
            string result = Path.Combine(folder, "result.xml");
            string error = string.Empty;
            Assert.True(new UnattendApi().CreateAnswerFile(element, result, ref error));
            return XDocument.Load(result).Root;
        }

        /// <summary>
        /// Single throws when the pass or the component is missing or repeated, so each call also
        /// asserts exactly one match.
        /// </summary>
        private static XElement Component(XElement root, string pass, string name) =>
            root.Elements(Ns + "settings").Single(s => (string)s.Attribute("pass") == pass)
                .Elements(Ns + "component").Single(c => (string)c.Attribute("name") == name);

        [Fact]
        public void CreateAnswerFile_WritesEverySettingAndHidesPasswords()
        {
            UnattendElement element = Element();
            XElement root = Create(element);

            // The template file itself is expected to lose its ProductKey, not just the result
            // file.
            Assert.Null(XDocument.Load(element.TemplateUnattendFile).Descendants(Ns + "ProductKey").FirstOrDefault());
            // The accounts land in auditSystem even though the template only had oobeSystem, and
            // each one carries wcm:action add.
            XElement[] accounts = Component(root, "auditSystem", "Microsoft-Windows-Shell-Setup").Descendants(Ns + "LocalAccount").ToArray();
            Assert.Equal(new[] { "Admin", "Guest1" }, accounts.Select(a => (string)a.Element(Ns + "Name")));
            Assert.All(accounts, a => Assert.Equal("add", (string)a.Attribute(Wcm + "action")));
            // SaveAs hides a plain-text password by appending Password to it and Base64-encoding
            // the UTF-16 bytes. This rebuilds that value for P@ss so it can be compared.
            string hidden = Convert.ToBase64String(Encoding.Unicode.GetBytes("P@ssPassword"));
            Assert.Equal(hidden, (string)accounts[0].Element(Ns + "Password").Element(Ns + "Value"));
            Assert.Equal("false", (string)accounts[0].Element(Ns + "Password").Element(Ns + "PlainText"));
            // The account without a password gets an empty Value. SaveAs skips empty values, so
            // PlainText stays true.
            Assert.Equal("", (string)accounts[1].Element(Ns + "Password").Element(Ns + "Value"));
            Assert.Equal("true", (string)accounts[1].Element(Ns + "Password").Element(Ns + "PlainText"));

            // The TimeZone from the template has to survive next to the generated AutoLogon, OOBE
            // and command settings.
            XElement shell = Component(root, "oobeSystem", "Microsoft-Windows-Shell-Setup");
            Assert.Equal("UTC", (string)shell.Element(Ns + "TimeZone"));
            XElement autoLogon = shell.Element(Ns + "AutoLogon");
            Assert.Equal("Admin", (string)autoLogon.Element(Ns + "Username"));
            Assert.Equal(hidden, (string)autoLogon.Element(Ns + "Password").Element(Ns + "Value"));
            Assert.Equal("false", (string)autoLogon.Element(Ns + "Password").Element(Ns + "PlainText"));
            // OOBE is built from a default OobeBehavior, yet ProtectYourPC is expected to be 3.
            Assert.Equal("3", (string)shell.Element(Ns + "OOBE").Element(Ns + "ProtectYourPC"));
            Assert.Equal("first.cmd", (string)shell.Element(Ns + "FirstLogonCommands").Element(Ns + "SynchronousCommand").Element(Ns + "CommandLine"));
            Assert.Equal("logon.cmd", (string)shell.Element(Ns + "LogonCommands").Element(Ns + "AsynchronousCommand").Element(Ns + "CommandLine"));

            XElement core = Component(root, "oobeSystem", "Microsoft-Windows-International-Core");
            // The component must hold exactly four children, one for each locale property and each
            // with de-DE.
            Assert.Equal(new[] { "de-DE", "de-DE", "de-DE", "de-DE" }, core.Elements().Select(e => e.Value));
            // The synchronous command belongs to the Deployment component of the specialize pass.
            XElement command = Component(root, "specialize", "Microsoft-Windows-Deployment").Descendants(Ns + "RunSynchronousCommand").Single();
            Assert.Equal("special.cmd", (string)command.Element(Ns + "Path"));
        }

        [Fact]
        public void CreateAnswerFile_TakesComponentIdentityFromCatalog()
        {
            // The catalog lists only the Deployment component, in the plain XML form that
            // OpenImageCatalog reads.
            string catalog = Write("catalog.xml",
                "<catalog><component name='Microsoft-Windows-Deployment' publicKeyToken='0123456789abcdef' version='10.0.1.0' processorArchitecture='arm64' language='en-US' versionScope='SxS' /></catalog>");
            XElement root = Create(Element(catalog));

            XElement deployment = Component(root, "specialize", "Microsoft-Windows-Deployment");
            // Deployment takes every identity attribute from the catalog entry. Shell-Setup has no
            // catalog entry and keeps amd64.
            Assert.Equal("arm64", (string)deployment.Attribute("processorArchitecture"));
            Assert.Equal("0123456789abcdef", (string)deployment.Attribute("publicKeyToken"));
            Assert.Equal("en-US", (string)deployment.Attribute("language"));
            Assert.Equal("SxS", (string)deployment.Attribute("versionScope"));
            Assert.Equal("amd64", (string)Component(root, "auditSystem", "Microsoft-Windows-Shell-Setup").Attribute("processorArchitecture"));
        }

        [Fact]
        public void CreateAnswerFile_FallsBackToEnUsForNullLocale()
        {
            // Only SystemLocale is cleared, so only it falls back to en-US while UserLocale keeps
            // de-DE. Single also proves the element is written just once.
            UnattendElement element = Element();
            element.SystemLocale = null;
            XElement core = Component(Create(element), "oobeSystem", "Microsoft-Windows-International-Core");

            Assert.Equal("en-US", (string)core.Elements(Ns + "SystemLocale").Single());
            Assert.Equal("de-DE", (string)core.Element(Ns + "UserLocale"));
        }

        [Fact]
        public void CreateAnswerFile_ReturnsFalseForMissingTemplate()
        {
            // A template path that does not exist must give false rather than an exception.
            UnattendElement element = Element();
            element.TemplateUnattendFile = Path.Combine(folder, "missing.xml");
            string error = string.Empty;

            Assert.False(new UnattendApi().CreateAnswerFile(element, Path.Combine(folder, "result.xml"), ref error));
        }

        [Fact]
        public void ChangeEncryptFlag_SetsPlainTextByPasswordValue()
        {
            // The first password has a value and the second is empty, and each starts with the
            // flag opposite to the one expected afterwards.
            string path = Write("flags.xml",
                "<unattend xmlns='urn:schemas-microsoft-com:unattend'>" +
                "<Password><Value>secret</Value><PlainText>true</PlainText></Password>" +
                "<Password><Value></Value><PlainText>false</PlainText></Password></unattend>");

            UnattendApi.ChangeEncryptFlag(path);

            // PlainText is expected to be false wherever a value exists and true where the value
            // is empty, whatever it held before.
            Assert.Equal(new[] { "false", "true" }, XDocument.Load(path).Descendants(Ns + "PlainText").Select(p => p.Value));
        }
    }
}
