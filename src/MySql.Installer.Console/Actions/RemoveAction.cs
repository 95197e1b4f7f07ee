/*
 * Implements the console remove command, which requires elevation and accepts a "keep-datadir"
 * option. Each matched package is queued for removal, or, with a lone "*" argument, every
 * installed package of the configured license. Start is overridden so nothing is downloaded. For
 * each package it settles server data directory removal, prepares the controller's remove steps
 * and calls Remove. When a controller raises PackageUninstall, the PackageManager queue starts,
 * and queue start and finish are reported on the console.
 */
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Package;
using MySql.Installer.Core.Product;
using MySql.Installer.Plugins.Server;
using MySql.Installer.Console.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Installer.Core.Enums;
using MySql.Utility.Classes;

namespace MySql.Installer.Console.Actions
{
  /// <summary>
  /// This class will handle the removal of managed MySQL products on the deployed machie.
  /// </summary>
  public class RemoveAction : PackageBasedAction
  {
    private ActionOption _keepDataDir;

    public RemoveAction()
    {
      _keepDataDir = new ActionOption("keep-datadir");
      Keywords = new[] { "--remove", "remove" };
      CommandHelp = "Remove    - Removes one or more products from your system.";
      Action = "Remove";
      RequiresElevation = true;
      HelpMessage = Resources.Remove_Help;
      Options.Add(_keepDataDir);
    }

    /// <summary>
    /// Queries the user whether they would like to remove the data directory of a server, unless the user specified an option on the command line that supersedes this action.
    /// </summary>
    /// <param name="packageNameWithVersion">Name of the package including its version.</param>
    /// <returns>Flag indicating if the user wants to remove the data directory.</returns>
    public bool ConfirmDataDirectoryRemoval(string packageNameWithVersion)
    {
      // With keep-datadir or an empty selection, the data directory is kept, while silent mode
      // removes it without asking.
      if (_keepDataDir.IsPresent || PackageList.Count == 0)
        return false;

      if (Silent.IsPresent)
        return true;

      System.Console.Write(string.Format(Resources.RemoveActionRemoveDataDirectory, packageNameWithVersion));
      // Only "y" in either case confirms, and a null read counts as no.
      return (System.Console.ReadLine() ?? string.Empty).Equals("y", StringComparison.InvariantCultureIgnoreCase);
    }

    protected override void PrePackageSelection()
    {
      base.PrePackageSelection();
      CheckForRemoveAll();
    }

    protected override void QueueFinished(object sender, EventArgs e)
    {
      base.QueueFinished(sender, e);
      System.Console.WriteLine(Resources.RemoveActionFinished);
    }

    protected override void QueueStarted(object sender, EventArgs e)
    {
      base.QueueStarted(sender, e);
      System.Console.WriteLine(Resources.RemoveActionStarting);
    }

    protected override void Start()
    {
      // An empty selection returns at once.
      if (PackageList.Count == 0)
        return;

      foreach (Package p in PackageList)
      {
        if (p.IsServer)
        {
          // Data directory removal is decided only for server packages whose controller is a
          // ServerConfigurationController.
          var serverController = p.Controller as ServerConfigurationController;
          if (serverController != null)
            serverController.RemoveDataDirectory = ConfirmDataDirectoryRemoval(p.NameWithVersion);
        }

        p.Controller.UpdateRemoveSteps();
        // The handler is subscribed before Remove is called, so a PackageUninstall raised during
        // Remove is still handled.
        p.Controller.PackageUninstall += PackageUninstall;
        p.Controller.Remove();
      }
    }

    private void PackageUninstall(object sender, EventArgs e)
    {
      UninstallProduct();
    }

    private void UninstallProduct()
    {
      // The queue starts each time any controller raises PackageUninstall.
      PackageManager.Start();
    }

    protected override void TryToAddPackage(Package package, string features, List<string> extraData)
    {
      // Removal ignores the feature string and the extra data.
      PackageList.Add(package);
      QueuePackage(package, PackageAction.Remove);
    }

    protected override string GetConfirmationHeading()
    {
      return Resources.RemoveActionRemovalsToPerform;
    }

    private void CheckForRemoveAll()
    {
      // A "*" must be the only argument.
      if (!Arguments.Contains("*"))
        return;

      if (Arguments.Count != 1)
      {
        System.Console.WriteLine(Resources.RemoveActionBadNumberOfArguments);
        // Setting Error stops DoAction before any argument is matched.
        Result = Enums.ResultCode.Error;
        return;
      }
      // "*" is removed so no argument is left to match, and DoAction then skips GetPackageList.
      Arguments.Remove("*");
      foreach (var package in ProductManager.InstalledPackages.Where(package => package.License == InstallerConfiguration.License))
      {
        PackageList.Add(package);
        QueuePackage(package, PackageAction.Remove);
      }
    }
  }
}
