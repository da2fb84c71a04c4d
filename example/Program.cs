/*
 * Generates an answer file from a template given on the command line, using a temporary copy of
 * that template. An UnattendElement filled with accounts, auto-logon, logon commands, locales and
 * a specialize command is handed to UnattendApi, which writes the file to args[1]. That file is
 * then reopened with XDocOperation so that a command is inserted first in the specialize
 * RunSynchronous list. Finally the resulting file is printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnattendUtils;
using UnattendUtils.Components;

// Usage: example <template.xml> <result.xml> [catalog.xml]
string template = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
File.Copy(args[0], template);

UnattendElement element = new UnattendElement
{
    TemplateUnattendFile = template,
    ImageCatalogFile = args.Length > 2 ? args[2] : null,
    LocalAccountList = new List<LocalAccount>
    {
        new LocalAccount { Name = "Admin", DisplayName = "Administrator", Group = "Administrators", Password = new AccountPassword { Value = "P@ssw0rd", PlainText = true } },
        new LocalAccount { Name = "Guest1", Group = "Users" }
    },
    AutoLogon_OOBESystem = new AutoLogon { Username = "Admin", Password = new AccountPassword { Value = "P@ssw0rd", PlainText = true } },
    OobeBehavior = new OobeBehavior(),
    FirstLogonCommands = { new SynchronousCommand { CommandLine = "cmd /c echo first", Description = "First logon", Order = 1 } },
    LogonCommands = { new AsynchronousCommand { CommandLine = "cmd /c echo logon", Description = "Logon", Order = 1 } },
    InputLocale = "en-US",
    SystemLocale = "en-US",
    UserLocale = "en-US",
    UILanguage = "en-US",
    RunSynchronousCommandList = { new RunSynchronousCommand { Description = "Specialize", Order = 1, Path = "cmd /c echo specialize" } }
};

// Passed by ref so that CreateAnswerFile can hand back a reason, which is printed when creation
// fails.
string errorMessage = string.Empty;
bool created = new UnattendApi().CreateAnswerFile(element, args[1], ref errorMessage);
File.Delete(template);
Console.WriteLine("CreateAnswerFile: " + (created ? "succeeded" : "failed " + errorMessage));

XDocOperation<RunSynchronous> operation = new XDocOperation<RunSynchronous>(args[1]);
// The && skips the insert when Init returns false, so inserted is then false as well. The XPath
// targets RunSynchronous in the Microsoft-Windows-Deployment component of the specialize pass.
bool inserted = operation.Init() && operation.InsertSubNodesFirst("//settings[@pass='specialize']/component[@name='Microsoft-Windows-Deployment']/RunSynchronous",
    new[] { new RunSynchronousCommand { Description = "Log System Time", Path = "cmd /c time /t" } });
Console.WriteLine("InsertSubNodesFirst: " + (inserted ? "succeeded" : "failed"));

Console.WriteLine(File.ReadAllText(args[1]));
