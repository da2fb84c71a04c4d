using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnattendUtils.Components
{
    /// <summary>
    /// Components for Microsoft-Windows-Deployment component.
    /// </summary>
    public class DeploymentComponent : ComponentBase 
    {
        /// <summary>
        /// Gets or sets AuditComputerName.
        /// AuditComputerName allows administrators to specify a computer name 
        /// to identify the computer in the network.
        /// </summary>
        public AuditComputerName AuditComputerName { get; set; }

        /// <summary>
        /// Gets or sets DuplicatorDescription.
        /// DuplicatorDescription is used for duplicating disk images.
        /// </summary>
        public string DuplicatorDescription { get; set; }

        /// <summary>
        /// Gets or sets ExtendOSPartition.
        /// ExtendOSPartition extends the partition of the operating system 
        /// and must be used with the Resize component of Microsoft-Windows-ImageBurn.
        /// </summary>
        public ExtendOSPartition ExtendOSPartition { get; set; }

        /// <summary>
        /// Gets or sets Reseal.
        /// Reseal configures the state of the computer when the computer next starts.
        /// </summary>
        public Reseal Reseal { get; set; }

        /// <summary>
        /// Gets or sets Generalize.
        /// Generalize configures the state of the computer when the computer next starts.
        /// </summary>
        public Generalize Generalize { get; set; }

        /// <summary>
        /// Gets or sets RunAsynchronous.
        /// RunAsynchronous specifies a list of one or more commands that run. 
        /// The commands run simultaneously, and the order in which they run is indeterminate.
        /// </summary>
        public RunAsynchronous RunAsynchronous { get; set; }

        /// <summary>
        /// Gets or sets RunSynchronous.
        /// RunSynchronous specifies a list of one or more commands that run in order and synchronously.
        /// </summary>
        public RunSynchronous RunSynchronous { get; set; }

        public override ComponentType GetComponentType()
        {
            return ComponentType.Deployment;
        }
                
        /// <summary>
        /// Combines the base attributes of component with a node that inputType says how to read.
        /// It returns null for a null component. For a null node it returns component itself, or
        /// null if component is not a DeploymentComponent.
        /// </summary>
        public DeploymentComponent GetComponent(ComponentBase component, ResealMode resealMode, NodeType inputType, object node)
        {
            if (component == null)
            {
                return null;
            }

            if (node == null)
            {
                return component as DeploymentComponent;
            }

            DeploymentComponent deploymentComponent = null;
            switch (inputType)
            {
                // A Deployment node is updated in place and returned; no copy is made. A node of
                // another class gives null.
                case NodeType.Deployment:
                    deploymentComponent = node as DeploymentComponent;
                    if (deploymentComponent != null)
                    {
                        deploymentComponent.SetComponentBase(component);
                    }
                    break;
                // The 'as' casts give null when node is not of the expected class. A component is
                // still built in that case, with that member left null.
                case NodeType.Reseal:
                    deploymentComponent = GetComponent(component, resealMode, node as Reseal);
                    break;
                case NodeType.RunSynchronous:
                    deploymentComponent = GetComponent(component, resealMode, node as RunSynchronous);
                    break;
                // Any other node type returns null.
                default:
                    LogWrapper.Logger.Warn("");
                    break;
            }
            return deploymentComponent;
        }

        /// <summary>
        /// Builds a new component whose Reseal is the given node. resealMode plays no part here.
        /// </summary>
        private DeploymentComponent GetComponent(ComponentBase component, ResealMode resealMode, Reseal reseal)
        {
            return new DeploymentComponent
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.Deployment,

                Reseal = reseal
            };
        }

        /// <summary>
        /// Builds a new component holding the commands plus a Reseal made from resealMode, with
        /// ForceShutdownNow set to false.
        /// </summary>
        private DeploymentComponent GetComponent(ComponentBase component, ResealMode resealMode, RunSynchronous runSync)
        {

            return new DeploymentComponent
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.Deployment,

                Reseal = new Reseal
                {
                    Mode = resealMode,
                    ForceShutdownNow = false,
                },
                RunSynchronous = runSync
            };
        }

    }

    /// <summary>
    /// Without explicit values, Audit is 0 and OOBE is 1, so an unset Mode is Audit.
    /// </summary>
    public enum ResealMode
    {
        [XmlEnum(Name = "Audit")]
        Audit,

        [XmlEnum(Name = "OOBE")]
        OOBE
    }

    /// <summary>
    /// Form factor of the device.
    /// </summary>
    public enum DeviceForm
    {
        Unknown = 0,
        Phone = 1,
        Tablet = 2,
        Desktop = 3,
        Notebook = 4,
        Convertible = 5
    }

    /// <summary>
    /// Allows administrators to specify a computer name to identify the computer in the network.
    /// </summary>
    public class AuditComputerName
    {
        /// <summary>
        /// Indicates if a reboot is required after the computer name is set.
        /// </summary>
        public bool MustReboot { get; set; }

        /// <summary>
        /// The name of the computer.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Configures the state of the computer when the computer next starts.
    /// </summary>
    public class Reseal
    {
        /// <summary>
        /// The state of the computer when Windows restarts.
        /// resealMode: Audit
        /// resealMode: OOBE
        /// </summary>
        public ResealMode Mode { get; set; }

        /// <summary>
        /// Forces restart/shutdown dialog to be bypassed and force either restart/shutdown.
        /// forceShutdownNow: true
        /// forceShutdownNow: false
        /// </summary>
        public bool ForceShutdownNow { get; set; }
    }

    /// <summary>
    /// Configures the state of the computer when the computer next starts.
    /// </summary>
    public class Generalize
    {
        /// <summary>
        /// The state of the computer when Windows restarts.
        /// </summary>
        public ResealMode Mode { get; set; }

        /// <summary>
        /// Forces restart/shutdown dialog to be bypassed and force 
        /// either restart/shutdown.
        /// forceShutdownNow: true
        /// forceShutdownNow: false
        /// </summary>
        public bool ForceShutdownNow { get; set; }
    }

    /// <summary>
    /// Extends the primary partition to its maximum possible size.
    /// </summary>
    public class ExtendOSPartition
    {
        /// <summary>
        /// value="true" indicates that the primary partition of the 
        /// computer hard drive is expanded to use all available disk space.
        /// value="false"
        /// </summary>
        public bool Extend { get; set; }

        /// <summary>
        /// The primary partition of the computer hard drive is 
        /// expanded to the new size that you specify. The size 
        /// must be between 1 and 2147483647 megabytes (MB).
        /// <Size>900</Size>
        /// </summary>
        public uint Size { get; set; }
    }

    public class Credentials
    {
        /// <summary>
        /// Gets or sets the name of the domain in which the Username account is a member. The domain name must be the NetBIOS name.
        /// </summary>
        public string Domain { get; set; }
        /// <summary>
        /// Gets or sets the password of the account.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Gets or sets the account Username. The user name can include a backslash (\) and the domain name.
        /// </summary>
        public string Username { get; set; }
    }

    /// <summary>
    /// Provides a command to execute. The command can be run a system or user account.
    /// No value
    /// No Required
    /// </summary>
    public class RunAsynchronousCommand
    {
        /// <summary>
        /// To run the command as an account other than the system account, 
        /// specify the credentials of the account.
        /// </summary>
        public Credentials Credentials { get; set; }

        /// <summary>
        /// Describes the command. This description appears in Windows Setup log files.
        /// string
        /// No Required
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The order of the command.
        /// int
        /// Required
        /// </summary>
        public uint Order { get; set; }

        /// <summary>
        /// Specifies the command and any arguments to run. 
        /// The maximum length of Path is 1024 characters.
        /// No
        /// Required
        /// </summary>
        public string Path { get; set; }
    }

    /// <summary>
    /// Describes one or more commands to run in parallel. The commands are 
    /// defined in one or more RunAsynchronousCommand configuration passes.
    /// NONE
    /// Required
    /// </summary>
    public class RunAsynchronous
    {
        /// <summary>
        /// Gets or sets the commands to run asynchronously.
        /// </summary>
        [XmlElement("RunAsynchronousCommand")]
        public RunAsynchronousCommand[] RunAsynchronousCommands { get; set; }
    }

    /// <summary>
    /// Never is 0, so a new command that does not set WillReboot gets Never.
    /// </summary>
    public enum WillReboot
    {
        /// <summary>
        /// Does not restart Windows after the command is run. This property is the default.
        /// </summary>
        Never,

        /// <summary>
        /// Restarts Windows after the command runs, regardless of whether the command requires a restart.
        /// </summary>
        Always,

        /// <summary>
        /// Restarts Windows only if the command requires a restart, such as after an installation.
        /// </summary>
        OnRequest
    }

    /// <summary>
    /// Describes one command to run in serial by the technician computer. The commands are 
    /// defined in one or more RunSynchronousCommand settings.
    /// NONE
    /// Required
    /// </summary>
    public class RunSynchronousCommand : IPropertyValue
    {
        /// <summary>
        /// Indicates the next action.
        /// value: add/update/remove.
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; } = "add";

        /// <summary>
        /// To run the command as an account other than the system account, 
        /// specify the credentials of the account.
        /// </summary>
        public Credentials Credentials { get; set; }

        /// <summary>
        /// Describes the command. This description appears in Windows Setup log files.
        /// string
        /// No Required
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The order of the command.
        /// int
        /// Required
        /// </summary>
        public uint Order { get; set; }

        /// <summary>
        /// Specifies the command and any arguments to run. 
        /// The maximum length of Path is 1024 characters.
        /// No
        /// Required
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Specifies when Windows restarts after running the command. 
        /// You must specify this element for RunSynchronousCommands that 
        /// are defined in the oobeSystem configuration pass.
        /// Always
        /// OnRequest
        /// Never (This is the default setting.)
        /// </summary>
        public WillReboot WillReboot { get; set; }

        /// <summary>
        /// Commands are matched by Description alone, ignoring case under the current culture.
        /// Order and Path play no part.
        /// </summary>
        public bool IsEqual(string value)
        {
            return Common.Equal(Description, value, StringComparison.CurrentCultureIgnoreCase, true);
        }
    }

    /// <summary>
    /// Describes one or more commands to run in serial by the technician computer. The commands are 
    /// defined in one or more RunSynchronousCommand settings.
    /// NONE
    /// Required
    /// </summary>
    public class RunSynchronous
    {
        /// <summary>
        /// Gets or sets the commands to run synchronously.
        /// </summary>
        [XmlElement("RunSynchronousCommand")]
        public List<RunSynchronousCommand> RunSynchronousCommands { get; set; }
    }
}
