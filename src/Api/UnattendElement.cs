/*
 * Carries the inputs for UnattendApi.CreateAnswerFile: template and catalog paths, accounts,
 * per-pass autologon, OOBE behavior, command lists and locale strings. Command lists start empty,
 * so the loops over them need no null check. When LocalAccountList, either AutoLogon or
 * OobeBehavior is left null, its section is skipped.
 */
using System.Collections.Generic;
using UnattendUtils.Components;

namespace UnattendUtils
{
    public class UnattendElement
    {
        public List<LocalAccount> LocalAccountList { get; set; }

        public OobeBehavior OobeBehavior { get; set; }

        public AutoLogon AutoLogon_AuditSystem { get; set; }
        public AutoLogon AutoLogon_OOBESystem { get; set; }
        public List<SynchronousCommand> FirstLogonCommands { get; set; } = new List<SynchronousCommand>();

        public List<AsynchronousCommand> LogonCommands { get; set; } = new List<AsynchronousCommand>();

        public string SystemLocale { get; set; }

        public string UILanguage { get; set; }

        public string UserLocale { get; set; }
        public string InputLocale { get; set; }


        public List<RunSynchronousCommand> RunSynchronousCommandList { get; set; } = new List<RunSynchronousCommand>();

        public Reseal Reseal { get; set; }



        /// <summary>
        /// When this path does not exist, the answer file is opened without a catalog.
        /// </summary>
        public string ImageCatalogFile { get; set; }

        public string TemplateUnattendFile { get; set; }
    }
}
