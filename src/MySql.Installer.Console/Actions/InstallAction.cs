/*
 * Implements the install command. Packages come either from a setup type, resolved through
 * ProductManager in PrePackageSelection, or one at a time through TryToAddPackage, which checks
 * requirements and feature selection and passes any settings to a shared Configurator. Each
 * accepted package is added to PackageList and queued for installation. With show-settings, the
 * products' settings are printed and PackageList is emptied. When the install queue finishes,
 * QueueFinished runs the Configurator for the packages it accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Installer.Console.Enums;
using MySql.Installer.Console.Properties;
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Controllers;
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Package;
using MySql.Installer.Core.Product;

namespace MySql.Installer.Console.Actions
{
  /// <summary>
  /// Handles the default install action, request the list of features, and handles and installs the product(s)
  /// </summary>
  public class InstallAction : PackageBasedAction
  {
    /// <summary>
    /// Holds the settings parsed in TryToAddPackage until QueueFinished configures the installed
    /// products.
    /// </summary>
    private Configurator _configurator;
    private ActionOption _autoHandlePrereqs;
    private ActionOption _installOnlyGaProducts;
    private ActionOption _setupType;
    private ActionOption _showSettings;

    public InstallAction()
      : base()
    {
      _configurator = new Configurator();
      _autoHandlePrereqs = new ActionOption("auto-handle-prereqs");
      _installOnlyGaProducts = new ActionOption("only-ga-products", new[] { "-only_ga_products" });
      _setupType = new ActionOption("setup-type", new[] { "-type" }, true, "Developer,Server,Client,Full,Custom");
      _showSettings = new ActionOption("show-settings", new[] { "-showsettings" });
      Keywords = new[] { "--install", "install" };
      CommandHelp = "Install   - Installs and configures one or more available MySQL programs.";
      AddMosOptions();
      Options.Add(_autoHandlePrereqs);
      Options.Add(_setupType);
      Options.Add(_showSettings);
      Options.Add(_installOnlyGaProducts);
      Action = "Install";
      HelpMessage = Resources.Install_Help;
      RequiresElevation = true;
    }

    protected override void PrePackageSelection()
    {
      base.PrePackageSelection();
      // Setup-type packages are queued before any named packages are parsed. The bool result is
      // not read here; failures show up through Result.
      CheckSetupType();
    }

    protected override void PostPackageSelection()
    {
      base.PostPackageSelection();
      if (_showSettings.IsPresent)
      {
        if (PackageList.Count > 0)
        {
          ShowProductSettings();
        }
      }
    }

    /// <summary>
    /// Prints the general settings help for each package, plus ServerUser settings help for server
    /// packages, then clears PackageList.
    /// </summary>
    private void ShowProductSettings()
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
          System.Console.WriteLine(package.Controller.Settings.GenerateHelpString(typeof(Plugins.Server.ServerUser)));
          System.Console.WriteLine(string.Empty);
        }
      }

      PackageList.Clear();
    }

    protected override void QueueFinished(object sender, EventArgs e)
    {
      // Configuration starts only after the whole install queue has finished, so products are
      // installed before the Configurator works on them.
      base.QueueFinished(sender, e);
      System.Console.WriteLine(Resources.InstallActionInstallationsDone);
      System.Console.WriteLine();
      _configurator.ConfigureProducts(ConfigurationType.InstallationConfiguration);
    }

    /// <summary>
    /// Checks the setup type and handles if the custom flag is set.
    /// </summary>
    /// <returns>True if no setup type was given or the setup type packages were queued.</returns>
    private bool CheckSetupType()
    {
      if (!_setupType.IsPresent)
      {
        return true;
      }

      // Result is set to BadCommandLine first so every early false return leaves it set; it
      // becomes Success only at the end.
      Result = ResultCode.BadCommandLine;
      string setupType = _setupType.Value.ToLower();
      // Only the custom type may be combined with named products; any other type brings its own
      // package list.
      if (!setupType.Equals("custom", StringComparison.InvariantCultureIgnoreCase) &&
          Arguments.Count > 0)
      {
        System.Console.WriteLine(Resources.InstallActionCustomSetupTypeCombinationError);
        return false;
      }

      // A non-custom setup type is refused as soon as any package is already installed.
      if (ProductManager.InstalledPackages.Count > 0 && !_setupType.Value.ToLower()
                                                                   .Equals("custom", StringComparison.InvariantCultureIgnoreCase))
      {
        System.Console.WriteLine(Resources.InstallActionNonCustomSetupError);
        return false;
      }

      // A null result means the name matched no setup type.
      SetupType type = SetupType.FromString(setupType);
      if (type == null)
      {
        System.Console.WriteLine(Resources.InstallActionInvalidSetupTypeError, setupType);
        return false;
      }

      // The only-ga-products flag is stored in the global configuration before the package list is
      // built, and a message is printed when it is combined with the custom type.
      InstallerConfiguration.Instance.InstallOnlyGaProducts = _installOnlyGaProducts.IsPresent;
      if (setupType.Equals("custom", StringComparison.InvariantCultureIgnoreCase) && _installOnlyGaProducts.IsPresent)
      {
        System.Console.WriteLine(Resources.InstallActionOnlyGaFlagIgnoredInCustomSetup);
      }

      List<Core.Package.Package> packages = ProductManager.GetPackageListForSetupType(type, InstallerConfiguration.Instance.InstallOnlyGaProducts);
      if (packages == null)
      {
        System.Console.WriteLine(Resources.InstallActionUnableToDeterminePackageListError, type.Name);
        return false;
      }

      // Packages whose requirement is not met are skipped with a message; the rest are listed and
      // queued.
      foreach (Core.Package.Package p in packages.Where(CheckRequirement))
      {
        PackageList.Add(p);
        QueuePackage(p, PackageAction.Install);
      }

      Result = ResultCode.Success;
      return true;
    }

    /// <summary>
    /// A package with no Requirement always passes.
    /// </summary>
    private bool CheckRequirement(Core.Package.Package p)
    {
      if (p.Requirement != null && !p.Requirement.IsMet())
      {
        System.Console.WriteLine(Resources.InstallActionPackageRequirementFailureError, p.NameWithVersion);
        System.Console.Write("     ");
        System.Console.WriteLine(p.Requirement.FailMessage());
        return false;
      }
      return true;
    }

    protected override void TryToAddPackage(Core.Package.Package package, string featureString,
                                            List<string> extraData)
    {
      package.Initialize();
      // With show-settings, all checks and settings parsing are skipped and the package is added
      // and queued directly.
      if (!_showSettings.IsPresent)
      {
        if (!CheckRequirement(package))
        {
          return;
        }

        // Feature selection is done only for packages already in the cache, and only when no
        // feature list is set yet.
        if (package.InCache)
        {
          if (package.Features == null || package.Features.Count == 0)
          {
            CheckFeatures(package, featureString);
          }
        }

        // A failed feature check, or any earlier failure still recorded in Result such as a bad
        // setup type, stops this package from being queued.
        if (Result != ResultCode.Success)
        {
          return;
        }

        // Conflicting installed server packages only produce a printed warning; the package is
        // still queued.
        var incompatiblePackageTuple = package.GetIncompatibleInstalledServerPackagesAndWarningMessage(
          true, true, PackageList);
        if (!string.IsNullOrEmpty(incompatiblePackageTuple?.Item2))
        {
          System.Console.WriteLine(incompatiblePackageTuple.Item2);
          System.Console.WriteLine();
        }

        List<ValueList> valueLists = GetValueListsFromString(package, extraData);
        if (valueLists != null)
        {
          // Null or empty value lists skip configuration. A Configurator rejection marks Result as
          // Error, but the package is still added and queued below.
          if (valueLists.Count > 0 && !_configurator.TryToAdd(package, valueLists))
          {
            Result = ResultCode.Error;
          }
        }
      }

      PackageList.Add(package);
      QueuePackage(package, PackageAction.Install);
    }

    private void CheckFeatures(Core.Package.Package package, string featureString)
    {
      // A null, empty or "*" feature string selects every feature.
      if (string.IsNullOrEmpty(featureString) || featureString == "*")
      {
        // all features are wanted
        foreach (PackageFeature feature in package.Features)
        {
          feature.ProposedInstalled = true;
        }
        return;
      }

      // Otherwise the string is split on ';', so "A;B" looks up A and B. The titles of every
      // feature GetFeatures returns for each name are collected.
      SetPackageFeatureStates(package, false, featureString);
      string[] features = featureString.Split(new[] { ';' });
      List<string> selectedFeatures = new List<string>();
      foreach (string featureToFind in features)
      {
        List<PackageFeature> list = package.GetFeatures(featureToFind, true);
        if (list != null)
        {
          foreach (PackageFeature packageFeature in list)
          {
            selectedFeatures.Add(packageFeature.Title);
          }
        }
      }

      // Any required feature left out of the selection fails the package, and only the first one
      // found is reported.
      foreach (PackageFeature packageFeature in package.Features.Where(p => !selectedFeatures.Contains(p.Title)))
      {
        if (packageFeature.Required)
        {
          System.Console.WriteLine(string.Format(Resources.InstallActionRequiredFeatureNotSelected, packageFeature.Title));
          Result = ResultCode.Error;
          return;
        }
      }
    }

    protected override string GetConfirmationHeading()
    {
      return Resources.InstallActionProductsToInstall;
    }
  }
}
