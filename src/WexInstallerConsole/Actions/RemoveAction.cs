/*
 * Uninstalls installed products chosen by name, or every installed product of the configured
 * license when '*' is the only argument. Each chosen package is added to PackageList and queued as
 * a Remove operation. The queue's start and finish events print progress lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WexInstaller.Core;
using WexInstaller.Core.Connector;
using WexInstaller.Core.Enums;

namespace WexInstallerConsole.Actions
{
    public class RemoveAction : PackageBasedAction
    {
        public RemoveAction()
        {
            Keywords = new string[] { "remove" };
            CommandHelp = "Remove    - Removes one or more products from your system.";
            AddSilent();
            Action = "Remove";
            RequiresElevation = true;
            HelpMessage = Properties.Resources.Remove_Help;
        }

        protected override void PrePackageSelection()
        {
            base.PrePackageSelection();
            CheckForRemoveAll();
        }

        protected override void QueueFinished(object sender, EventArgs e)
        {
            base.QueueFinished(sender, e);
            Console.WriteLine("Finished removing all selected products.");
        }

        protected override void QueueStarted(object sender, EventArgs e)
        {
            base.QueueStarted(sender, e);
            Console.WriteLine("Starting product removal ...");
        }

        protected override void TryToAddPackage(Package p, string features, List<string> extraData)
        {
            // Features and extra data are ignored, so the whole package is always removed.
            PackageList.Add(p);
            QueuePackage(p, PackageAction.Remove);
        }

        protected override string GetConfirmationHeading()
        {
            return "The following products will be uninstalled.";
        }

        private void CheckForRemoveAll()
        {
            if (!Arguments.Contains("*"))
                return;

            // '*' must stand alone. Mixing it with names sets Error, which stops DoAction before
            // any argument is parsed.
            if(Arguments.Count() != 1)
            {
                Console.WriteLine("Incorrect number of arguments for removing all products.");
                Result = ResultCode.Error;
                return;
            }
            // Removing '*' leaves Arguments empty, so DoAction skips GetPackageList.
            Arguments.Remove("*");

            foreach (Package package in ProductManager.InstalledPackages)
            {
                // Installed packages under a different license are not queued.
                if (package.License != InstallerConfiguration.License)
                    continue;

                PackageList.Add(package);
                QueuePackage(package, PackageAction.Remove);
            }
        }
    }
}
