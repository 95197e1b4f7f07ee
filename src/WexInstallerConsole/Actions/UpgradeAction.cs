/*
 * Upgrades installed products to newer packages, chosen by name with a version text after the
 * colon, or all at once when '*' is the only argument. For each installed package, the first
 * available upgrade that matches the target and meets its requirement is linked to it both ways
 * and queued as an Upgrade of the newer package. PackageList keeps the installed package, so the
 * confirmation shows its title and version next to the target's version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WexInstaller.Core;
using WexInstaller.Core.Connector;

namespace WexInstallerConsole.Actions
{
    public class UpgradeAction : PackageBasedAction
    {
        public UpgradeAction()
        {
            Keywords = new string[] { "upgrade" };
            CommandHelp = "Upgrade   - Upgrades one or more of your installed programs.";
            AddSilent();
            Switches.Add(Silent = new ActionSwitch("-silent", false));
            AddMOSSwitches();
            Action = "Upgrade";
            HelpMessage = Properties.Resources.Upgrade_Help;
        }

        protected override void PrePackageSelection()
        {
            base.PrePackageSelection();
            CheckForUpgradeAll();
        }

        protected override void TryToAddPackage(Package package, string target, List<string> extraData)
        {
            // An argument with no ':target' part fails the run unless -continue was given.
            if (string.IsNullOrEmpty(target))
            {
                Console.WriteLine(package.NameWithVersion + " was not given a valid upgrade target.");
                if (!ContinueOnError.IsPresent)
                    Result = ResultCode.BadCommandLine;
                return;
            }

            // Having no upgrades only prints a notice and never fails the run.
            if (package.AvailableUpgrades.Count == 0)
            {
                Console.WriteLine(package.NameWithVersion + " has no available upgrade targets");
                return;
            }
            foreach (Package p in package.AvailableUpgrades)
            {
                // '!' accepts the first upgrade in the list. Any other target must appear in the
                // upgrade's version, ignoring case; e.g. '8.0' matches '8.0.36'.
                if (target != "!" && !p.Version.ToLower().Contains(target.ToLower()))
                    continue;

                if (p.Requirement != null && !p.Requirement.IsMet())
                    continue;

                package.UpgradeTarget = p;
                // The two packages point at each other: the installed one to its upgrade, and the
                // upgrade back to the installed one. The upgrade is initialized before it is
                // queued.
                p.UpgradeTarget = package;
                p.Initialize();
                PackageList.Add(package);
                QueuePackage(package.UpgradeTarget, PackageAction.Upgrade);
                return;
            }
            // Reached only when no upgrade both matched the target and met its requirement.
            Console.WriteLine(package.NameWithVersion + ":  No upgrade targets matched " + target);
            if (!ContinueOnError.IsPresent)
                Result = ResultCode.BadCommandLine;
        }

        protected override string GetPackageConfirmationMessage(Package p)
        {
            return string.Format("    {0}  {1} -> {2}",
                p.Title, p.Version, p.UpgradeTarget.Version);
        }

        protected override string GetConfirmationHeading()
        {
            return "The following upgrades will be performed:";
        }

        protected override void QueueFinished(object sender, EventArgs e)
        {
            base.QueueFinished(sender, e);
            Console.WriteLine("Finished upgrading all selected products.");
        }

        protected override void QueueStarted(object sender, EventArgs e)
        {
            base.QueueStarted(sender, e);
            Console.WriteLine("Starting product upgrade ...");
        }

        private void CheckForUpgradeAll()
        {
            if (!Arguments.Contains("*"))
                return;

            if(Arguments.Count() != 1)
            {
                Console.WriteLine("Incorrect number of arguments for upgrading all products.");
                Result = ResultCode.Error;
                return;
            }
            Arguments.Remove("*");

            foreach (Package package in ProductManager.InstalledPackages)
            {
                // Each installed package is tried with '!', so the first suitable upgrade is
                // chosen. Packages without upgrades just print a notice.
                TryToAddPackage(package, "!", null);
            }
        }
    }
}
