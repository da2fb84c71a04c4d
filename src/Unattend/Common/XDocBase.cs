/*
 * Keeps an XML document bound to a file path and edits it by XPath, while subclasses supply the
 * namespace, the path rewriting and the element to write through the abstract hooks. Create builds
 * a new document whose root is that element and saves it. Update finds the target element and
 * either replaces or appends its content, or climbs to an existing ancestor and adds the content
 * there, then saves. Doc comes from Init or from the XDocument constructors, and it must be set
 * before Update or Find do anything. Each call leaves its path, parent and operation in fields
 * that the later steps read.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace UnattendUtils
{
    public abstract class XDocBase : IDisposable
    {
        #region Constant

        /// <summary>
        /// Prefix bound to the document's default namespace in NSManager; Find hands it to
        /// XPathHelper.ParseToXElement whenever a manager exists.
        /// </summary>
        public const string DefaultNSPrefix = "defaultNS";

        #endregion

        #region Enum

        /// <summary>
        /// Records which branch the last Create or Update took; Dispose resets it to UnKnown.
        /// </summary>
        public enum OperationType
        {
            UnKnown = 0,
            CreateNew = 1,
            AddUpdate = 2,
            Replace = 3,
            Append = 4
        }

        #endregion

        #region Field

        private string defaultNS;
        public XmlSerializerNamespaces SerializeNS;
        private XmlNamespaceManager nsManager;
        /// <summary>
        /// Filled through the out argument of parseXPathToParent and overwritten on every
        /// internalUpdate pass.
        /// </summary>
        public string parentXPath;
        private XElement parentNode;
        /// <summary>
        /// isReplace and isLoop are set by Update and read by internalUpdate, including its
        /// recursive passes.
        /// </summary>
        private bool isReplace;
        private bool isLoop;

        #endregion

        #region Property

        public string FileName { get; private set; }

        public string DefaultNS {
            get {
                // Cached only once the value is non-empty. A root with no namespace yields an
                // empty string, so the lookup repeats on each read and NSManager stays null.
                if( string.IsNullOrEmpty(defaultNS) ) {
                    defaultNS = Doc?.Root?.GetDefaultNamespace()?.ToString();
                }

                return defaultNS;
            }
            set => defaultNS = value;
        }

        public bool IsCreateNew { get; private set; }

        public XDocument Doc { get; private set; }

        public string XPathSource { get; private set; }

        public string XPath { get; private set; }

        public XElement CurrentNode { get; private set; }

        /// <summary>
        /// Calls GetNewNode on every read, so each use goes through the subclass hook again.
        /// </summary>
        protected XElement NewNode => GetNewNode();

        public OperationType OperType { get; private set; }

        public XmlNamespaceManager NSManager {
            get {
                // With no default namespace there is no manager, and Find then uses the path as
                // given with a null resolver.
                if( string.IsNullOrWhiteSpace(DefaultNS) ) {
                    return null;
                }

                // Built once and kept until Dispose, so it still carries the first namespace even
                // if a later Init replaces Doc.
                if( nsManager == null ) {
                    nsManager = new XmlNamespaceManager(Doc?.CreateNavigator()?.NameTable);
                    nsManager.AddNamespace(DefaultNSPrefix, DefaultNS);
                }

                return nsManager;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The file-based constructors leave Doc null until Init loads it; creation is allowed by
        /// default.
        /// </summary>
        public XDocBase( string fileName ) : this(fileName, true) { }

        public XDocBase( string fileName, bool isCreateNew ) {
            FileName = fileName;
            IsCreateNew = isCreateNew;
        }

        public XDocBase( XDocument doc ) : this(doc, true) { }

        public XDocBase( XDocument doc, bool isCreateNew ) {
            Doc = doc;
            IsCreateNew = isCreateNew;
        }

        #endregion

        #region Method

        public virtual bool IsValid() => true;

        public bool IsExist() => File.Exists(FileName);

        /// <summary>
        /// On any load error Doc is set to null, which makes Update return false and Find return
        /// null until a later load succeeds.
        /// </summary>
        public virtual bool Init() {
            try {
                Doc = XDocument.Load(FileName);
                SetSerializeNS();

                return true;
            } catch( Exception e ) {
                LogWrapper.Logger.Error("XDocBase Init error, message is " + e.Message);
                Doc = null;

                return false;
            }
        }

        public void SetSerializeNS( XmlSerializerNamespaces serializeNS ) {
            SerializeNS = serializeNS;
        }

        public void SetXPath( string xPath ) {
            XPath = XPathSource = xPath;
        }

        /// <summary>
        /// Order matters here: the raw path is stored first, then the namespace hooks run, and
        /// ParseXPath rewrites XPath from that state before the new node is built.
        /// </summary>
        protected bool Create( string xPath ) {
            if( !IsCreateNew ) {
                return false;
            }

            XPath = XPathSource = xPath;

            SetDefaultNS();
            SetSerializeNS();

            XPath = ParseXPath();

            OperType = OperationType.CreateNew;

            DecorateCreate();

            return internalCreate();
        }

        /// <summary>
        /// The shorter overloads default both isReplace and isLoop to true.
        /// </summary>
        protected bool Update( string xPath ) => Update(xPath, true);

        protected bool Update( string xPath, bool isReplace ) => Update(xPath, isReplace, true);

        protected bool Update( string xPath, bool isReplace, bool isLoop ) {
            if( Doc == null || string.IsNullOrWhiteSpace(xPath) ) {
                LogWrapper.Logger.Warn("XDocBase Update, Doc or xPath is null! ");
                return false;
            }

            XPath = XPathSource = xPath;
            this.isReplace = isReplace;
            this.isLoop = isLoop;

            XPath = ParseXPath();

            return internalUpdate();
        }

        protected bool UpdateAll( string xPath, bool isReplace, bool isLoop ) => false;

        public XElement Find( string xPath ) {
            if( Doc == null ) {
                LogWrapper.Logger.Warn("XDocBase Find, Doc is null! ");
                return null;
            }

            try {
                // Parse and lookup errors are logged and turned into null, the same result as no
                // match.
                var newXPath = NSManager == null ? xPath : UnattendUtils.Helper.XPathHelper.ParseToXElement(xPath, DefaultNSPrefix);

                return Doc.XPathSelectElement(newXPath, NSManager);
            } catch( Exception e ) {
                LogWrapper.Logger.Error("XDocBase Find error, message is " + e.ToString());

                return null;
            }
        }

        #endregion

        /// <summary>
        /// FileName, IsCreateNew, isReplace and isLoop are left as they are. Because defaultNS is
        /// cleared, DefaultNS then reads from the now null Doc.
        /// </summary>
        public virtual void Dispose() {
            Doc = null;
            defaultNS = string.Empty;
            XPath = string.Empty;
            XPathSource = string.Empty;
            CurrentNode = null;
            SerializeNS = null;
            OperType = OperationType.UnKnown;
            nsManager = null;
            parentXPath = string.Empty;
            parentNode = null;
        }

        private bool internalCreate() {
            try {
                // Replaces any loaded document and overwrites the file, with NewNode itself as the
                // root element.
                Doc = new XDocument();
                Doc.Add(NewNode);
                Doc.Save(FileName);

                return true;
            } catch( Exception e ) {
                LogWrapper.Logger.Error("XDocBase internalCreate error, message is " + e.ToString());

                return false;
            }
        }

        private bool internalUpdate() {
            // Recursion stops here when the path is empty or no parent path can be derived from
            // it.
            if( string.IsNullOrWhiteSpace(XPath) || !parseXPathToParent() ) {
                LogWrapper.Logger.Warn("XDocBase internalUpdate, XPath or parent xPath is empty! ");
                return false;
            }

            // Runs again on every recursive pass.
            DecorateUpdate();

            CurrentNode = Find(XPath);

            if( CurrentNode == null ) {
                if( !isLoop ) {
                    LogWrapper.Logger.Warn("XDocBase internalUpdate failed, isLoop is false!");
                    return false;
                }

                // When the parent is missing too, XPath becomes the parent path and the method
                // recurses, climbing one level per pass. For example, if the parent of a/b/c is
                // a/b and only a exists, a/b/c and a/b miss, the next pass finds a, and the
                // children are added under a.
                if( (parentNode = Find(parentXPath)) == null ) {
                    XPath = parentXPath;

                    return internalUpdate();
                }

                OperType = OperationType.AddUpdate;
                // In all three branches only the child elements of NewNode are inserted, never
                // NewNode itself.
                parentNode.Add(NewNode?.Elements());
            } else if( isReplace ) {
                OperType = OperationType.Replace;
                // ReplaceNodes drops the current child nodes, while attributes stay, before it
                // adds the new ones.
                CurrentNode.ReplaceNodes(NewNode?.Elements());
            } else {
                OperType = OperationType.Append;
                CurrentNode.Add(NewNode?.Elements());
            }

            try {
                // The in-memory edit is kept even when saving fails.
                Doc.Save(FileName);

                return true;
            } catch( Exception e ) {
                LogWrapper.Logger.Error("XDocBase internalUpdate error, message is " + e.ToString());

                return false;
            }
        }

        protected abstract void SetDefaultNS();

        protected abstract void SetSerializeNS();

        protected abstract void DecorateCreate();

        protected abstract void DecorateUpdate();

        /// <summary>
        /// Its result replaces XPath, while XPathSource keeps the path as it was passed in.
        /// </summary>
        protected abstract string ParseXPath();

        /// <summary>
        /// Create uses it as the document root, and Update uses it as the container of the elements
        /// to insert.
        /// </summary>
        protected abstract XElement GetNewNode();

        private bool parseXPathToParent() => UnattendUtils.Helper.XPathHelper.ParseToParent(XPath, out parentXPath);
    }
}
