/*
 * Upgrades installed products by pairing each selected package with one of its available upgrades
 * and queuing that upgrade. The overrides plug into PackageBasedAction: PrePackageSelection
 * expands a lone '*' argument into every installed package, TryToAddPackage picks the upgrade
 * target and links the two packages, and the confirmation and queue overrides add upgrade-specific
 * text. Failing to find a target sets Result to BadCommandLine unless the continue-on-error option
 * is present.
 */
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Package;
using MySql.Installer.Core.Product;
using MySql.Installer.Console.Enums;
using MySql.Utility.Classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySql.Installer.Console.Actions
{
  public class UpgradeAction : PackageBasedAction
  {
    public UpgradeAction()
      : base()
    {
      Keywords = new[] { "--upgrade", "upgrade" };
      CommandHelp = "Upgrade   - Upgrades one or more of your installed programs.";
      AddMosOptions();
      CanSpecifyFeatures = false;
      Action = "Upgrade";
      HelpMessage = MySql.Installer.Console.Properties.Resources.Upgrade_Help;
    }

    protected override void PrePackageSelection()
    {
      base.PrePackageSelection();
      CheckForUpgradeAll();
    }

    protected override void TryToAddPackage(Package package, string target, List<string> extraData)
    {
      // A package with no target string cannot be upgraded; this is a command-line error unless
      // continue-on-error is present.
      if (String.IsNullOrEmpty(target))
      {
        System.Console.WriteLine(Properties.Resources.UpgradeActionPackageWithNoValidTarget, package.NameWithVersion);
        if (!ContinueOnError.IsPresent)
          Result = ResultCode.BadCommandLine;
        return;
      }
      else
      {
        // A package without any upgrades is only reported and never sets an error result, so the
        // '*' expansion passes over up-to-date products.
        if (package.AvailableUpgrades.Count == 0)
        {
          System.Console.WriteLine(Properties.Resources.UpgradeActionPackageWithNoTargets, package.NameWithVersion);
          return;
        }
        // '!' accepts any upgrade; otherwise the target only has to appear somewhere in the
        // Version, ignoring case, and the upgrade's Requirement must be absent or met. The first
        // match in AvailableUpgrades order wins, so a short target found in several versions picks
        // the earliest listed.
        var upgradeTarget = package.AvailableUpgrades.FirstOrDefault(availUpgrade => (target == "!" || availUpgrade.Version.Contains(target, StringComparison.OrdinalIgnoreCase)) && (availUpgrade.Requirement == null || availUpgrade.Requirement.IsMet()));
        if (upgradeTarget == null)
        {
          System.Console.WriteLine(Properties.Resources.UpgradeActionPackageWithNoMatchingTargets, package.NameWithVersion, target);
          if (!ContinueOnError.IsPresent)
            Result = ResultCode.BadCommandLine;
          return;
        }
        package.UpgradeTarget = upgradeTarget;
        // The link goes both ways: the installed package points at its upgrade and the upgrade
        // points back at the installed package, before the upgrade is initialised.
        upgradeTarget.UpgradeTarget = package;
        upgradeTarget.Initialize();

        // Print a warning message if there are incompatible installed server packages.
        var incompatiblePackageTuple = package.GetIncompatibleInstalledServerPackagesAndWarningMessage(false, true, PackageList);
        // The tuple may be null and its second item holds the warning text; nothing is printed
        // when that text is empty.
        if (!string.IsNullOrEmpty(incompatiblePackageTuple?.Item2))
        {
          System.Console.WriteLine(incompatiblePackageTuple.Item2);
          System.Console.WriteLine();
        }

        // Add the package to the list of packages to be upgraded and queue its upgrade target.
        PackageList.Add(package);
        // PackageList gets the installed package, while the queue gets the upgrade package with
        // the Upgrade action.
        QueuePackage(package.UpgradeTarget, PackageAction.Upgrade);
      }
    }

    protected override string GetPackageConfirmationMessage(Package p)
    {
      // Needs UpgradeTarget, set by TryToAddPackage, and shows the title with the current and
      // target versions in the form 'Title  old -> new'.
      return "    " + p.Title + "  " + p.Version + " -> " + p.UpgradeTarget.Version;
    }

    protected override string GetConfirmationHeading()
    {
      return Properties.Resources.UpgradeActionUpgradesToPerform;
    }

    protected override void QueueFinished(object sender, EventArgs e)
    {
      base.QueueFinished(sender, e);
      System.Console.WriteLine(Properties.Resources.UpgradeActionFinishedUpgradingProducts);
    }

    protected override void QueueStarted(object sender, EventArgs e)
    {
      base.QueueStarted(sender, e);
      System.Console.WriteLine(Properties.Resources.UpgradeActionStartingProductUpgrade);
    }

    private void CheckForUpgradeAll()
    {
      if (!Arguments.Contains("*"))
        return;

      // '*' must be the only argument; mixing it with product names is rejected with Error.
      if (Arguments.Count() != 1)
      {
        System.Console.WriteLine(Properties.Resources.UpgradeActionIncorrectArguments);
        Result = ResultCode.Error;
        return;
      }

      Arguments.Remove("*");
      // Each installed package is tried with '!', so the first upgrade whose requirement is met is
      // accepted for it.
      foreach (var package in ProductManager.InstalledPackages)
      {
        TryToAddPackage(package, "!", null);
      }
    }
  }
}
