/*
 * Builds an unattended-setup answer file from an UnattendElement. It first strips the product key
 * node from the template XML on disk. It then opens the template through cpiInstance, bound to the
 * image catalog when that file exists, and adds account, autologon, OOBE, command and locale
 * settings, each to its configuration pass. CreateAnswerFile is the entry point: it stores the
 * opened catalog and answer file in fields that every private helper reads, so the helpers only
 * work after those fields are set. Each helper looks up its component identity in the catalog and
 * falls back to a fixed identity when there is no catalog or no match. After saving, the result
 * file is reloaded as XML and each Password's PlainText flag is rewritten from whether its Value
 * is blank.
 */
using Microsoft.ComponentStudio.ComponentPlatformInterface;
using System;
using System.IO;
using UnattendUtils.Components;
using System.Xml.Linq;
using System.Xml;
using System.Xml.XPath;
using UnattendUtils.Helper;
using TorritixExcaliburShare;

namespace UnattendUtils
{
    public class UnattendApi
    {
        /// <summary>
        /// Catalog opened by the current CreateAnswerFile call, or null when the catalog file does
        /// not exist. Helpers use null to fall back to the fixed identities and to decide whether
        /// to write PlainText for a non-empty password.
        /// </summary>
        private OfflineImage image;
        /// <summary>
        /// Answer file being built. CreateAnswerFile sets it before any helper runs, and each
        /// helper adds its settings to it.
        /// </summary>
        private AnswerFile answerFile;

