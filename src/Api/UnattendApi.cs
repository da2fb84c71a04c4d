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
        private OfflineImage image;
        private AnswerFile answerFile;

        public bool CreateAnswerFile(UnattendElement unattendElement, string resultUnattendPath, ref string errorMessage)
        {
            try
            {
                LogWrapper.Logger.Info("unattendElement.ImageCatalogFile:" + unattendElement.ImageCatalogFile);
                LogWrapper.Logger.Info("unattendElement.TemplateUnattendFile:" + unattendElement.TemplateUnattendFile);

                RemoveNode(unattendElement.TemplateUnattendFile, "//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']/ProductKey");
                //NOTICE: Must open ImageCatalog before open AnswerFile, otherwise OpenAnswerFile will return null.
                if (File.Exists(unattendElement.ImageCatalogFile))
                {
                    image = cpiInstance.OpenImageCatalog(unattendElement.ImageCatalogFile);
                    answerFile = cpiInstance.OpenAnswerFile(unattendElement.TemplateUnattendFile, unattendElement.ImageCatalogFile);
                }
                else
                {
                    image = null;
                    answerFile = cpiInstance.OpenAnswerFile(unattendElement.TemplateUnattendFile);
                }
                answerFile.Validate();

                answerFile.ConfirmOverwriteXml += answerFile_ConfirmOverwriteXml;


                if (unattendElement.LocalAccountList?.Count > 0)
                {
                    foreach (var item in unattendElement.LocalAccountList)
                    {
                        this.LocalAccount(item, ConfigurationPass.AuditSystem);
                    }
                }
                else
                {
                    LogWrapper.Logger.Info("There is no user account need to create.");
                }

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
                

                foreach (var item in unattendElement.FirstLogonCommands)
                {
                    this.FirstLogonCommands(item, ConfigurationPass.OobeSystem);
                }

                foreach (var item in unattendElement.LogonCommands)
                {
                    this.LogonCommands(item, ConfigurationPass.OobeSystem);
                }

               this.InternationalCore(unattendElement, ConfigurationPass.OobeSystem);

                foreach (var item in unattendElement.RunSynchronousCommandList)
                {
                    this.RunSyncCommand(item, ConfigurationPass.Specialize);
                }

                ValidationResult res = answerFile.Validate();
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

        private Identity id_Microsoft_Windows_Shell_Setup = new Identity("Microsoft-Windows-Shell-Setup", "31bf3856ad364e35", Version.Parse("1.0"), "amd64", "neutral", "nonSxS");
        private Identity id_Microsoft_Windows_International_Core = new Identity("Microsoft-Windows-International-Core", "31bf3856ad364e35", Version.Parse("1.0"), "amd64", "neutral", "nonSxS");
        private Identity id_Microsoft_Windows_Deployment = new Identity("Microsoft-Windows-Deployment", "31bf3856ad364e35", Version.Parse("1.0"), "amd64", "neutral", "nonSxS");
        private Cpi cpiInstance = Cpi.Instance;// must use Cpi.Instance instead of Cpi.Create(), otherwise there will be some error.


        // AUDIT SYSTEM
        private void LocalAccount(LocalAccount localAccount, ConfigurationPass cfPass)
        {
            // Add local account
            Identity id = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride so1 = answerFile.SettingOverrides.Create(id, "UserAccounts/LocalAccounts/LocalAccount", cfPass, CreateOptions.Default);
            so1.Action = SettingOverride.ActionType.Add;
            if (!string.IsNullOrEmpty(localAccount.Password?.Value))
            {
                so1.SettingOverrides.Create("Password/Value", CreateOptions.Fail).Value = localAccount.Password?.Value;               
                if (image == null)
                {
                    so1.SettingOverrides.Create("Password/PlainText", CreateOptions.Fail).Value = (localAccount.Password?.PlainText).ToString();
                }
            }
            else
            {
                so1.SettingOverrides.Create("Password/Value", CreateOptions.Fail).Value = String.Empty;
                so1.SettingOverrides.Create("Password/PlainText", CreateOptions.Fail).Value = "true";
            }


            so1.SettingOverrides.Create("Description", CreateOptions.Fail).Value = localAccount.Description;
            so1.SettingOverrides.Create("DisplayName", CreateOptions.Fail).Value = localAccount.DisplayName;
            so1.SettingOverrides.Create("Group", CreateOptions.Fail).Value = localAccount.Group;
            so1.SettingOverrides.Create("Name", CreateOptions.Fail).Value = localAccount.Name;
        }

        private void AutoLogon(UnattendElement unattendElement, ConfigurationPass cfPass , bool shouldAddEmptyPw = false)
        {
            Identity id = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride so1 = answerFile.SettingOverrides.Create(id, "AutoLogon", cfPass, CreateOptions.Default);

            AutoLogon autoLogon = unattendElement.AutoLogon_AuditSystem;
            if (String.Equals(cfPass.ToString(), "oobeSystem", StringComparison.InvariantCultureIgnoreCase))
            {
                autoLogon = unattendElement.AutoLogon_OOBESystem;
            }

            so1.SettingOverrides.Create("Enabled", CreateOptions.Fail).Value = autoLogon.Enabled.ToString().ToLower();
            so1.SettingOverrides.Create("LogonCount", CreateOptions.Fail).Value = autoLogon.LogonCount.ToString();
            so1.SettingOverrides.Create("Username", CreateOptions.Fail).Value = autoLogon.Username;
            if (!string.IsNullOrEmpty(autoLogon.Password?.Value))
            {
                so1.SettingOverrides.Create("Password/Value", CreateOptions.Fail).Value = autoLogon.Password?.Value;
                if (image == null)
                {
                    so1.SettingOverrides.Create("Password/PlainText", CreateOptions.Fail).Value = (autoLogon.Password?.PlainText).ToString();
                }
            }
            else
            {
                if (shouldAddEmptyPw)
                {
                    so1.SettingOverrides.Create("Password/Value", CreateOptions.Fail).Value = String.Empty;
                    so1.SettingOverrides.Create("Password/PlainText", CreateOptions.Fail).Value = "true";
                }
            }
           
        }

        private void OobeTag(Components.OobeBehavior unattendElement, ConfigurationPass cfPass)
        {
            if (unattendElement == null)
            {
                return;
            }
            Identity id = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride so2 = answerFile.SettingOverrides.Create(id, "OOBE", cfPass, CreateOptions.Default);
            so2.SettingOverrides.Create("HideEULAPage", CreateOptions.Fail).Value = unattendElement.HideEULAPage.ToString().ToLower();
            so2.SettingOverrides.Create("HideLocalAccountScreen", CreateOptions.Fail).Value = unattendElement.HideLocalAccountScreen.ToString().ToLower();
            so2.SettingOverrides.Create("HideOEMRegistrationScreen", CreateOptions.Fail).Value = unattendElement.HideOEMRegistrationScreen.ToString().ToLower();
            so2.SettingOverrides.Create("HideOnlineAccountScreens", CreateOptions.Fail).Value = unattendElement.HideOnlineAccountScreens.ToString().ToLower();
            so2.SettingOverrides.Create("HideWirelessSetupInOOBE", CreateOptions.Fail).Value = unattendElement.HideWirelessSetupInOOBE.ToString().ToLower();
            if (Enum.IsDefined(typeof(ExpressSettings), unattendElement.ProtectYourPC))
            {
                so2.SettingOverrides.Create("ProtectYourPC", CreateOptions.Fail).Value = unattendElement.ProtectYourPC.ToString().ToLower();                
            }
        }

        private void InternationalCore(UnattendElement unattendElement, ConfigurationPass cfPass)
        {
            Identity id = image?.FindComponentIdentity("Microsoft-Windows-International-Core");
            if (id == null)
            {
                id = id_Microsoft_Windows_International_Core;
            }
            AnswerFileComponentSetting cs3 = answerFile.ComponentSettings.Create(id, cfPass, CreateOptions.Default);
            LogWrapper.Logger.Info("unattendElement.InputLocale = " + unattendElement.InputLocale);
            LogWrapper.Logger.Info("unattendElement.SystemLocale = " + unattendElement.SystemLocale);
            LogWrapper.Logger.Info("unattendElement.UserLocale = " + unattendElement.UserLocale);
            LogWrapper.Logger.Info("unattendElement.UILanguage = " + unattendElement.UILanguage);
            ApplyAnswerFileSetting(cs3, "InputLocale", CreateOptions.Fail, unattendElement.InputLocale, LanguageInfo.enUS);            
            ApplyAnswerFileSetting(cs3, "SystemLocale", CreateOptions.Fail, unattendElement.SystemLocale, LanguageInfo.enUS);
            ApplyAnswerFileSetting(cs3, "UserLocale", CreateOptions.Fail, unattendElement.UserLocale, LanguageInfo.enUS);
            ApplyAnswerFileSetting(cs3, "UILanguage", CreateOptions.Fail, unattendElement.UILanguage, LanguageInfo.enUS);
        }

        private void ApplyAnswerFileSetting(AnswerFileComponentSetting answerFile, string name, CreateOptions option, string value, string defaultValue = null)
        {
            try
            {
                answerFile.SettingOverrides.Create(name, option).Value = value;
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
                    answerFile.SettingOverrides.Create(name, CreateOptions.Default).Value = defaultValue;
                }
                LogWrapper.Logger.Error(ex.ToString());
            }
        }

        private void RunSyncCommand(Components.RunSynchronousCommand rsc, ConfigurationPass cfPass)
        {
            Identity id = image?.FindComponentIdentity("Microsoft-Windows-Deployment");
            if (id == null)
            {
                id = id_Microsoft_Windows_Deployment;
            }
            AnswerFileSettingOverride so4 = answerFile.SettingOverrides.Create(id, "RunSynchronous/RunSynchronousCommand", cfPass, CreateOptions.Default);
            so4.Action = SettingOverride.ActionType.Add;
            so4.SettingOverrides.Create("Description", CreateOptions.Fail).Value = rsc.Description;
            so4.SettingOverrides.Create("Order", CreateOptions.Fail).Value = rsc.Order.ToString();
            so4.SettingOverrides.Create("Path", CreateOptions.Fail).Value = rsc.Path;
            so4.SettingOverrides.Create("WillReboot", CreateOptions.Fail).Value = rsc.WillReboot.ToString();
        }

        private void FirstLogonCommands(SynchronousCommand sc, ConfigurationPass cfPass)
        {
            Identity id = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride so1 = answerFile.SettingOverrides.Create(id, "FirstLogonCommands/SynchronousCommand", cfPass, CreateOptions.Default);

            so1.Action = SettingOverride.ActionType.Add;
            so1.SettingOverrides.Create("CommandLine", CreateOptions.Fail).Value = sc.CommandLine;
            so1.SettingOverrides.Create("Description", CreateOptions.Fail).Value = sc.Description;
            so1.SettingOverrides.Create("Order", CreateOptions.Fail).Value = sc.Order.ToString();
        }

        private void LogonCommands(AsynchronousCommand asc, ConfigurationPass cfPass)
        {
            Identity id = image?.FindComponentIdentity("Microsoft-Windows-Shell-Setup");
            if (id == null)
            {
                id = id_Microsoft_Windows_Shell_Setup;
            }
            AnswerFileSettingOverride so1 = answerFile.SettingOverrides.Create(id, "LogonCommands/AsynchronousCommand",
                        cfPass, CreateOptions.Default);

            so1.Action = SettingOverride.ActionType.Add;
            so1.SettingOverrides.Create("CommandLine", CreateOptions.Fail).Value = asc.CommandLine;
            so1.SettingOverrides.Create("Description", CreateOptions.Fail).Value = asc.Description;
            so1.SettingOverrides.Create("Order", CreateOptions.Fail).Value = asc.Order.ToString();
        }

        void answerFile_ConfirmOverwriteXml(object sender, MergeXmlEventArgs e)
        {
            e.ConfirmationResult = ConfirmOverwriteResult.Merge;
        }

        private bool RemoveNode(string UnattendFile, string NodeXpath)
        {
            try
            {
                XDocument myXml = XDocument.Load(UnattendFile);
                string defaultNameSpace = myXml?.Root?.GetDefaultNamespace()?.ToString();
                
                //very important: use "defaultNS" variable to indicate the default namespace "urn:schemas-microsoft-com:unattend" for xpath.
                //If you do not add default namespace, system will return null by using the plain xpath.
                var myXmlNamespaceManager = new XmlNamespaceManager(myXml?.CreateNavigator()?.NameTable);
                myXmlNamespaceManager.AddNamespace("defaultNS", string.IsNullOrEmpty(defaultNameSpace) ? "urn:schemas-microsoft-com:unattend" : defaultNameSpace);
                myXml?.XPathSelectElement(XPathHelper.ParseToXElement(NodeXpath, "defaultNS"), myXmlNamespaceManager)?.Remove();
                myXml?.Save(UnattendFile);
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error(String.Format("RemoveNode: {0}, Error Message: {1}", NodeXpath, ex.Message));
                return false;
            }
            return true;
        }



        public static void ChangeEncryptFlag(string UnattendFile)
        {
            if(string.IsNullOrEmpty(UnattendFile))
            {
                return;
            }

            try
            {
                var xDoc = XDocument.Load(UnattendFile);
                var xRoot = xDoc.Root;
                var xNs = xRoot.GetDefaultNamespace();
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
