/*
 * Holds the fixed names, paths and lists that the unattend code shares. These cover where the
 * answer file lives, the namespace and prefix strings, the attribute names and values of a
 * component, and the XPath strings for known nodes. The run-command descriptions are also here,
 * grouped into lists. Most members are constants; the path fields, the dictionary and the lists
 * are static and are built once, when the class is first used.
 */
using System.Collections.Generic;
using System.IO;

namespace UnattendUtils
{
    public class Constants
    {
        #region Unattend.xml

        /// <summary>
        /// Joins the root of the system directory's path with Windows\panther. With a system
        /// directory of C:\Windows\System32, the root is C:\ and the result is C:\Windows\panther.
        /// A null root becomes empty, which leaves a relative path.
        /// </summary>
        public static string Unattend_Path = Path.Combine(Path.GetPathRoot(System.Environment.SystemDirectory) ?? string.Empty, @"Windows\panther");

        /// <summary>
        /// Static initializers run in textual order, so this must stay below Unattend_Path. It is
        /// computed once and does not follow later assignments to Unattend_Path, which any code can
        /// make because neither field is readonly.
        /// </summary>
        public static string Unattend_FileName = Path.Combine(Unattend_Path, "unattend.xml");

        #endregion

        #region Unattend common

        public const int RunSynchronousCommand_Desc_Maximum_Length = 259;

        /// <summary>
        /// Default namespace of the answer file; the xsi and wcm prefixes pair with the Suffix
        /// constants below, which hold the namespace URIs.
        /// </summary>
        public const string DefaultNS = "urn:schemas-microsoft-com:unattend";
        public const string Prefix_XSI = "xsi";
        public const string Prefix_WCM = "wcm";
        public const string Suffix_XSI = "http://www.w3.org/2001/XMLSchema-instance";
        public const string Suffix_WCM = "http://schemas.microsoft.com/WMIConfig/2002/State";

        #endregion

        #region xPath general

        /// <summary>
        /// Holds the same two paths as SettingsRootXPath and ComponentRootXPath; changing one set
        /// leaves the other as it was.
        /// </summary>
        public readonly static List<string> RootXPaths = new List<string> {
            "//settings",
            "//component"
        };
        /// <summary>
        /// These three names are reused as values in NodeDicts below.
        /// </summary>
        public const string Unattend_Node_Name = "unattend";
        public const string Settings_Node_Name = "settings";
        public const string Component_Node_Name = "component";

        /// <summary>
        /// Several node types map to the same component name, so a name cannot be turned back into
        /// a single NodeType. Each key may appear only once, and a duplicate would throw when the
        /// class is initialized.
        /// </summary>
        public readonly static Dictionary<NodeType, string> NodeDicts = new Dictionary<NodeType, string>{
            { NodeType.Unattend, Unattend_Node_Name },
            { NodeType.Settings, Settings_Node_Name },
            { NodeType.Deployment, Component_Node_Name },
            { NodeType.Reseal, "reseal" },
            { NodeType.RunSynchronous, "runsynchronous" },
            { NodeType.InternationalCore, Component_Node_Name },
            { NodeType.ShellSetup, Component_Node_Name },
            { NodeType.UserAccounts, "useraccounts" },
            { NodeType.OOBE, "oobe" },
            { NodeType.AutoLogon, "autologon" }
        };

        #endregion

        #region applicabilityCheck.xml

        /// <summary>
        /// Attribute names for settings and component elements. Each _Pro_Value below holds the
        /// fixed value for the _Pro_Name with the same stem; name has no such value, because the
        /// component names follow as separate constants.
        /// </summary>
        public const string Settings_Pass_Pro_Name = "pass";

        public const string Component_ProArc_Pro_Name = "processorArchitecture";
        public const string Component_PubKeyToken_Pro_Name = "publicKeyToken";
        public const string Component_VerScope_Pro_Name = "versionScope";
        public const string Component_Language_Pro_Name = "language";
        public const string Component_Name_Pro_Name = "name";

        public const string Component_ProArc_Pro_Value = "amd64";
        public const string Component_PubKeyToken_Pro_Value = "31bf3856ad364e35";
        public const string Component_VerScope_Pro_Value = "nonSxS";
        public const string Component_Language_Pro_Value = "neutral";
        /// <summary>
        /// Each name is the literal text of a component name predicate. The Deployment name appears
        /// in XPath_RunSynchronous and the Shell-Setup name in XPath_UserAccounts and
        /// XPath_ProductKey, so renaming one means editing those paths too.
        /// </summary>
        public const string DeployerComponetName = "Microsoft-Windows-Deployment";
        public const string InternalCoreComponetName = "Microsoft-Windows-International-Core";
        public const string ShellSetupComponetName = "Microsoft-Windows-Shell-Setup";

        #endregion

        #region RunSynchronousCommands

