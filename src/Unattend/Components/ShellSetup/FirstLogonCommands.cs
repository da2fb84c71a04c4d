using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnattendUtils.Components
{
    /// <summary>
    /// Provides a command to execute. The command can be run when user logs on interactively.
    /// No value
    /// No Required
    /// </summary>
    public class SynchronousCommand : IPropertyValue
    {
        /// <summary>
        /// Indicates the next action.
        /// value: add/update/remove.
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        /// <summary>
        /// Specifies the command and any arguments to execute. 
        /// The maximum length of Path is 1024 characters.
        /// </summary>
        public string CommandLine { get; set; }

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
        /// Indicates whether the command requires user input to continue. 
        /// </summary>
        public bool RequiresUserInput { get; set; }

        /// <summary>
        /// Commands are matched by Description alone, ignoring case under the current culture.
        /// CommandLine and Order are not compared, so two commands with the same description count
        /// as equal.
        /// </summary>
        public bool IsEqual(string value)
        {
            return Common.Equal(Description, value, StringComparison.CurrentCultureIgnoreCase, true);
        }
    }

    /// <summary>
    /// Describes one or more commands to run when a user logs on.
    /// NONE
    /// Required
    /// </summary>
    public class FirstLogonCommands
    {
        /// <summary>
        /// Configures the computer to run one or more commands interactively when 
        /// a user account logs on to the computer. Each SynchronousCommand element 
        /// defines one command.
        /// No value
        /// Required
        /// </summary>
        [XmlElement("SynchronousCommand")]
        public List<SynchronousCommand> SynchronousCommands { get; set; }
    }

    /// <summary>
    /// Provides a command to execute. 
    /// The command can be run as the SYSTEM account or as a different account.
    /// No value
    /// No Required
    /// </summary>
    public class AsynchronousCommand : IPropertyValue
    {
        /// <summary>
        /// Indicates the next action.
        /// value: add/update/remove.
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        /// <summary>
        /// Specifies the command and any arguments to execute. 
        /// The maximum length of Path is 1024 characters.
        /// </summary>
        public string CommandLine { get; set; }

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
        /// Indicates whether the command requires user input to continue. 
        /// </summary>
        public bool RequiresUserInput { get; set; }

        /// <summary>
        /// Matched by Description alone, ignoring case under the current culture, as for
        /// SynchronousCommand.
        /// </summary>
        public bool IsEqual(string value)
        {
            return Common.Equal(Description, value, StringComparison.CurrentCultureIgnoreCase, true);
        }
    }

    /// <summary>
    /// Describes one or more commands to run when a user logs on.
    /// NONE
    /// Required
    /// </summary>
    public class LogonCommands
    {
        /// <summary>
        /// Configures the computer to run one or more commands when the desktop background 
        /// and taskbar for the user is started. Each AsynchronousCommand element defines 
        /// one command.
        /// No value
        /// Required
        /// </summary>
        [XmlElement("AsynchronousCommand")]
        public List<AsynchronousCommand> AsynchronousCommands { get; set; }
    }
}
