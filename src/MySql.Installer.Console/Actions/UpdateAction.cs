/*
 * Refreshes the product catalog and then lists installed products that have upgrades available.
 * DoAction starts an asynchronous ManifestUpdater and blocks on a ManualResetEvent while the three
 * handlers report connection, download and update progress. UpdateDone signals the event whether
 * or not the update failed, which lets DoAction continue. The returned result reflects only the
 * updater's Failed flag.
 */
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Package;
using MySql.Installer.Core.Product;
using MySql.Installer.Console.Enums;
using MySql.Installer.Core.Properties;
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace MySql.Installer.Console.Actions
{
  public class UpdateAction : BaseAction
  {
    /// <summary>
    /// Created unsignalled so that the first WaitOne blocks until UpdateDone sets it.
    /// </summary>
    private ManualResetEvent _resetEvent;

    public UpdateAction()
    {
      Action = "Update";
      _resetEvent = new ManualResetEvent(false);
      Keywords = new[] { "--update", "update" };
      CommandHelp = "Update    - Updates the current product catalog.";

      HelpMessage = MySql.Installer.Console.Properties.Resources.Update_Help;
    }

    public override ResultCode DoAction()
    {
      if (!ParseOptions())
      {
        return Result;
      }

      if (_help.IsPresent)
      {
        ShowHelp();
        return ResultCode.Success;
      }

      // Offline mode skips the update entirely and still reports success.
      if (InstallerConfiguration.Settings.OfflineMode)
      {
        System.Console.WriteLine(Resources.OfflineModeEnabled);
        return ResultCode.Success;
      }

      var updater = new ManifestUpdater(true, false, true);
      updater.ConnectDone += ConnectDone;
      updater.DownloadDone += DownloadDone;
      updater.UpdateDone += UpdateDone;
      updater.UpdateAsync();
      //wait for the catalog update to complete before moving on to the upgrades check
      _resetEvent.WaitOne();

      StringBuilder sb = new StringBuilder();
      // Runs after the wait, once the update has finished; packages with an empty
      // AvailableUpgrades list are left out, and nothing is printed when none remain.
      foreach (Package package in ProductManager.InstalledPackages.Where(package => package.AvailableUpgrades.Count > 0))
      {
        sb.AppendLine(package.NameWithVersion);
      }
      if (sb.Length > 0)
      {
        System.Console.WriteLine();
        System.Console.WriteLine(Properties.Resources.UpdateActionProductsWithUpgrades);
        System.Console.Write(sb.ToString());
      }

      return updater.Failed ? ResultCode.Error : ResultCode.Success;
    }

    private void UpdateDone(object sender, EventArgs e)
    {
      // The catalog version is printed and the configuration saved only after a successful update.
      if (!(sender as ManifestUpdater).Failed)
      {
        System.Console.WriteLine(Properties.Resources.ProductCatalogUpdated);
        System.Console.WriteLine(Properties.Resources.ProgramCatalogVersionNumber, InstallerConfiguration.GetManifestVersion(InstallerConfiguration.ManifestDirectory));
        InstallerConfiguration.Save();
      }

      // Set in every case, even on failure, so DoAction is released once this event has fired.
      _resetEvent.Set();
    }

    private void DownloadDone(object sender, EventArgs e)
    {
      // A sender that is not a ManifestUpdater gets the generic download failure message.
      ManifestUpdater updater = sender as ManifestUpdater;
      if (updater == null)
      {
        System.Console.WriteLine(Properties.Resources.UpdateActionProductCatalogDownloadFailed);
        return;
      }
      if (updater.Failed)
      {
        System.Console.WriteLine(string.Format(Properties.Resources.UpdateActionProductCatalogDownloadFailedWithMessage, updater.Message));
        return;
      }

      System.Console.WriteLine(Properties.Resources.UpdateActionProductCatalogDownloaded);
    }

    private void ConnectDone(object sender, EventArgs e)
    {
      ManifestUpdater updater = sender as ManifestUpdater;
      if (updater == null)
      {
        System.Console.WriteLine(Properties.Resources.UpdateActionRemoteHostConnectionFailed);
        return;
      }
      
      System.Console.WriteLine(updater.Failed ? Properties.Resources.UpdateActionRemoteHostConnectionFailed + " " + updater.Message : Properties.Resources.UpdateActionRemoteHostConnected);
    }
  }
}
