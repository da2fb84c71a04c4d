// Stand-in for the Windows System Image Manager's Component Platform Interface (Windows ADK).
// It is not the real API: it edits the answer file's XML with System.Xml.Linq.
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.ComponentStudio.ComponentPlatformInterface
{
    public enum ConfigurationPass
    {
        AuditSystem,
        OobeSystem,
        Specialize
    }

    public enum CreateOptions
    {
        Default,
        Fail
    }

    public enum SensitiveDataOption
    {
        Merge
    }

    public enum ConfirmOverwriteResult
    {
        None,
        Merge
    }

    /// <summary>
    /// Asks whether an existing file may be written over.
    /// </summary>
    public class MergeXmlEventArgs : EventArgs
    {
        public ConfirmOverwriteResult ConfirmationResult { get; set; }
    }

    public class ValidationResult
    {
    }

    /// <summary>
    /// An answer file opened for editing.
    /// </summary>
    public class AnswerFile
    {
        private readonly XDocument document;

        internal AnswerFile(XDocument document)
        {
            this.document = document;
            SettingOverrides = new AnswerFileSettingOverrides(document.Root);
            ComponentSettings = new AnswerFileComponentSettings(document.Root);
        }

        public event EventHandler<MergeXmlEventArgs> ConfirmOverwriteXml;

        public AnswerFileSettingOverrides SettingOverrides { get; }

        public AnswerFileComponentSettings ComponentSettings { get; }

        /// <summary>
        /// This stub always returns an empty result, while Windows System Image Manager checks the
        /// answer file against its catalog.
        /// </summary>
        public ValidationResult Validate()
        {
            return new ValidationResult();
        }

        /// <summary>
        /// Writes the answer file with its passwords hidden as Windows Setup reads them.
        /// </summary>
        public void SaveAs(string path, SensitiveDataOption option)
        {
            if (File.Exists(path))
            {
                MergeXmlEventArgs args = new MergeXmlEventArgs();
                ConfirmOverwriteXml?.Invoke(this, args);
                if (args.ConfirmationResult != ConfirmOverwriteResult.Merge)
                {
                    throw new IOException(path + " already exists and may not be written over.");
                }
            }

            XDocument copy = new XDocument(document);
            XNamespace ns = copy.Root.Name.Namespace;
            foreach (XElement password in copy.Descendants(ns + "Password"))
            {
                string value = (string)password.Element(ns + "Value");
                if (string.IsNullOrEmpty(value) || string.Equals((string)password.Element(ns + "PlainText"), "false", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                password.SetElementValue(ns + "Value", Convert.ToBase64String(Encoding.Unicode.GetBytes(value + "Password")));
                password.SetElementValue(ns + "PlainText", "false");
            }
            copy.Save(path);
        }
    }
}