        /// <summary>
        /// The lists below share these description texts, so changing a string here changes it in
        /// every list that holds it.
        /// </summary>
        public const string RunSynCommand_Desc_Value_LaunchAudit = "LaunchAudit";
        public const string RunSynCommand_Desc_Value_OOBE = "OOBE";
        public const string RunSynCommand_Desc_Value_IgnoreUI = "Ignore UI";
        public const string RunSynCommand_Desc_Value_ClearInstallationFolder = "Clear Installation Folder";
        public const string RunSynCommand_Desc_Value_LogSystemTime = "Log System Time";
        public const string RunSynCommand_Desc_Value_SupportAssistPatch = "SupportAssist Patch";
        public const string RunSynCommand_Desc_Value_SystemConfiguration = "System Configuration";
        public const string RunSynCommand_Desc_Value_RestoreUSMT = "Restore USMT";
        public const string RunSynCommand_Desc_Value_RestorePrinterDriver = "Restore Printer Driver";
        public const string RunSynCommand_Desc_Value_CleanUpUSMT = "Clean Up USMT";
        public const string RunSynCommand_Desc_Value_BINDMSA = "Bind MSA";
        public const string RunSynCommand_Desc_Value_RESETLOGONCOUNT = "Reset Logon Count";
        public const string RunSynCommand_Desc_Value_RESTOREAVATAR = "Restore Avatar";
        public const string RunSynCommand_Desc_Value_RESTOREPRIVACYSETTINGS = "Restore Privacy Settings";
        public const string RunSynCommand_Desc_Value_PostEvent = "Post Event";
        public const string RunSynCommand_Desc_Value_RESTOREWIFISETTINGS = "Restore WIFI Settings";
        public const string RunSynCommand_Desc_Value_RESTOREWALLPAPER = "Restore Wallpaper";
        public const string RunSynCommand_Desc_Value_RESTORELOCKSCREEN = "Restore Lock Screen";
        public const string RunSynCommand_Desc_Value_DeleteRegKey = "Delete Reg Key";
        public const string RunSynCommand_Desc_Value_SeamlessExperienceSetting = "Seamless Experience Settings";

        /// <summary>
        /// Holds eighteen of the twenty descriptions; System Configuration, which
        /// OtherNeededShowOnAuditSynCommands holds, and Delete Reg Key are left out. readonly fixes
        /// only the reference, so any caller can still change the list contents.
        /// </summary>
        public static readonly List<string> FilterRunSynCommands = new List<string> {
            RunSynCommand_Desc_Value_LaunchAudit,
            RunSynCommand_Desc_Value_OOBE,
            RunSynCommand_Desc_Value_IgnoreUI,
            RunSynCommand_Desc_Value_ClearInstallationFolder,
            RunSynCommand_Desc_Value_LogSystemTime,
            RunSynCommand_Desc_Value_SupportAssistPatch,
            RunSynCommand_Desc_Value_RestoreUSMT,
            RunSynCommand_Desc_Value_RestorePrinterDriver,
            RunSynCommand_Desc_Value_CleanUpUSMT,
            RunSynCommand_Desc_Value_BINDMSA,
            RunSynCommand_Desc_Value_RESETLOGONCOUNT,
            RunSynCommand_Desc_Value_RESTOREAVATAR,
            RunSynCommand_Desc_Value_RESTOREPRIVACYSETTINGS,
            RunSynCommand_Desc_Value_RESTOREWIFISETTINGS,
            RunSynCommand_Desc_Value_RESTOREWALLPAPER,
            RunSynCommand_Desc_Value_PostEvent,
            RunSynCommand_Desc_Value_RESTORELOCKSCREEN,
            RunSynCommand_Desc_Value_SeamlessExperienceSetting
        };

        /// <summary>
        /// Nine USMT-related descriptions, each of them also in FilterRunSynCommands.
        /// </summary>
        public static readonly List<string> USMTRunSynCommands = new List<string> {
            RunSynCommand_Desc_Value_RestoreUSMT,
            RunSynCommand_Desc_Value_RestorePrinterDriver,
            RunSynCommand_Desc_Value_BINDMSA,
            RunSynCommand_Desc_Value_RESETLOGONCOUNT,
            RunSynCommand_Desc_Value_RESTOREAVATAR,
            RunSynCommand_Desc_Value_RESTOREPRIVACYSETTINGS,
            RunSynCommand_Desc_Value_RESTOREWIFISETTINGS,
            RunSynCommand_Desc_Value_RESTOREWALLPAPER,
            RunSynCommand_Desc_Value_RESTORELOCKSCREEN,
        };

        public static readonly List<string> OtherNeededShowOnAuditSynCommands = new List<string> {
            RunSynCommand_Desc_Value_SystemConfiguration
        };

        /// <summary>
        /// A three-entry subset of USMTRunSynCommands.
        /// </summary>
        public static readonly List<string> USMTRunonceSynCommands = new List<string> {
            RunSynCommand_Desc_Value_BINDMSA,
            RunSynCommand_Desc_Value_RESETLOGONCOUNT,
            RunSynCommand_Desc_Value_RESTOREPRIVACYSETTINGS
        };

        #endregion

        #region XmlPaths

        /// <summary>
        /// An absolute path from the document root, while the two paths below match settings or
        /// component elements at any depth.
        /// </summary>
        public const string EntireXPath = "/unattend/settings/component";

        public const string SettingsRootXPath = "//settings";

        public const string ComponentRootXPath = "//component";

        /// <summary>
        /// xml node root //settings/component[@name='xx']
        /// </summary>
        public const string ComponentBaseNodeXPath = "//settings/component";

        /// <summary>
        /// xml node root //settings[@pass='auditUser']/component[@name='Microsoft-Windows-Deployment']
        /// </summary>
        public const string XPath_RunSynchronous = "//settings[@pass='auditUser']/component[@name='Microsoft-Windows-Deployment']/RunSynchronous";

        /// <summary>
        /// xml node root //settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']
        /// </summary>
        public const string XPath_UserAccounts = "//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']/UserAccounts";

        /// <summary>
        /// xml node root //settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']
        /// </summary>
        public const string XPath_ProductKey = "//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']/ProductKey";


        /// <summary>
        /// number of steps before installing APPs: 0.Data transfer, 
        /// </summary>
        public const int Count_Steps_Before_APPs_Inatallation = 1;

        /// <summary>
        /// index of Data transfer
        /// </summary>
        public const int USMT_Data_Transfer_Index = 0;

        /// <summary>
        /// name of Data transfer
        /// </summary>
        public const string USMT_Data_Transfer = "Data transfer";
        #endregion
    }
}
