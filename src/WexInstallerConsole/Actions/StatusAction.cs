/*
 * Prints each installed package of the configured license with its architecture, install date and,
 * when one is reported, its install directory.
 */
using System;
using WexInstaller.Core;

namespace WexInstallerConsole.Actions
{
    public class StatusAction : BaseAction
    {
        public StatusAction()
        {
            Keywords = new string[] { "status" };
            CommandHelp = "Status    - Shows the status of all installed products.";
            HelpMessage = "The Status command provides an quick overview of your installed products.";
        }

        public override ResultCode DoAction()
        {
            // This count covers installed packages of every license, while the loop below filters
            // by license.
            if (ProductManager.InstalledPackages.Count == 0)
            {
                Console.WriteLine(Properties.Resources.NoProductsInstalled);
                return ResultCode.Success;
            }

            Console.WriteLine(string.Format(
                Properties.Resources.YourCurrentlyInstalledProductsAre,
                InstallerConfiguration.License.ToString().ToLower()));
            Console.WriteLine("");

            foreach (Package p in ProductManager.InstalledPackages)
            {
                if (p.License != InstallerConfiguration.License) continue;

                Console.WriteLine(p.NameWithVersion);
                Console.WriteLine("\t Architecture=" + p.Architecture);
                // ToShortDateString formats the date using the current culture.
                Console.WriteLine("\t Installed On " + p.InstallDate.ToShortDateString());
                // The location line is left out when the controller reports no install directory.
                if (!string.IsNullOrEmpty(p.Controller.InstallDirectory))
                    Console.WriteLine("\t Install Location: " + p.Controller.InstallDirectory);
                Console.WriteLine("");
            }
            return ResultCode.Success;
        }
    }
}
