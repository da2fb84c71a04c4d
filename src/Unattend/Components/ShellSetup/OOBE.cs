namespace UnattendUtils.Components
{
    /// <summary>
    /// Settings used when the computer runs in a virtual machine.
    /// </summary>
    public class VMMode
    {
        /// <summary>
        /// In the Automated VM capture process, user profiles are deleted. 
        /// This setting allows you to retain those user profiles.
        /// </summary>
        public bool SkipAdministratorProfileRemoval { get; set; } = true;

        /// <summary>
        /// Gets or sets the SkipNotifyUILanguageChange value.
        /// </summary>
        public bool SkipNotifyUILanguageChange { get; set; } = true;

        /// <summary>
        /// Gets or sets the SkipWinREInitialization value.
        /// </summary>
        public bool SkipWinREInitialization { get; set; } = true;
    }

    /// <summary>
    /// Express settings mode used in the Out-Of-Box Experience (OOBE).
    /// </summary>
    public enum ExpressSettings
    {
        /// <summary>
        /// On1 is the same as value 1.
        /// Enable suggested express settings if your organization has determined
        /// that they are appropriate to the use and environment of the computer.
        /// Suggested express settings include location settings and communications settings.
        /// The end user can override elements of the selected set of express settings.
        /// </summary>
        On1 = 1,

        /// <summary>
        /// On2 is the same as value 2.
        /// </summary>
        On2 = 2,

        /// <summary>
        /// Disable express settings mode.
        /// </summary>
        Off = 3
    }

    /// <summary>
    /// Network location of the computer.
    /// </summary>
    public enum NtLocation
    {
        /// <summary>
        /// Home is 0, so a NtLocation field that is never set reads as Home.
        /// </summary>
        Home = 0,
        Work = 1,
        Other = 2
    }

    /// <summary>
    /// Specify Out of Box Experience (OOBE) behavior when the computer starts for the first time.
    /// </summary>
    public class OobeBehavior
    {
        /// <summary>
        /// Gets or sets whether to hide EULA screen.
        /// </summary>
        public bool HideEULAPage { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to hide local account screen.
        /// </summary>
        public bool HideLocalAccountScreen { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to hide OEM registration screen.
        /// </summary>
        public bool HideOEMRegistrationScreen { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to hide online account screen.
        /// </summary>
        public bool HideOnlineAccountScreens { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to hide wireless setup in OOBE.
        /// </summary>
        public bool HideWirelessSetupInOOBE { get; set; } = true;

        /// <summary>
        /// Gets or sets the ProtectYourPC value between 1 and 3.
        /// </summary>
        public int ProtectYourPC { get; set; } = 3;
    }

    /// <summary>
    /// Specify to enable automatic logon for the specified user account. 
    /// When automatic logon is enabled, the user is logged on each time 
    /// that the system is restarted.
    /// </summary>
    public class AutoLogon
    {
        /// <summary>
        /// Gets or sets value to enable automatic logon.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Gets or sets value to specify how many times to enable automatic logon.
        /// </summary>
        public int LogonCount { get; set; } = 1;

        /// <summary>
        /// Gets or sets the password of the user account.
        /// </summary>
        public AccountPassword Password { get; set; }

        /// <summary>
        /// Gets or sets the name of the user account.
        /// </summary>
        public string Username { get; set; }
    }
}
