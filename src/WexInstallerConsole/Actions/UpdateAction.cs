/*
 * Downloads a fresh product catalog, then lists the installed products that have upgrades
 * available. DoAction starts the asynchronous update and blocks on a ManualResetEvent until
 * UpdateDone signals it. The connect and download handlers only report progress. The result is
 * Error whenever the updater reports failure.
 */
using System;
using System.Threading;
using System.Text;
using WexInstaller.Core;
using WexInstaller.Core.Classes;

namespace WexInstallerConsole.Actions
{
    public class UpdateAction : BaseAction
    {
        ManualResetEvent resetEvent = new ManualResetEvent(false);

        public UpdateAction()
        {
            Keywords = new string[] { "update" };
            CommandHelp = "Update    - Update the current product catalog.";
        }

        public override ResultCode DoAction()
        {
            ManifestUpdater updater = new ManifestUpdater(true, false, true);
            updater.ConnectDone += ConnectDone;
            updater.DownloadDone += DownloadDone;
            updater.UpdateDone += UpdateDone;
            updater.UpdateAsync();
            // Waits for UpdateDone, which sets the event after saving the configuration when the
            // update succeeded.
            resetEvent.WaitOne();
            StringBuilder sb = new StringBuilder();
            foreach (Package p in ProductManager.InstalledPackages)
            {
                // Packages without upgrades are skipped. The header is printed only when at least
                // one name was collected.
                if (p.AvailableUpgrades.Count == 0)
                    continue;
                sb.AppendLine(p.NameWithVersion);
            }
            if (sb.Length > 0)
            {
                Console.WriteLine("");
                Console.WriteLine("The following products have upgrades available");
                Console.Write(sb.ToString());
            }
            return updater.Failed ? ResultCode.Error : ResultCode.Success;
        }

        void UpdateDone(object sender, EventArgs e)
        {
            Console.WriteLine("Update done");
            // The configuration is saved only after a successful update.
            if (!(sender as ManifestUpdater).Failed)
                InstallerConfiguration.Save();
            resetEvent.Set();
        }

        void DownloadDone(object sender, EventArgs e)
        {
            ManifestUpdater updater = sender as ManifestUpdater;
            // On failure the updater's Message is shown in place of the success line.
            if (updater.Failed)
            {
                Console.WriteLine("Catalog download has failed with message: " + updater.Message);
                return;
            }
            Console.WriteLine("Catalog download completed successfully");
        }

        void ConnectDone(object sender, EventArgs e)
        {
            if ((sender as ManifestUpdater).Failed)
            {
                Console.WriteLine("Unable to connect to remote host.  Catalog download has failed.");
                return;
            }
            Console.WriteLine("Connected to remote catalog host");
        }

        public override void ShowHelp()
        {
            Console.WriteLine("Update will attempt to download the latest product catalog.  If successful, " + 
                "this catalog will be applied the next time either this application or the installer GUI is run.");
        }
    }
}