        /// <summary>
        /// Returns true after the file is saved at resultUnattendPath and its password flags are
        /// rewritten. An exception from any step is logged and turns into false. Before anything
        /// else, the template file itself is modified on disk by the product-key removal.
        /// </summary>
        public bool CreateAnswerFile(UnattendElement unattendElement, string resultUnattendPath, ref string errorMessage)
        {
            try
            {
                LogWrapper.Logger.Info("unattendElement.ImageCatalogFile:" + unattendElement.ImageCatalogFile);
                LogWrapper.Logger.Info("unattendElement.TemplateUnattendFile:" + unattendElement.TemplateUnattendFile);

                // Deletes the product key element from the template file in place, so the opened
                // answer file no longer carries it. A failure here is only logged inside
                // RemoveNode, and its false result is ignored, so creation goes on.
                RemoveNode(unattendElement.TemplateUnattendFile, Constants.XPath_ProductKey);
                //NOTICE: Must open ImageCatalog before open AnswerFile, otherwise OpenAnswerFile will return null.
                if (File.Exists(unattendElement.ImageCatalogFile))
                {
                    // With a catalog, image stays set for the whole call. Helpers then look up
                    // component identities in it and skip writing PlainText for non-empty
                    // passwords.
                    image = cpiInstance.OpenImageCatalog(unattendElement.ImageCatalogFile);
                    answerFile = cpiInstance.OpenAnswerFile(unattendElement.TemplateUnattendFile, unattendElement.ImageCatalogFile);
                }
                else
                {
                    // Reset explicitly so that a catalog from an earlier call on the same instance
                    // is not reused. Helpers then use the fixed identities and write PlainText
                    // themselves.
                    image = null;
                    answerFile = cpiInstance.OpenAnswerFile(unattendElement.TemplateUnattendFile);
                }
                // Validated once right after opening and again before saving, after all settings
                // have been added.
                answerFile.Validate();

                // The handler answers every overwrite prompt with Merge. It is subscribed on the
                // newly opened answerFile, so each call wires its own instance.
                answerFile.ConfirmOverwriteXml += answerFile_ConfirmOverwriteXml;


                // The null-conditional makes a null list compare as false, so a null list and an
                // empty list both reach the log branch.
                if (unattendElement.LocalAccountList?.Count > 0)
                {
                    foreach (var item in unattendElement.LocalAccountList)
                    {
                        // Local accounts are added in the auditSystem pass, one list entry per
                        // account.
                        this.LocalAccount(item, ConfigurationPass.AuditSystem);
                    }
                }
                else
                {
                    LogWrapper.Logger.Info("There is no user account need to create.");
                }

                // Each AutoLogon pass is written only when its object is set. The OOBE call passes
                // true, so an empty password is still written there.
                if (unattendElement.AutoLogon_AuditSystem != null)
                {
                    AutoLogon(unattendElement, ConfigurationPass.AuditSystem);
                }

                if (unattendElement.AutoLogon_OOBESystem != null)
                {
                    AutoLogon(unattendElement, ConfigurationPass.OobeSystem , true);
                }
                

                 if (unattendElement.OobeBehavior != null)
                 {
                    OobeTag(unattendElement.OobeBehavior, ConfigurationPass.OobeSystem);
                 }
                

                // FirstLogonCommands, LogonCommands and RunSynchronousCommandList start as empty
                // lists, so these loops do nothing when nothing was added. A list set to null
                // throws, and the catch below turns that into false.
                foreach (var item in unattendElement.FirstLogonCommands)
                {
                    this.FirstLogonCommands(item, ConfigurationPass.OobeSystem);
                }

                foreach (var item in unattendElement.LogonCommands)
                {
                    this.LogonCommands(item, ConfigurationPass.OobeSystem);
                }

               // Locale settings are written on every call. Rejected values fall back inside
               // ApplyAnswerFileSetting.
               this.InternationalCore(unattendElement, ConfigurationPass.OobeSystem);

                foreach (var item in unattendElement.RunSynchronousCommandList)
                {
                    // Synchronous commands go to the specialize pass under the deployment
                    // component.
                    this.RunSyncCommand(item, ConfigurationPass.Specialize);
                }

                answerFile.Validate();
                // SaveAs must come before ChangeEncryptFlag, because that method reloads the saved
                // file from resultUnattendPath and edits PlainText in it.
                answerFile.SaveAs(resultUnattendPath , SensitiveDataOption.Merge);
                ChangeEncryptFlag(resultUnattendPath);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("CreateAnswerFile failed. Error Message:" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fallback identities, all at version 1.0 with the same token, architecture, language and
        /// scope constants. They are used when there is no catalog or the catalog has no matching
        /// component.
        /// </summary>
        private Identity id_Microsoft_Windows_Shell_Setup = new Identity(Constants.ShellSetupComponetName, Constants.Component_PubKeyToken_Pro_Value, Version.Parse("1.0"), Constants.Component_ProArc_Pro_Value, Constants.Component_Language_Pro_Value, Constants.Component_VerScope_Pro_Value);
        private Identity id_Microsoft_Windows_International_Core = new Identity(Constants.InternalCoreComponetName, Constants.Component_PubKeyToken_Pro_Value, Version.Parse("1.0"), Constants.Component_ProArc_Pro_Value, Constants.Component_Language_Pro_Value, Constants.Component_VerScope_Pro_Value);
        private Identity id_Microsoft_Windows_Deployment = new Identity(Constants.DeployerComponetName, Constants.Component_PubKeyToken_Pro_Value, Version.Parse("1.0"), Constants.Component_ProArc_Pro_Value, Constants.Component_Language_Pro_Value, Constants.Component_VerScope_Pro_Value);
        private Cpi cpiInstance = Cpi.Instance;// must use Cpi.Instance instead of Cpi.Create(), otherwise there will be some error.


        // AUDIT SYSTEM
        private void LocalAccount(LocalAccount localAccount, ConfigurationPass cfPass)
        {
            // Add local account
            Identity id = image?.FindComponentIdentity(Constants.ShellSetupComponetName);
            // When there is no catalog, or the catalog lacks the Shell Setup component, image?.
            // yields null and the fixed identity is used instead. Every helper opens with this
            // same lookup.
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            // Creates an override at UserAccounts/LocalAccounts/LocalAccount in the given pass.
            // Setting Action to Add makes each call append a new LocalAccount entry rather than
            // edit one shared element.
            AnswerFileSettingOverride settingOverride = answerFile.SettingOverrides.Create(id, "UserAccounts/LocalAccounts/LocalAccount", cfPass, CreateOptions.Default);
            settingOverride.Action = SettingOverride.ActionType.Add;
            // A non-empty password writes its value, and writes its own PlainText flag only when
            // no catalog is open. A blank or missing password writes an empty Value with PlainText
            // true, so the account still gets a Password element.
            if (!string.IsNullOrEmpty(localAccount.Password?.Value))
            {
                settingOverride.SettingOverrides.Create("Password/Value", CreateOptions.Fail).Value = localAccount.Password?.Value;               
                if (image == null)
                {
                    settingOverride.SettingOverrides.Create("Password/PlainText", CreateOptions.Fail).Value = (localAccount.Password?.PlainText).ToString();
                }
            }
            else
            {
                settingOverride.SettingOverrides.Create("Password/Value", CreateOptions.Fail).Value = String.Empty;
                settingOverride.SettingOverrides.Create("Password/PlainText", CreateOptions.Fail).Value = "true";
            }


            // These four fields are written for every account, whatever their values.
            settingOverride.SettingOverrides.Create("Description", CreateOptions.Fail).Value = localAccount.Description;
            settingOverride.SettingOverrides.Create("DisplayName", CreateOptions.Fail).Value = localAccount.DisplayName;
            settingOverride.SettingOverrides.Create("Group", CreateOptions.Fail).Value = localAccount.Group;
            settingOverride.SettingOverrides.Create("Name", CreateOptions.Fail).Value = localAccount.Name;
        }

        /// <summary>
        /// Writes the single AutoLogon element for cfPass from the matching AutoLogon object. No
        /// Add action is set here, unlike the list helpers. When the password is blank,
        /// shouldAddEmptyPw decides whether a Password element with an empty Value and PlainText
        /// true is written. When it is false, Password is left out entirely.
        /// </summary>
        private void AutoLogon(UnattendElement unattendElement, ConfigurationPass cfPass , bool shouldAddEmptyPw = false)
        {
            Identity id = image?.FindComponentIdentity(Constants.ShellSetupComponetName);
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride settingOverride = answerFile.SettingOverrides.Create(id, "AutoLogon", cfPass, CreateOptions.Default);

            AutoLogon autoLogon = unattendElement.AutoLogon_AuditSystem;
            // Picks the source by pass name. ConfigurationPass.OobeSystem's name matches
            // "oobeSystem" case-insensitively, so that pass reads AutoLogon_OOBESystem; any other
            // pass, such as AuditSystem, reads AutoLogon_AuditSystem.
            if (String.Equals(cfPass.ToString(), "oobeSystem", StringComparison.InvariantCultureIgnoreCase))
            {
                autoLogon = unattendElement.AutoLogon_OOBESystem;
            }

            // Booleans are lowercased because bool.ToString gives "True"/"False"; for example,
            // Enabled true is written as "true". LogonCount 3 is written as "3".
            settingOverride.SettingOverrides.Create("Enabled", CreateOptions.Fail).Value = autoLogon.Enabled.ToString().ToLower();
            settingOverride.SettingOverrides.Create("LogonCount", CreateOptions.Fail).Value = autoLogon.LogonCount.ToString();
            settingOverride.SettingOverrides.Create("Username", CreateOptions.Fail).Value = autoLogon.Username;
            if (!string.IsNullOrEmpty(autoLogon.Password?.Value))
            {
                settingOverride.SettingOverrides.Create("Password/Value", CreateOptions.Fail).Value = autoLogon.Password?.Value;
                if (image == null)
                {
                    settingOverride.SettingOverrides.Create("Password/PlainText", CreateOptions.Fail).Value = (autoLogon.Password?.PlainText).ToString();
                }
            }
            else
            {
                if (shouldAddEmptyPw)
                {
                    settingOverride.SettingOverrides.Create("Password/Value", CreateOptions.Fail).Value = String.Empty;
                    settingOverride.SettingOverrides.Create("Password/PlainText", CreateOptions.Fail).Value = "true";
                }
            }
           
        }

        /// <summary>
        /// Returns early on null, so it is safe to call without a check, even though the caller
        /// also checks.
        /// </summary>
        private void OobeTag(Components.OobeBehavior oobeBehavior, ConfigurationPass cfPass)
        {
            if (oobeBehavior == null)
            {
                return;
            }
            Identity id = image?.FindComponentIdentity(Constants.ShellSetupComponetName);
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride settingOverride = answerFile.SettingOverrides.Create(id, "OOBE", cfPass, CreateOptions.Default);
            // Each flag is written as lowercase true or false, so all five Hide elements are
            // present whenever OobeBehavior is set.
            settingOverride.SettingOverrides.Create("HideEULAPage", CreateOptions.Fail).Value = oobeBehavior.HideEULAPage.ToString().ToLower();
            settingOverride.SettingOverrides.Create("HideLocalAccountScreen", CreateOptions.Fail).Value = oobeBehavior.HideLocalAccountScreen.ToString().ToLower();
            settingOverride.SettingOverrides.Create("HideOEMRegistrationScreen", CreateOptions.Fail).Value = oobeBehavior.HideOEMRegistrationScreen.ToString().ToLower();
            settingOverride.SettingOverrides.Create("HideOnlineAccountScreens", CreateOptions.Fail).Value = oobeBehavior.HideOnlineAccountScreens.ToString().ToLower();
            settingOverride.SettingOverrides.Create("HideWirelessSetupInOOBE", CreateOptions.Fail).Value = oobeBehavior.HideWirelessSetupInOOBE.ToString().ToLower();
            // ProtectYourPC is written only when its value is a defined ExpressSettings member, as
            // its lowercased member name. An undefined numeric value leaves the element out.
            if (Enum.IsDefined(typeof(ExpressSettings), oobeBehavior.ProtectYourPC))
            {
                settingOverride.SettingOverrides.Create("ProtectYourPC", CreateOptions.Fail).Value = oobeBehavior.ProtectYourPC.ToString().ToLower();                
            }
        }

        /// <summary>
        /// Adds the International Core component itself in cfPass and sets the four locale values.
        /// Each value falls back to LanguageInfo.enUS when the given value is rejected.
        /// </summary>
        private void InternationalCore(UnattendElement unattendElement, ConfigurationPass cfPass)
        {
            Identity id = image?.FindComponentIdentity(Constants.InternalCoreComponetName);
            if (id == null)
            {
                id = id_Microsoft_Windows_International_Core;
            }
            // Creates the component settings node itself, and the locale values become its direct
            // children.
            AnswerFileComponentSetting componentSetting = answerFile.ComponentSettings.Create(id, cfPass, CreateOptions.Default);
            LogWrapper.Logger.Info("unattendElement.InputLocale = " + unattendElement.InputLocale);
            LogWrapper.Logger.Info("unattendElement.SystemLocale = " + unattendElement.SystemLocale);
            LogWrapper.Logger.Info("unattendElement.UserLocale = " + unattendElement.UserLocale);
            LogWrapper.Logger.Info("unattendElement.UILanguage = " + unattendElement.UILanguage);
            ApplyAnswerFileSetting(componentSetting, "InputLocale", CreateOptions.Fail, unattendElement.InputLocale, LanguageInfo.enUS);            
            ApplyAnswerFileSetting(componentSetting, "SystemLocale", CreateOptions.Fail, unattendElement.SystemLocale, LanguageInfo.enUS);
            ApplyAnswerFileSetting(componentSetting, "UserLocale", CreateOptions.Fail, unattendElement.UserLocale, LanguageInfo.enUS);
            ApplyAnswerFileSetting(componentSetting, "UILanguage", CreateOptions.Fail, unattendElement.UILanguage, LanguageInfo.enUS);
        }

        /// <summary>
        /// First tries to create name with option and value. If that throws, it logs which value
        /// failed, then writes defaultValue with CreateOptions.Default when defaultValue is
        /// non-empty. The retry is not guarded, so an exception there reaches CreateAnswerFile's
        /// catch. For example, a rejected UserLocale value is logged, and UserLocale is then
        /// written as LanguageInfo.enUS.
        /// </summary>
        private void ApplyAnswerFileSetting(AnswerFileComponentSetting componentSetting, string name, CreateOptions option, string value, string defaultValue = null)
        {
            try
            {
                componentSetting.SettingOverrides.Create(name, option).Value = value;
            }
            catch (Exception ex)
            {
                if (String.IsNullOrEmpty(value))
                {
                    LogWrapper.Logger.Error("Failed to create answer file setting " + name + " with an empty value.");
                }
                else
                {
                    LogWrapper.Logger.Error("Failed to create answer file setting " + name + " with the value of " + value);
                }

                if (!String.IsNullOrEmpty(defaultValue))
                {
                    componentSetting.SettingOverrides.Create(name, CreateOptions.Default).Value = defaultValue;
                }
                // The exception text is logged after the fallback attempt, so it appears only when
                // the fallback succeeds or is skipped.
                LogWrapper.Logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Appends one RunSynchronousCommand entry under the deployment component. Order and
        /// WillReboot are written with their default ToString text, so Order 2 becomes "2".
        /// </summary>
        private void RunSyncCommand(Components.RunSynchronousCommand rsc, ConfigurationPass cfPass)
        {
            Identity id = image?.FindComponentIdentity(Constants.DeployerComponetName);
            if (id == null)
            {
                id = id_Microsoft_Windows_Deployment;
            }
            AnswerFileSettingOverride settingOverride = answerFile.SettingOverrides.Create(id, "RunSynchronous/RunSynchronousCommand", cfPass, CreateOptions.Default);
            // Add makes repeated calls accumulate entries in the order of the input list.
            settingOverride.Action = SettingOverride.ActionType.Add;
            settingOverride.SettingOverrides.Create("Description", CreateOptions.Fail).Value = rsc.Description;
            settingOverride.SettingOverrides.Create("Order", CreateOptions.Fail).Value = rsc.Order.ToString();
            settingOverride.SettingOverrides.Create("Path", CreateOptions.Fail).Value = rsc.Path;
            settingOverride.SettingOverrides.Create("WillReboot", CreateOptions.Fail).Value = rsc.WillReboot.ToString();
        }

        /// <summary>
        /// Appends one FirstLogonCommands/SynchronousCommand entry per call, so looping over the
        /// list yields one entry per command, in list order.
        /// </summary>
        private void FirstLogonCommands(SynchronousCommand sc, ConfigurationPass cfPass)
        {
            Identity id = image?.FindComponentIdentity(Constants.ShellSetupComponetName);
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride settingOverride = answerFile.SettingOverrides.Create(id, "FirstLogonCommands/SynchronousCommand", cfPass, CreateOptions.Default);

            settingOverride.Action = SettingOverride.ActionType.Add;
            settingOverride.SettingOverrides.Create("CommandLine", CreateOptions.Fail).Value = sc.CommandLine;
            settingOverride.SettingOverrides.Create("Description", CreateOptions.Fail).Value = sc.Description;
            settingOverride.SettingOverrides.Create("Order", CreateOptions.Fail).Value = sc.Order.ToString();
        }

        /// <summary>
        /// Has the same shape as FirstLogonCommands, but writes under
        /// LogonCommands/AsynchronousCommand from an AsynchronousCommand source.
        /// </summary>
        private void LogonCommands(AsynchronousCommand asc, ConfigurationPass cfPass)
        {
            Identity id = image?.FindComponentIdentity(Constants.ShellSetupComponetName);
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride settingOverride = answerFile.SettingOverrides.Create(id, "LogonCommands/AsynchronousCommand",
                        cfPass, CreateOptions.Default);

            settingOverride.Action = SettingOverride.ActionType.Add;
            settingOverride.SettingOverrides.Create("CommandLine", CreateOptions.Fail).Value = asc.CommandLine;
            settingOverride.SettingOverrides.Create("Description", CreateOptions.Fail).Value = asc.Description;
            settingOverride.SettingOverrides.Create("Order", CreateOptions.Fail).Value = asc.Order.ToString();
        }

        /// <summary>
        /// Answers every overwrite confirmation with Merge. CreateAnswerFile attaches it before any
        /// settings are added.
        /// </summary>
        void answerFile_ConfirmOverwriteXml(object sender, MergeXmlEventArgs e)
        {
            e.ConfirmationResult = ConfirmOverwriteResult.Merge;
        }

        /// <summary>
        /// Loads UnattendFile, removes the first element matching NodeXpath and saves the file back
        /// in place. On any exception, such as a missing file or malformed XML, it logs a message
        /// and returns false. The file is saved even when nothing matched, because the selection
        /// then yields null and Remove is skipped.
        /// </summary>
        private bool RemoveNode(string UnattendFile, string NodeXpath)
        {
            try
            {
                XDocument myXml = XDocument.Load(UnattendFile);
                // Default namespace of the root as a string; this is empty when the root declares
                // none.
                string defaultNameSpace = myXml?.Root?.GetDefaultNamespace()?.ToString();
                
                //very important: use "defaultNS" variable to indicate the default namespace "urn:schemas-microsoft-com:unattend" for xpath.
                //If you do not add default namespace, system will return null by using the plain xpath.
                var myXmlNamespaceManager = new XmlNamespaceManager(myXml?.CreateNavigator()?.NameTable);
                // Maps XDocBase.DefaultNSPrefix to the document's default namespace, or to
                // Constants.DefaultNS when the document declares none, so the prefixed XPath still
                // resolves.
                myXmlNamespaceManager.AddNamespace(XDocBase.DefaultNSPrefix, string.IsNullOrEmpty(defaultNameSpace) ? Constants.DefaultNS : defaultNameSpace);
                // NodeXpath is rewritten with the prefix by XPathHelper.ParseToXElement before
                // selection. XPathSelectElement returns only the first match, so at most one
                // element is removed.
                myXml?.XPathSelectElement(XPathHelper.ParseToXElement(NodeXpath, XDocBase.DefaultNSPrefix), myXmlNamespaceManager)?.Remove();
                myXml?.Save(UnattendFile);
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error(String.Format("RemoveNode: {0}, Error Message: {1}", NodeXpath, ex.Message));
                return false;
            }
            return true;
        }



        /// <summary>
        /// Rewrites PlainText under every Password element in the file's default namespace: a blank
        /// or whitespace Value gives "true", and any other Value gives "false". For example, an
        /// empty Value sets PlainText to true, and a non-empty one sets it to false. PlainText is
        /// changed only where it already exists; none is created. Errors are logged by message and
        /// swallowed, so the caller cannot tell whether the file was left unchanged.
        /// </summary>
        public static void ChangeEncryptFlag(string UnattendFile)
        {
            // A null or empty path returns without reading anything.
            if(string.IsNullOrEmpty(UnattendFile))
            {
                return;
            }

            try
            {
                var xDoc = XDocument.Load(UnattendFile);
                var xRoot = xDoc.Root;
                var xNs = xRoot.GetDefaultNamespace();
                // Descendants finds Password elements at any depth, so local account and autologon
                // passwords are both covered.
                var xPwds = xRoot.Descendants(xNs + "Password");

                foreach (var xPwd in xPwds)
                {
                    var xValue = xPwd.Element(xNs + "Value");
                    var xPlainText = xPwd.Element(xNs + "PlainText");

                    if(string.IsNullOrWhiteSpace(xValue.Value))
                    {
                        xPlainText?.SetValue("true");
                    }
                    else
                    {
                        xPlainText?.SetValue("false");
                    }
                }

                // Saved back to the same path it was loaded from.
                xDoc.Save(UnattendFile);
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error(String.Format("Error Message: {0}", ex.Message));
                return;
            }

            return;
        }

    }
}
