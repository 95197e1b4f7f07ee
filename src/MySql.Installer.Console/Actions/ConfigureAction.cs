/*
 * Implements the configure command. Each named package is added to PackageList. Its settings
 * string and extra data are parsed into value lists, and a router package is given cluster admin
 * credentials from the command line or a prompt. The package is then handed to a shared
 * Configurator. With show-settings, the packages are only listed with their available settings and
 * PackageList is emptied instead. Start asks the Configurator to configure whatever it accepted,
 * as a server configuration.
 */
using System;
using System.Collections.Generic;
using MySql.Installer.Console.Enums;
using MySql.Installer.Console.Properties;
using MySql.Installer.Core.Controllers;
using MySql.Installer.Core.Package;
using MySql.Installer.Plugins.Router;
using MySql.Installer.Plugins.Server;

namespace MySql.Installer.Console.Actions
{
  /// <summary>
  /// Handles the configure action where the product(s) specified in the configure action are looked
  /// up and if installed, the configuration for each one is initialized.
  /// </summary>
  public class ConfigureAction : PackageBasedAction
  {
    /// <summary>
    /// When present, packages are only listed with their settings and nothing is handed to the
    /// Configurator.
    /// </summary>
    private ActionOption _showSettings;
    /// <summary>
    /// Holds every package accepted in TryToAddPackage together with its value lists until Start
    /// configures them.
    /// </summary>
    private Configurator _configurator;

    public ConfigureAction()
    {
      _showSettings = new ActionOption("show-settings", new[] { "-showsettings" });
      _configurator = new Configurator();
      Keywords = new[] { "--configure", "configure" };
      CommandHelp = "Configure - Configures one or more of your installed programs.";
      Options.Add(_showSettings);
      Action = "Configure";
      HelpMessage = Resources.Configure_Help;
      RequiresElevation = true;
      // Feature selection is off here; the text TryToAddPackage receives after a package name is
      // used as configuration data instead.
      CanSpecifyFeatures = false;
    }

    /// <summary>
    /// Performs any checks on the packages after all package strings have been parsed.
    /// </summary>
    protected override void PostPackageSelection()
    {
      base.PostPackageSelection();
      // An empty list means no product matched or every one was dropped in TryToAddPackage, so
      // only a message is printed.
      if (PackageList.Count == 0)
      {
        System.Console.WriteLine(Resources.ConfigureActionNoProductsGiven);
        return;
      }

      if (_showSettings.IsPresent)
      {
        ShowControllerSettings();
      }
    }

    /// <summary>
    /// Configures the queued products.
    /// </summary>
    protected override void Start()
    {
      _configurator.ConfigureProducts(Core.Enums.ConfigurationType.ConfigureServer);
    }

    /// <summary>
    /// Prints the general settings help for each selected package, plus ServerUser settings help
    /// for server packages. It then empties PackageList so nothing is left to configure.
    /// </summary>
    private void ShowControllerSettings()
    {
      if (PackageList.Count == 0)
      {
        return;
      }

      System.Console.WriteLine(Resources.BaseActionAvailableSettingsForProducts);
      System.Console.WriteLine();
      System.Console.WriteLine();
      foreach (Core.Package.Package package in PackageList)
      {
        System.Console.WriteLine(package.NameWithVersion);
        // The controller is created on demand because the settings help comes from
        // package.Controller.Settings.
        if (package.Controller == null)
        {
          package.Initialize();
        }

        System.Console.WriteLine(Resources.ConfigureActionProductConfigSettingsMessage);
        System.Console.WriteLine(package.Controller.Settings.GenerateHelpString(null));
        System.Console.WriteLine(string.Empty);
        if (package.IsServer)
        {
          System.Console.WriteLine(Resources.ConfigureActionUserConfigSettingsMessage);
          System.Console.WriteLine(package.Controller.Settings.GenerateHelpString(typeof(ServerUser)));
          System.Console.WriteLine(string.Empty);
        }
      }

      PackageList.Clear();
    }

    protected override void TryToAddPackage(Core.Package.Package package, string configData, List<string> extraData)
    {
      // The package is added up front and removed again on each failure path below, so PackageList
      // ends up holding only packages the Configurator accepted.
      PackageList.Add(package);
      if (_showSettings.IsPresent)
      {
        return;
      }

      // configData is put in front of any extra data so GetValueListsFromString parses all of it
      // at once; for example, configData "a" with extraData ["b"] becomes ["a","b"], and a null
      // extraData becomes just ["a"].
      if (extraData == null)
      {
        extraData = new List<string>();
      }

      extraData.Insert(0, configData);
      List<ValueList> valueLists = GetValueListsFromString(package, extraData);
      // A null result means the settings could not be parsed, and the package is dropped.
      if (valueLists == null)
      {
        PackageList.Remove(package);
        return;
      }

      // determine if this is a router installation to initialize the properties required for the configuration
      RouterController router = package.Controller as RouterController;
      // Router configuration needs cluster credentials. The user may be given as
      // cluster_admin_user or cluster_user, and the password as cluster_admin_password,
      // cluster_password or cluster_pwd. Whatever is missing is prompted for and stored in the
      // first value list under the cluster_admin_ key.
      if (router != null)
      {
        router.Settings.ConfigureRouter = true;
        if (!valueLists[0].ContainsKey("cluster_admin_user") && !valueLists[0].ContainsKey("cluster_user"))
        {
          // Silent mode cannot prompt, so the package is dropped with a message instead.
          if (Silent.IsPresent)
          {
            System.Console.WriteLine(Resources.ConfigureActionMissingClusterAdminUser);
            PackageList.Remove(package);
            return;
          }

          System.Console.Write(Resources.ConfigureActionClusterAdminUserTitle);
          string usernameEntry = System.Console.ReadLine();
          valueLists[0].Add("cluster_admin_user", usernameEntry);
        }

        if (!valueLists[0].ContainsKey("cluster_admin_password") && !valueLists[0].ContainsKey("cluster_password")
            && !valueLists[0].ContainsKey("cluster_pwd"))
        {
          if (Silent.IsPresent)
          {
            System.Console.WriteLine(Resources.ConfigureActionMissingClusterAdminPassword);
            PackageList.Remove(package);
            return;
          }

          System.Console.Write(Resources.ConfigureActionClusterAdminPasswordTitle);
          // Typed characters are echoed as '*'.
          string passwordEntry = Core.Classes.Utilities.ReadConsolePassword('*');
          valueLists[0].Add("cluster_admin_password", passwordEntry);
        }
      }

      // A package the Configurator rejects is taken out of PackageList.
      if (!_configurator.TryToAdd(package, valueLists))
      {
        PackageList.Remove(package);
      }
    }

    /// <summary>
    /// Gets the message displayed to the user in the confirmation message for the specified package.
    /// </summary>
    /// <param name="p">Package object</param>
    /// <returns>Package information with padding</returns>
    protected override string GetPackageConfirmationMessage(Core.Package.Package p)
    {
      // Four spaces indent each product under the confirmation heading.
      return "    " + p.NameWithVersion;
    }

    protected override string GetConfirmationHeading()
    {
      return Resources.ConfigureActionProductsToConfigure;
    }
  }
}
