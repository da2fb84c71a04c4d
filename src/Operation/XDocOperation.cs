/*
 * Reads and rewrites parts of an unattend XML document by moving between XElements and
 * serializable schema objects. Create and the Update overloads store the caller's object in the
 * node field and pass the XPath to the base class. The protected overrides supply the details:
 * ParseXPath fills SettingType and ComponentType, DecorateCreate and DecorateUpdate choose
 * OutType, and GetNewNode serializes the stored object, wrapped as OutType requires. The
 * InsertSubNodes family deserializes the element at an XPath, splices new items into its list
 * property found by reflection, and writes the result back through Update. The shared fields are
 * overwritten by each call, so one instance serves one operation at a time, and Dispose resets
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using System.Xml.Serialization;
using UnattendUtils.Components;
using UnattendUtils.Helper;

namespace UnattendUtils
{
    /// <summary>
    /// TInput is the schema type of the object handed to Create or Update, and also the parent type
    /// whose list property receives items in the insert methods; it must be a reference type so
    /// null can signal failure.
    /// </summary>
    public class XDocOperation<TInput> : XDocBase where TInput : class
    {
        /// <summary>
        /// Receives the number of child elements under the current node and the stored node by
        /// reference, so a handler can replace or adjust the object before Append serializes it.
        /// </summary>
        public delegate void RefreshEventHandler(int count, ref TInput node);
        /// <summary>
        /// Invoked only from appendXElement; if it is null, Append serializes the node unchanged.
        /// </summary>
        public RefreshEventHandler RefreshEventHandled;
        //for the use of create and update
        private TInput node;
        /// <summary>
        /// Set by each insert method from checkMatchedType and cleared by Init; it is read only
        /// right after it is set.
        /// </summary>
        private bool isMatchedType = false;
        private NodeType inputType;
        /// <summary>
        /// Resolved lazily from the stored node on first read. Once it holds a known value, a later
        /// Create or Update with a different node does not refresh it unless it is set back to
        /// UnKnown.
        /// </summary>
        public NodeType InputType
        {
            get
            {
                if (inputType == NodeType.UnKnown)
                {
                    // The result is kept in the backing field only in the sense that a known value
                    // stops later lookups; an UnKnown result is computed again on the next read.
                    inputType = EnumHelper<NodeType>.GetEnumValue(node, true);
                }
                return inputType;
            }
            set
            {
                inputType = value;
            }
        }
        /// <summary>
        /// Kind of element found at the target XPath; it decides how getXmlObject wraps the node
        /// and which type the serializers use.
        /// </summary>
        public NodeType OutType;
        /// <summary>
        /// Filled by ParseXPath from the XPath's pass value, or from the node when the XPath gives
        /// none.
        /// </summary>
        public SettingType SettingType;
        /// <summary>
        /// Filled by ParseXPath from the XPath's component name, or from the node; it picks the
        /// concrete component class and is passed to every Serialize call.
        /// </summary>
        public ComponentType ComponentType;

        #region Constructor

        /// <summary>
        /// All four constructors only forward to XDocBase; the document or file name and the
        /// create-new flag are handled there.
        /// </summary>
        public XDocOperation(XDocument doc) : base(doc) { }
        public XDocOperation(string fileName) : base(fileName) { }
        public XDocOperation(XDocument doc, bool isCreateNew) : base(doc, isCreateNew) { }
        public XDocOperation(string fileName, bool isCreateNew) : base(fileName, isCreateNew) { }

        #endregion
        #region public member

        /// <summary>
        /// Clears the type-match flag before the base initialisation so a failed earlier insert
        /// does not carry over.
        /// </summary>
        public override bool Init()
        {
            isMatchedType = false;
            return base.Init();
        }
        public override bool IsValid() { return base.IsValid(); }

        /// <summary>
        /// Rejects a null node before storing it, because GetNewNode and its helpers read the node
        /// field later.
        /// </summary>
        public bool Create(string xPath, TInput node)
        {
            if (node == null)
            {
                LogWrapper.Logger.Warn("XDocOperation Create failed, node is empty!");
                return false;
            }
            // Must be assigned before the base Create call so the overrides see the new object
            // rather than one left by an earlier call.
            this.node = node;
            return Create(xPath);
        }
        /// <summary>
        /// Shorthand for Update with isReplace set to true.
        /// </summary>
        public bool Update(string xPath, TInput node)
        {
            return Update(xPath, true, node);
        }
        /// <summary>
        /// Shorthand for Update with isLoop set to true.
        /// </summary>
        public bool Update(string xPath, bool isReplace, TInput node)
        {
            return Update(xPath, isReplace, true, node);
        }
        /// <summary>
        /// Main Update overload; as in Create, the node is stored before base.Update runs.
        /// </summary>
        public bool Update(string xPath, bool isReplace, bool isLoop, TInput node)
        {
            if (node == null)
            {
                LogWrapper.Logger.Warn("XDocOperation Update failed, node is empty!");
                return false;
            }
            this.node = node;
            return base.Update(xPath, isReplace, isLoop);
        }
        /// <summary>
        /// Inserts the new items before the first existing child whose IsEqual matches nodeValue.
        /// When no child matches, getNodeIndex yields -1 and insertSet falls back to the
        /// findLastIndex position.
        /// </summary>
        public bool InsertSubNodes<TSubNode>(string xPath, string nodeValue, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            SetXPath(xPath);
            LogWrapper.Logger.Info(string.Format("XDocOperation InsertSubNodes, nodeValue is [{0}].", nodeValue));
            if (subNodes == null || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, subNodes with nodeValue are empty!");
                return false;
            }
            // Succeeds only if TInput has a public generic property whose first type argument is
            // TSubNode; without such a list there is nowhere to put the items.
            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, isMatchedType with nodeValue is false!");
                return false;
            }

            // The element at xPath is turned into a TInput object; a null result stops the insert,
            // so the parent element must already be present in the document.
            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (input == null)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, input with nodeValue is null!");
                return false;
            }

            int nodeIndex = getNodeIndex<TSubNode>(input, nodeValue);

            return insertSet(input, subNodes, nodeIndex);
        }
        /// <summary>
        /// The caller's index goes straight to insertSet; a value below zero or above the child
        /// count is replaced there by the findLastIndex position.
        /// </summary>
        public bool InsertSubNodes<TSubNode>(string xPath, int nodeIndex, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            SetXPath(xPath);
            LogWrapper.Logger.Info(string.Format("XDocOperation InsertSubNodes, nodeIndex is [{0}].", nodeIndex));
            if (subNodes == null || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, subNodes with nodeIndex are empty!");
                return false;
            }
            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, isMatchedType with nodeIndex is false!");
                return false;
            }

            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (input == null)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, input with nodeIndex is null!");
                return false;
            }

            return insertSet(input, subNodes, nodeIndex);
        }
        /// <summary>
        /// Like the value-based InsertSubNodes, but inserts after the matched child.
        /// </summary>
        public bool InsertSubNodesAfter<TSubNode>(string xPath, string nodeValue, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            SetXPath(xPath);
            LogWrapper.Logger.Info(string.Format("XDocOperation InsertSubNodesAfter, nodeValue is [{0}].", nodeValue));
            if (subNodes == null || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesAfter failed, subNodes are empty!");
                return false;
            }
            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesAfter failed, isMatchedType is false!");
                return false;
            }

            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (input == null)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesAfter failed, input is null!");
                return false;
            }

            int nodeIndex = getNodeIndex<TSubNode>(input, nodeValue);

            // A match at index 2 becomes index 3, right after it. A miss stays -1 rather than
            // becoming 0, so it takes the fallback position instead of the front.
            return insertSet(input, subNodes, nodeIndex == -1 ? -1 : (++nodeIndex));
        }
        /// <summary>
        /// The index is raised by one before delegating. For example, 1 becomes 2, so the items
        /// land after the second child, and -1 becomes 0, which inserts at the front.
        /// </summary>
        public bool InsertSubNodesAfter<TSubNode>(string xPath, int nodeIndex, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            return InsertSubNodes(xPath, ++nodeIndex, subNodes);
        }
        /// <summary>
        /// Inserts at index 0, ahead of every existing child.
        /// </summary>
        public bool InsertSubNodesFirst<TSubNode>(string xPath, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            SetXPath(xPath);
            if (subNodes == null || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesFirst failed, subNodes are empty!");
                return false;
            }
            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesFirst failed, isMatchedType is false!");
                return false;
            }

            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (input == null)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesFirst failed, input is null!");
                return false;
            }

            return insertSet(input, subNodes, 0);
        }
        /// <summary>
        /// Inserts before the first marker command found by findLastIndex, or at the end when there
        /// is none. For example, with children [A, B, M, C] where M matches a marker description,
        /// the index is 2 and the new items go between B and M.
        /// </summary>
        public bool InsertSubNodesLast<TSubNode>(string xPath, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            SetXPath(xPath);
            if (subNodes == null || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesLast failed, subNodes are empty!");
                return false;
            }
            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesLast failed, isMatchedType is false!");
                return false;
            }

            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (input == null)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesLast failed, input is null!");
                return false;
            }

            int nodeIndex = findLastIndex(getSubNodeValues<TSubNode>(input, typeof(TSubNode)));
            return insertSet(input, subNodes, nodeIndex);
        }
        /// <summary>
        /// Clears the event, the stored node and the derived types after the base cleanup. The
        /// cached inputType is left as it is.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            RefreshEventHandled = null;
            node = null;
            OutType = NodeType.UnKnown;
            SettingType = SettingType.UnKnown;
            ComponentType = ComponentType.UnKnown;
        }

        /// <summary>
        /// Builds the component header (architecture, public key token, version scope, language)
        /// for the current ComponentType. When OutType is Unattend it uses the constant defaults
        /// without reading the document. Otherwise it reads the attributes of the element at
        /// ComponentBaseNodeXPath. It returns null when Doc is null or the lookup throws.
        /// </summary>
        public ComponentBase GetComponentBase()
        {
            if (NodeType.Unattend == OutType)
            {
                LogWrapper.Logger.Info("XDocOperation GetComponentBase, OutType is Unattend of NodeType.");
                return new ComponentBase()
                {
                    ProcessorArchitecture = Constants.Component_ProArc_Pro_Value,
                    PublicKeyToken = Constants.Component_PubKeyToken_Pro_Value,
                    VersionScope = Constants.Component_VerScope_Pro_Value,
                    Language = Constants.Component_Language_Pro_Value,
                    ComponentType = this.ComponentType
                };
            }
            // Reached only for non-Unattend output, where the header must come from the existing
            // document.
            if (Doc == null)
            {
                LogWrapper.Logger.Warn("XDocOperation GetComponentBase, Doc is null!");
                return null;
            }
            try
            {
                XElement element = Find(Constants.ComponentBaseNodeXPath);
                if (element == null)
                {
                    // A document without a component element still gets a complete header built
                    // from the constants.
                    LogWrapper.Logger.Info("XDocOperation GetComponentBase, element is empty, use default value of component!");
                    return new ComponentBase()
                    {
                        ProcessorArchitecture = Constants.Component_ProArc_Pro_Value,
                        PublicKeyToken = Constants.Component_PubKeyToken_Pro_Value,
                        VersionScope = Constants.Component_VerScope_Pro_Value,
                        Language = Constants.Component_Language_Pro_Value,
                        ComponentType = this.ComponentType
                    };
                }
                
                // Each explicit string cast on an XAttribute gives null when that attribute is
                // absent, so a partial element yields a header with null fields rather than
                // defaults.
                return new ComponentBase()
                {
                    ProcessorArchitecture = (string)element.Attribute(Constants.Component_ProArc_Pro_Name),
                    PublicKeyToken = (string)element.Attribute(Constants.Component_PubKeyToken_Pro_Name),
                    VersionScope = (string)element.Attribute(Constants.Component_VerScope_Pro_Name),
                    Language = (string)element.Attribute(Constants.Component_Language_Pro_Name),
                    ComponentType = this.ComponentType
                };
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("XDocOperation GetComponentBase error, message is " + ex.ToString());
                return null;
            }
        }

        #endregion
        #region Protected member

        protected override void SetDefaultNS()
        {
            DefaultNS = Constants.DefaultNS;
        }
        /// <summary>
        /// Registers the xsi and wcm prefixes used when serializing; if building the set throws,
        /// SerializeNS is left null for later Serialize calls.
        /// </summary>
        protected override void SetSerializeNS()
        {
            try
            {
                SerializeNS = new XmlSerializerNamespaces();
                SerializeNS.Add(Constants.Prefix_XSI, Constants.Suffix_XSI);
                SerializeNS.Add(Constants.Prefix_WCM, Constants.Suffix_WCM);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("XDocOperation SetSerializeNS error, message is " + ex.ToString());
                SerializeNS = null;
            }
        }
        /// <summary>
        /// A new document is always built from the root, so GetNewNode will wrap the node all the
        /// way up to UnattendSchema.
        /// </summary>
        protected override void DecorateCreate()
        {
            OutType = NodeType.Unattend;
        }
        /// <summary>
        /// For updates, the output kind comes from the last node name in the XPath.
        /// </summary>
        protected override void DecorateUpdate()
        {
            getOutType();
        }

        /// <summary>
        /// The out-parameter lookups write directly into the SettingType and ComponentType fields;
        /// the fourth argument on the component lookup differs from the pass lookup. The node is
        /// consulted only for a value still UnKnown, and the return value is the XPath converted
        /// through XPathHelper using the constant root paths.
        /// </summary>
        protected override string ParseXPath()
        {
            EnumHelper<SettingType>.GetEnumValue(XPath, Constants.Settings_Pass_Pro_Name, out SettingType);
            EnumHelper<ComponentType>.GetEnumValue(XPath, Constants.Component_Name_Pro_Name, out ComponentType, true);
            if (SettingType == SettingType.UnKnown)
            {
                SettingType = EnumHelper<SettingType>.GetEnumValue(node);
            }
            if (ComponentType == ComponentType.UnKnown)
            {
                ComponentType = EnumHelper<ComponentType>.GetEnumValue(node);
            }
            return XPathHelper.ParseToXmlXPath(XPath, Constants.EntireXPath, Constants.RootXPaths);
        }
        /// <summary>
        /// Builds the element to write. CreateNew and AddUpdate serialize the wrapped object from
        /// getXmlObject, while Replace and Append serialize the stored node directly. Even so, a
        /// null wrapped object stops every operation type here.
        /// </summary>
        protected override XElement GetNewNode()
        {
            object obj = getXmlObject();
            if (obj == null)
            {
                LogWrapper.Logger.Warn("XDocOperation GetNewNode, obj is null!");
                return null;
            }

            XElement elem = null;
            switch (OperType)
            {
                case OperationType.CreateNew:
                    // A new document expects the full schema object, which DecorateCreate ensured
                    // by setting OutType to Unattend.
                    elem = SerializerHelper.Serialize<UnattendSchema>(obj as UnattendSchema, SerializeNS, DefaultNS, ComponentType);
                    break;
                case OperationType.AddUpdate:
                    elem = addUpdateXElement(obj);
                    break;
                case OperationType.Replace:
                    elem = replaceXElement();
                    break;
                case OperationType.Append:
                    elem = appendXElement();
                    break;
                case OperationType.UnKnown:
                default:
                    LogWrapper.Logger.Warn("XDocOperation GetNewNode, OperType is UnKnown!");
                    break;
            }
            return elem;
        }

        #endregion
        #region private member

        /// <summary>
        /// Maps the XPath's final node name to a NodeType by comparing it, ignoring case, with the
        /// values of Constants.NodeDicts. A single match is taken directly. Several matches are
        /// resolved by the key whose name equals ComponentType. No match in the dictionary leaves
        /// OutType at its previous value, and an unparsable XPath sets it to UnKnown.
        /// </summary>
        private void getOutType()
        {
            string currentNodeName = string.Empty;
            if (XPathHelper.GetNodeNameWithoutProperty(XPath, out currentNodeName))
            {
                var matchedNodes = Constants.NodeDicts?.Where(p => p.Value.ToLower().Equals(currentNodeName.ToLower()));
                if (matchedNodes != null && matchedNodes.Any())
                {
                    if (matchedNodes.Count() == 1)
                    {
                        // Looks the single match up again with a case-insensitive compare; it
                        // finds the same entry as matchedNodes.
                        OutType = Constants.NodeDicts.FirstOrDefault(p => string.Compare(p.Value, currentNodeName, true) == 0).Key;
                        return;
                    }
                    else
                    {
                        // Several node kinds can share one element name, so the component named in
                        // the XPath decides between them; if none matches, OutType keeps its
                        // previous value.
                        foreach (var item in matchedNodes)
                        {
                            if (string.Compare(item.Key.ToString(), ComponentType.ToString(), true) == 0)
                            {
                                OutType = item.Key;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    LogWrapper.Logger.Warn(string.Format("XDocOperation getOutType, type of [{0}] doesn't exist in Constants.NodeDicts!", currentNodeName));
                    return;
                }
            }
            else
            {
                LogWrapper.Logger.Warn("XDocOperation getOutType, OutType is UnKnown!");
                OutType = NodeType.UnKnown;
            }
        }
        /// <summary>
        /// Converts the stored node into the object that OutType expects. Equal input and output
        /// kinds use the node as it is. Document, settings and component outputs are built around
        /// the node. Sub-elements of a component (Reseal, UserAccounts, OOBE, AutoLogon,
        /// RunSynchronous) also use the node directly, and addUpdateXElement wraps them afterwards.
        /// </summary>
        private object getXmlObject()
        {
            if (InputType == OutType)
            {
                LogWrapper.Logger.Info("XDocOperation getXmlObject, InputType is equal to OutType.");
                return node;
            }

            object obj = null;
            switch (OutType)
            {
                case NodeType.Unattend:
                    // The schema gets exactly one Settings entry, holding at most one component.
                    UnattendSchema schema = new UnattendSchema();
                    schema.Settings = new Settings[] { getSetting() };
                    obj = schema;
                    break;
                case NodeType.Settings:
                    obj = getSetting();
                    break;
                case NodeType.Deployment:
                    obj = getConcreteComponent();
                    break;
                case NodeType.InternationalCore:
                    obj = getConcreteComponent();
                    break;
                case NodeType.Reseal:
                case NodeType.UserAccounts:
                case NodeType.OOBE:
                case NodeType.AutoLogon:
                case NodeType.RunSynchronous:
                    obj = node;
                    break;
                case NodeType.ShellSetup:
                    obj = getConcreteComponent();
                    break;
                case NodeType.UnKnown:
                default:
                    LogWrapper.Logger.Warn("XDocOperation getXmlObject, OutType is UnKnown!");
                    break;
            }
            return obj;
        }
        /// <summary>
        /// Creates a settings block for the current pass. Only Deployment, InternationalCore and
        /// ShellSetup get a component; for other types ComponentBases is left unset.
        /// </summary>
        private Settings getSetting()
        {
            Settings setting = new Settings()
            {
                Pass = SettingType
            };
            switch (ComponentType)
            {
                case ComponentType.Deployment:
                    setting.ComponentBases = new ComponentBase[] { getConcreteComponent() };
                    break;
                case ComponentType.InternationalCore:
                    setting.ComponentBases = new ComponentBase[] { getConcreteComponent() };
                    break;
                case ComponentType.ShellSetup:
                    setting.ComponentBases = new ComponentBase[] { getConcreteComponent() };
                    break;
                case ComponentType.UnKnown:
                default:
                    break;
            }
            return setting;
        }
        /// <summary>
        /// Starts from the header read by GetComponentBase, then lets the matching component class
        /// fill in its content from the node. For Deployment, the reseal mode comes from
        /// SettingType via Converter. An UnKnown component type returns the bare header, which may
        /// be null if Doc is null.
        /// </summary>
        private ComponentBase getConcreteComponent()
        {
            var comBase = GetComponentBase();
            switch (ComponentType)
            {
                case ComponentType.Deployment:
                    comBase = new DeploymentComponent().GetComponent(comBase, Converter.GetResealMode(SettingType), InputType, node);
                    break;
                case ComponentType.InternationalCore:
                    comBase = new InternationalCoreComponent().GetComponent(comBase, node);
                    break;
                case ComponentType.ShellSetup:
                    comBase = new ShellSetupComponent().GetComponent(comBase, InputType, node);
                    break;
                case ComponentType.UnKnown:
                default:
                    break;
            }
            return comBase;
        }
        /// <summary>
        /// Serializes the object inside its immediate parent, so the produced element sits one
        /// level above the target. Settings goes into UnattendSchema, components go into Settings,
        /// Reseal and RunSynchronous go into DeploymentComponent, and UserAccounts, OOBE and
        /// AutoLogon go into ShellSetupComponent. An obj of another type becomes null through the
        /// as casts.
        /// </summary>
        private XElement addUpdateXElement(object obj)
        {
            if (obj == null)
            {
                LogWrapper.Logger.Warn("XDocOperation addUpdateXElement, obj is null!");
                return null;
            }

            XElement elem = null;
            switch (OutType)
            {
                case NodeType.Unattend:
                    elem = SerializerHelper.Serialize<UnattendSchema>(obj as UnattendSchema, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Settings:
                    UnattendSchema schema = new UnattendSchema();
                    schema.Settings = new Settings[] { obj as Settings };
                    elem = SerializerHelper.Serialize<UnattendSchema>(schema, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Deployment:
                    // Declared in this case and reused by the InternationalCore and ShellSetup
                    // cases, because all sections of a switch share one scope.
                    Settings setting = new Settings();
                    setting.ComponentBases = new ComponentBase[] { obj as ComponentBase };
                    elem = SerializerHelper.Serialize<Settings>(setting, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Reseal:
                    elem = SerializerHelper.Serialize<DeploymentComponent>(new DeploymentComponent() { Reseal = obj as Reseal }, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.RunSynchronous:
                    elem = SerializerHelper.Serialize<DeploymentComponent>(new DeploymentComponent() { RunSynchronous = obj as RunSynchronous }, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.InternationalCore:
                    setting = new Settings();
                    setting.ComponentBases = new ComponentBase[] { obj as ComponentBase };
                    elem = SerializerHelper.Serialize<Settings>(setting, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.ShellSetup:
                    setting = new Settings();
                    setting.ComponentBases = new ComponentBase[] { obj as ComponentBase };
                    elem = SerializerHelper.Serialize<Settings>(setting, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.UserAccounts:
                    elem = SerializerHelper.Serialize<ShellSetupComponent>(new ShellSetupComponent() { UserAccounts = obj as UserAccounts }, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.OOBE:
                    elem = SerializerHelper.Serialize<ShellSetupComponent>(new ShellSetupComponent() { OOBE = obj as OobeBehavior }, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.AutoLogon:
                    elem = SerializerHelper.Serialize<ShellSetupComponent>(new ShellSetupComponent() { AutoLogon = obj as AutoLogon }, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.UnKnown:
                default:
                    LogWrapper.Logger.Warn("XDocOperation addUpdateXElement, OutType is UnKnown!");
                    break;
            }
            return elem;
        }
        /// <summary>
        /// Serializes the stored node itself as the type named by OutType. If the node is of a
        /// different type, the as cast hands null to Serialize.
        /// </summary>
        private XElement replaceXElement()
        {
            if (node == null)
            {
                LogWrapper.Logger.Warn("XDocOperation addUpdateXElement, node is null!");
                return null;
            }

            XElement elem = null;
            switch (OutType)
            {
                case NodeType.Unattend:
                    elem = SerializerHelper.Serialize<UnattendSchema>(node as UnattendSchema, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Settings:
                    elem = SerializerHelper.Serialize<Settings>(node as Settings, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Deployment:
                    elem = SerializerHelper.Serialize<DeploymentComponent>(node as DeploymentComponent, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Reseal:
                    elem = SerializerHelper.Serialize<Reseal>(node as Reseal, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.RunSynchronous:
                    elem = SerializerHelper.Serialize<RunSynchronous>(node as RunSynchronous, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.InternationalCore:
                    elem = SerializerHelper.Serialize<InternationalCoreComponent>(node as InternationalCoreComponent, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.ShellSetup:
                    elem = SerializerHelper.Serialize<ShellSetupComponent>(node as ShellSetupComponent, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.UserAccounts:
                    elem = SerializerHelper.Serialize<UserAccounts>(node as UserAccounts, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.OOBE:
                    elem = SerializerHelper.Serialize<OobeBehavior>(node as OobeBehavior, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.AutoLogon:
                    elem = SerializerHelper.Serialize<AutoLogon>(node as AutoLogon, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.UnKnown:
                default:
                    LogWrapper.Logger.Warn("XDocOperation replaceXElement, OutType is UnKnown!");
                    break;
            }
            return elem;
        }
        /// <summary>
        /// Gives a subscriber the current child element count (0 when CurrentNode or its children
        /// are absent) and the chance to adjust the node by reference before it is serialized like
        /// a replace.
        /// </summary>
        private XElement appendXElement()
        {
            if (RefreshEventHandled != null)
            {
                RefreshEventHandled(CurrentNode?.Elements()?.Count() ?? 0, ref node);
            }
            return replaceXElement();
        }
        /// <summary>
        /// Returns true on the first public property of parentType that is generic and whose first
        /// type argument has subType's full name. The instance creation sits outside the try, so a
        /// parent type without a public parameterless constructor makes Activator throw to the
        /// caller.
        /// </summary>
        private bool checkMatchedType(Type parentType, Type subType)
        {
            var parent = Activator.CreateInstance(parentType);
            PropertyInfo[] parentProps = parentType.GetProperties();
            try
            {
                foreach (var p in parentProps)
                {
                    if (p.PropertyType.IsGenericType && p.PropertyType.GenericTypeArguments[0].FullName.Equals(subType.FullName))
                    {
                        LogWrapper.Logger.Info(string.Format("XDocOperation checkMatchedType, type FullName is [{0}]", subType.FullName));
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("XDocOperation checkMatchedType error, message is " + ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Reads the value of the first property matching the same generic test as
        /// checkMatchedType. It returns null when no property matches or the property holds null,
        /// and also when the cast throws, since the exception is caught.
        /// </summary>
        private IEnumerable<TSubNode> getSubNodeValues<TSubNode>(TInput input, Type subType)
        {
            if (input == null)
            {
                LogWrapper.Logger.Warn("XDocOperation getSubNodeValues failed, input is null!");
                return null;
            }
            PropertyInfo[] inputProps = typeof(TInput).GetProperties();
            try
            {
                foreach (var p in inputProps)
                {
                    if (p.PropertyType.IsGenericType && p.PropertyType.GenericTypeArguments[0].FullName.Equals(subType.FullName))
                    {
                        return (IEnumerable<TSubNode>)p.GetValue(input, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("XDocOperation getSubNodeValues error, message is " + ex.ToString());
            }
            return null;
        }
        /// <summary>
        /// Replaces the list on every matching property, not only the first, with a new List built
        /// from the renumbered items.
        /// </summary>
        private void setSubNodeValues<TSubNode>(ref TInput input, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            if (input == null)
            {
                LogWrapper.Logger.Warn("XDocOperation setSubNodeValues failed, input is null! set input to default.");
                input = default(TInput);
            }

            Type subType = typeof(TSubNode);
            PropertyInfo[] inputProps = typeof(TInput).GetProperties();
            try
            {
                foreach (var p in inputProps)
                {
                    if (p.PropertyType.IsGenericType && p.PropertyType.GenericTypeArguments[0].FullName.Equals(subType.FullName))
                    {
                        // Renumbering comes before ToList. The merged sequence is lazy but yields
                        // the same object references each time, so Order values set here survive
                        // into the stored list.
                        updateSet(ref subNodes);
                        p.SetValue(input, subNodes?.ToList());
                        LogWrapper.Logger.Info("XDocOperation setSubNodeValues success!");
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("XDocOperation setSubNodeValues error, message is " + ex.ToString());
            }
        }
        /// <summary>
        /// Returns the zero-based position of the first child whose IsEqual(nodeValue) is true, or
        /// -1 when the input is null, the list is empty, or nothing matches.
        /// </summary>
        private int getNodeIndex<TSubNode>(TInput input, string nodeValue) where TSubNode : IPropertyValue
        {
            if (input == null)
            {
                LogWrapper.Logger.Warn("XDocOperation getNodeIndex failed, input is null!");
                return -1;
            }
            IEnumerable<TSubNode> nodes = getSubNodeValues<TSubNode>(input, typeof(TSubNode));
            if (nodes == null || !nodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation getNodeIndex failed, nodes are empty!");
                return -1;
            }
            int i = -1;
            // The loop variable node is local and hides the stored node field inside this loop.
            foreach (var node in nodes)
            {
                i += 1;
                if (isExistIndex(node, nodeValue))
                {
                    LogWrapper.Logger.Info(string.Format("XDocOperation getNodeIndex, index is [{0}].", i));
                    return i;
                }
            }
            LogWrapper.Logger.Warn("XDocOperation getNodeIndex failed!");
            return -1;
        }
        /// <summary>
        /// Null-safe wrapper: a null child never matches, and the comparison itself is left to the
        /// item's IsEqual.
        /// </summary>
        private bool isExistIndex<TSubNode>(TSubNode childNode, string nodeValue) where TSubNode : IPropertyValue
        {
            if (childNode == null)
            {
                LogWrapper.Logger.Warn("XDocOperation isExistIndex, childNode is null!");
                return false;
            }
            return childNode.IsEqual(nodeValue);
        }
        /// <summary>
        /// Finds the default insert position, the first child whose description matches any of the
        /// three marker command constants, so new items go before it. Without a marker it returns
        /// the child count, meaning append. A null or empty list gives -1.
        /// </summary>
        private int findLastIndex<TSubNode>(IEnumerable<TSubNode> nodes) where TSubNode : IPropertyValue
        {
            if (nodes == null || !nodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation findLastIndex, nodes are empty!");
                return -1;
            }
            int i = -1;
            foreach (var node in nodes)
            {
                i += 1;
                if (isExistIndex(node, Constants.RunSynCommand_Desc_Value_ClearInstallationFolder) || isExistIndex(node, Constants.RunSynCommand_Desc_Value_LogSystemTime) || isExistIndex(node, Constants.RunSynCommand_Desc_Value_OOBE))
                {
                    LogWrapper.Logger.Info(string.Format("XDocOperation findLastIndex, index is [{0}].", i));
                    return i;
                }
            }
            LogWrapper.Logger.Warn("XDocOperation findLastIndex failed! return the index value of the last node.");
            // Count equals one past the last index; for three children this returns 3, and Take(3)
            // and Skip(3) place the new items at the end.
            return nodes.ToList().Count;
        }
        /// <summary>
        /// Splices subNodes into the parent's child list at nodeIndex, renumbers, and writes the
        /// parent back through Update. Update also stores the modified parent as the current node.
        /// </summary>
        private bool insertSet<TSubNode>(TInput input, IEnumerable<TSubNode> subNodes, int nodeIndex) where TSubNode : IPropertyValue
        {
            if (subNodes == null || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation insertSet, subNodes are empty!");
                return false;
            }
            if (input == null)
            {
                LogWrapper.Logger.Info("XDocOperation insertSet failed! parent node doesn't exist.");
                return false;
            }

            IEnumerable<TSubNode> subNodesAll;
            IEnumerable<TSubNode> take = null;
            IEnumerable<TSubNode> skip = null;

            var childNodes = getSubNodeValues<TSubNode>(input, typeof(TSubNode));
            try
            {
                // Out-of-range indexes fall back to the marker position. For three children, 7 or
                // -1 both become findLastIndex's result, and 3 is kept and appends. A null child
                // list throws inside ToList and ends in the catch with false.
                if (nodeIndex < 0 || nodeIndex > childNodes.ToList().Count)
                {
                    nodeIndex = findLastIndex(childNodes);
                    take = childNodes.Take(nodeIndex);
                    skip = childNodes.Skip(nodeIndex);
                }
                else
                {
                    take = childNodes.Take(nodeIndex);
                    skip = childNodes.Skip(nodeIndex);
                }

                // Union rather than Concat, so any new item equal to an existing one appears only
                // once, at its first position. With take [A, B], new [X] and skip [C], the result
                // is [A, B, X, C].
                subNodesAll = take.Union(subNodes).Union(skip);
                setSubNodeValues(ref input, subNodesAll);

                // Replaces the element at XPathSource with the modified parent; the result of that
                // update is the method's result.
                return Update(XPathSource, true, input);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("XDocOperation insertSet error, message is " + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Only RunSynchronousCommand items are changed. Their Order is set from 1 upward in list
        /// order, so [A, B, X, C] gets 1, 2, 3, 4. Other item types are left as they are, with a
        /// warning.
        /// </summary>
        private void updateSet<TSubNode>(ref IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            try
            {
                if (typeof(TSubNode).FullName.Equals(typeof(RunSynchronousCommand).FullName))
                {
                    int idx = 0;
                    // Succeeds whenever the type check above passed, because TSubNode is then
                    // RunSynchronousCommand.
                    var commands = subNodes as IEnumerable<RunSynchronousCommand>;
                    if (commands != null)
                    {
                        foreach (var item in commands)
                        {
                            item.Order = (uint)(++idx);
                        }
                    }
                }
                else
                {
                    LogWrapper.Logger.Warn("XDocOperation updateSet failed! there is no specified type.");
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("XDocOperation updateSet error, message is " + ex.ToString());
            }
        }

        #endregion
    }
}
