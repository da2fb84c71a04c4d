/*
 * Models the Shell-Setup unattend component. GetComponent turns a node of a given NodeType into a
 * full component. A node that already is a ShellSetupComponent gets the base attributes copied
 * onto it in place. An AutoLogon, OobeBehavior or UserAccounts node is wrapped in a new component
 * carrying copies of those attributes.
 */
namespace UnattendUtils.Components
{
    /// <summary>
    /// SerializerHelper maps ComponentType.ShellSetup to this class, so it is written as a
    /// "component" element.
    /// </summary>
    public class ShellSetupComponent : ComponentBase
    {
        /// <summary>
        /// Specifies automatic logon for a user account when the computer starts.
        /// </summary>
        public AutoLogon AutoLogon { get; set; }

        /// <summary>
        /// Specifies the Out of Box Experience (OOBE) behavior when the computer starts for the first time.
        /// </summary>
        public OobeBehavior OOBE { get; set; }

        /// <summary>
        /// Specifies local and domain accounts that are created on the computer.
        /// </summary>
        public UserAccounts UserAccounts { get; set; }

        /// <summary>
        /// SetComponentBase calls this override, so a reused node always ends up marked as
        /// ShellSetup.
        /// </summary>
        public override ComponentType GetComponentType()
        {
            return ComponentType.ShellSetup;
        }

        /// <summary>
        /// This method reads no state of the instance it is called on, so any instance can serve as
        /// the caller.
        /// </summary>
        public ShellSetupComponent GetComponent(ComponentBase component, NodeType inputType, object node)
        {
            if (component == null)
            {
                // A missing component returns null, whatever the node is.
                return null;
            }

            if (node == null)
            {
                // With no node, the component is returned as-is; if it is not a
                // ShellSetupComponent, the cast gives null.
                return component as ShellSetupComponent;
            }

            ShellSetupComponent shellSetupComponent = null;
            switch (inputType)
            {
                case NodeType.ShellSetup:
                    shellSetupComponent = node as ShellSetupComponent;
                    if (shellSetupComponent != null)
                    {
                        // The node itself is mutated and returned: its four base attributes are
                        // overwritten from component, even with nulls.
                        shellSetupComponent.SetComponentBase(component);
                    }
                    break;
                case NodeType.AutoLogon:
                    // If node is not actually an AutoLogon, the cast gives null, and the new
                    // component is still built with no AutoLogon.
                    shellSetupComponent = GetComponent(component, node as AutoLogon);
                    break;
                case NodeType.OOBE:
                    shellSetupComponent = GetComponent(component, node as OobeBehavior);
                    break;
                case NodeType.UserAccounts:
                    shellSetupComponent = GetComponent(component, node as UserAccounts);
                    break;
                // Any other NodeType returns null.
                default:
                    break;
            }
            return shellSetupComponent;
        }

        private ShellSetupComponent GetComponent(ComponentBase component, UserAccounts userAccounts)
        {
            // Each wrapper copies the same four attributes and sets ComponentType explicitly,
            // because it does not go through SetComponentBase.
            return new ShellSetupComponent
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.ShellSetup,

                UserAccounts = userAccounts
            };
        }

        private ShellSetupComponent GetComponent(ComponentBase component, AutoLogon autoLogon)
        {
            return new ShellSetupComponent
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.ShellSetup,

                AutoLogon = autoLogon
            };
        }

        private ShellSetupComponent GetComponent(ComponentBase component, OobeBehavior oobe)
        {
            return new ShellSetupComponent
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.ShellSetup,

                OOBE = oobe
            };
        }
    }
}
