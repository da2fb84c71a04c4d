using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnattendUtils.Components
{
    /// <summary>
    /// Specify an administrative account, network credentials, and user accounts
    /// </summary>
    public class AccountPassword
    {
        /// <summary>
        /// Gets or sets the Password value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the PlainText value.
        /// </summary>
        public bool PlainText { get; set; }
    }

    /// <summary>
    /// Contains local account information.
    /// </summary>
    public class LocalAccount
    {
        /// <summary>
        /// Gets or sets the Action value.
        /// The value is "add".
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets the Description value.
        /// The account description is case-sensitive and is limited to a 
        /// maximum of 48 characters.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the DisplayName value.
        /// The administrator can use the display name to create an 
        /// environment-specific name for the user account. If no value is specified for 
        /// the DisplayName, the Name element is used to specify the user name.
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Group value.
        /// </summary>
        public string Group { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Name value.
        /// The name of the user account.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the LocalAccountPassword value.
        /// </summary>
        public AccountPassword Password { get; set; }
    }

    /// <summary>
    /// Specifies local accounts that are created on the computer.
    /// </summary>
    public class LocalAccounts
    {
        /// <summary>
        /// Gets or sets the LocalAccount value.
        /// </summary>
        [XmlElement("LocalAccount")]
        public List<LocalAccount> LocalAccountInfos { get; set; }
    }

    /// <summary>
    /// The DomainAccount element contains the user name of the domain user or group.
    /// </summary>
    public class DomainAccount
    {
        /// <summary>
        /// Gets or sets the Action value.
        /// The value is "add".
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets the Name value.
        /// This is the name of the domain user or group that is added to the local 
        /// Administrator group on the computer. The user name can be of 
        /// any length, but the name of the Administrator group on the computer 
        /// cannot be more than 20 characters.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Group value.
        /// Every domain user is a member of the Domain User group on 
        /// the Active Directory domain controller. 
        /// The elements defined only if the group is different from the Administrators group.
        /// [<DomainAccounts>
        ///     <DomainAccountList>
        ///         <DomainAccount wcm:action="add">
        ///             <Name>SubGroup_Administrator</Name> 
        ///             <Group>Domain Users</Group> 
        ///         </DomainAccount>
        ///     </DomainAccountList>
        /// </DomainAccounts>]
        /// </summary>
        public string Group { get; set; }
    }

    /// <summary>
    /// DomainAccountList provides the properties to specify a Domain Account.
    /// </summary>
    public class DomainAccountList
    {
        /// <summary>
        /// Gets or sets Action value.
        /// The value is "add".
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets the DomainAccount value.
        /// </summary>
        [XmlElement("DomainAccount")]
        public List<DomainAccount> DomainAccount { get; set; }

        /// <summary>
        /// Gets or sets the Domain value.
        /// [<DomainAccounts>
        ///     <DomainAccountList>
        ///         <Domain>Fabrikam</Domain>
        ///         ......
        ///     </DomainAccountList>
        /// </DomainAccounts>]
        /// The Active Directory domain to which the user or 
        /// group account belongs.
        /// </summary>
        public string Domain { get; set; }
    }

    /// <summary>
    /// Contains domain account information
    /// </summary>
    public class DomainAccounts
    {
        /// <summary>
        /// Gets or sets the DomainAccountList value.
        /// </summary>
        [XmlElement("DomainAccountList")]
        public List<DomainAccountList> DomainAccountList { get; set; }
    }

    /// <summary>
    /// Indicates the user accounts on the computer.
    /// </summary>
    public class UserAccounts
    {
        /// <summary>
        /// Gets or sets the local account information for a user account on the computer.
        /// </summary>
        public LocalAccounts LocalAccounts { get; set; }

        /// <summary>
        /// Gets or sets the DomainAccounts value.
        /// </summary>
        public DomainAccounts DomainAccounts { get; set; }

        /// <summary>
        /// Gets or sets the LocalAdministratorPassword value.
        /// </summary>
        public AccountPassword AdministratorPassword { get; set; }
    }
}
