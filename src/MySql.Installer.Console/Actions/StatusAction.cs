/*
 * Prints each installed product for the configured license, with its architecture, install date
 * and, when known, install location. After option parsing and help, DoAction reports when no
 * products are installed at all; that check counts every installed package, while the listing
 * keeps only packages whose License equals InstallerConfiguration.License.
 */
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Product;
using MySql.Installer.Console.Enums;
using System.Linq;

namespace MySql.Installer.Console.Actions
{
  public class StatusAction : BaseAction
  {
    public StatusAction()
    {
      Action = "Status";
      Keywords = new[] { "--status", "status" };
      CommandHelp = "Status    - Shows the status of all installed products.";

      HelpMessage = MySql.Installer.Console.Properties.Resources.Status_Help;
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

      if (ProductManager.InstalledPackages.Count == 0)
      {
        System.Console.WriteLine(Properties.Resources.NoProductsInstalled);
        return ResultCode.Success;
      }

      // The heading names the configured license in lower case.
      System.Console.WriteLine(Properties.Resources.YourCurrentlyInstalledProductsAre, InstallerConfiguration.License.ToString().ToLower());
      System.Console.WriteLine();
      var packages = ProductManager.InstalledPackages.Where(package => package.License == InstallerConfiguration.License).ToList();
      foreach (var package in packages)
      {
        System.Console.WriteLine(package.NameWithVersion);
        System.Console.WriteLine("\t Architecture={0}", package.Architecture);
        System.Console.WriteLine("\t Installed On {0}", package.InstallDate.ToShortDateString());
        // The location line is left out when the controller has no install directory.
        if (!string.IsNullOrEmpty(package.Controller.InstallDirectory))
          System.Console.WriteLine("\t Install Location: {0}", package.Controller.InstallDirectory);
        System.Console.WriteLine();
      }

      return ResultCode.Success;
    }
  }
}
