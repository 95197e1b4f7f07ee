/*
 * Console entry point that parses the command line, chooses a license mode, and loads the
 * installer configuration and product catalog. It then runs the action named by the first
 * remaining argument. Main prints start-up messages and returns a ResultCode as the exit code. The
 * license argument and the action keyword are removed from the argument list in turn, so the
 * chosen action only receives its own arguments. Loading refreshes the manifest only when needed
 * and checks internet access, which can switch the saved settings to offline mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using MySql.Installer.Console.Actions;
using MySql.Installer.Console.Enums;
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Product;
using MySql.Installer.Console.Properties;
using MySql.Utility.Classes;

namespace MySql.Installer.Console
{
  [ExcludeFromCodeCoverage]
  class Program
  {
    [STAThread]
    static int Main(string[] args)
    {
      Utilities.InitializeLogger(true, false);

      // The list of processes includes this one, so more than one match with the entry assembly's
      // file name means another copy is already running.
      Process[] procs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));
      if (procs.Count() > 1)
      {
        System.Console.WriteLine(Resources.ProgramAppAlreadyRunning);
        return (int)ResultCode.Error;
      }
      
      System.Console.WriteLine(Resources.ProgramInitStartLine);
      ProductManager.ActionStart += ProductManager_ActionStart;
      // ParseArguments also splits comma-joined lists, so "install server,workbench" becomes three
      // arguments.
      var commandLineArgs = ParseArguments();

      //examine commandline to determine commercial vs community
      if (!Initialize(commandLineArgs))
        return (int)ResultCode.BadCommandLine;
      System.Console.WriteLine(Resources.ProgramLicenseMode, InstallerConfiguration.License);
      System.Console.WriteLine();

      // Manifest work is skipped for an update command, unless the temporary manifest file exists,
      // in which case it is still applied.
      var needApplyConfig = (!commandLineArgs.Contains("--update", StringComparer.OrdinalIgnoreCase) && !commandLineArgs.Contains("update", StringComparer.OrdinalIgnoreCase)) || File.Exists(InstallerConfiguration.TempManifest);
      // Silent mode suppresses only the offline-mode prompt in CheckInternetConnection.
      bool silentMode = commandLineArgs.Contains("--silent", StringComparer.OrdinalIgnoreCase) || commandLineArgs.Contains("-silent", StringComparer.OrdinalIgnoreCase);
      var result = LoadConfigAndProducts(needApplyConfig, silentMode);
      if (result != ResultCode.Success)
      {
        System.Console.WriteLine(Resources.ProgramInitializationFailed);
        return (int)result;
      }

      System.Console.WriteLine(Resources.ProgramInitEndLine);

      // With no arguments the action defaults to "--status".
      var action = GetAction(commandLineArgs.Count > 0 ? commandLineArgs[0] : "--status");
      if (action == null)
        return (int)ResultCode.BadCommandLine;

      // The action keyword is removed so the action receives only its own arguments.
      if (commandLineArgs.Count > 0)
        commandLineArgs.RemoveAt(0);
      action.Arguments = commandLineArgs;
      return (int)action.DoAction();
    }

    /// <summary>
    /// Collects the license type information.
    /// </summary>
    /// <param name="args">Command line args</param>
    static bool Initialize(List<string> args)
    {
      LicenseType licenseType;
      // A leading license name, matched without regard to case, is consumed here, so the action
      // keyword becomes the first argument.
      if (args.Count > 0 && Enum.TryParse(args[0], true, out licenseType))
      {
        args.RemoveAt(0); //remove for other arg processing to occur without noise data.
        InstallerConfiguration.License = licenseType;
        return true;
      }
      var communityDate = Utilities.GetLastRunDate(LicenseType.Community);
      var commercialDate = Utilities.GetLastRunDate(LicenseType.Commercial);
      // Without an explicit license, the mode run most recently wins; equal dates choose
      // Commercial. The choice is recorded as the new last run.
      InstallerConfiguration.License = communityDate > commercialDate ? LicenseType.Community : LicenseType.Commercial;
      Utilities.SetLastRunDate(InstallerConfiguration.License);
      return true;
    }

    /// <summary>
    /// Loads settings and products in a fixed order: an initial-install check, loading settings,
    /// the connection check, an optional manifest upgrade, loading products, an optional full
    /// manifest download, and saving. Any exception is reported and turned into Error.
    /// </summary>
    static ResultCode LoadConfigAndProducts(bool applyConfigIfNeeded, bool silentMode)
    {
      try
      {
        // update config only when need it
        if (applyConfigIfNeeded)
          ManifestValidator.CheckForInitialInstall();

        InstallerConfiguration.Load();
        bool connectedToInternet = CheckInternetConnection(silentMode);

        // if we are in offline mode notify user
        if (InstallerConfiguration.Settings.OfflineMode)
          System.Console.WriteLine(Resources.ProgramOfflineMode);

        bool loadProducts = true;

        if (applyConfigIfNeeded)
        {
          // update packages (local or remote if there is internet connection)
          System.Console.WriteLine(Resources.ProgramUpdatingManifest);
          // The catalog is fetched remotely only when online, not in offline mode, and either the
          // product cache is empty or a catalog check is due. Otherwise the upgrade works from
          // local data.
          loadProducts = ManifestValidator.CheckForUpgrade(true, connectedToInternet &&
            !InstallerConfiguration.Settings.OfflineMode && (InstallerConfiguration.IsProductCacheEmpty ||
            ManifestValidator.ProductCatalogCheckRequired()));
        }

        // Load the products into the ProductManager.
        if (!loadProducts || !ProductManager.LoadProducts())
          return ResultCode.Error;

        // The full manifest download is considered only after products loaded successfully and
        // only with a connection.
        if (connectedToInternet)
        {
          // now that we might have possibly finished update on cache packages,
          // check if we want to update full cache
          if (ManifestValidator.ShouldAttemptToDownloadFullManifest())
            ManifestValidator.CheckForFullManifest();
        }
        InstallerConfiguration.Save();

        System.Console.WriteLine(Resources.ProgramCatalogLastUpdate, InstallerConfiguration.Settings.LastCatalogCheck);
        System.Console.WriteLine(Resources.ProgramCatalogVersionNumber, InstallerConfiguration.GetManifestVersion(InstallerConfiguration.ManifestDirectory));
        return ResultCode.Success;
      }
      catch (Exception exc)
      {
        ShowError(string.Format(Resources.ProgramUnableToLoadConfigAndProducts, exc.Message));
        return ResultCode.Error;
      }
    }

    /// <summary>
    /// Builds the command list in the order it was entered.
    /// </summary>
    static List<string> ParseArguments()
    {
      // Method 1
      var args = Environment.CommandLine.SplitWithTokenizer(" ");
      // The first token of the raw command line is the program itself.
      args = args.Skip(1).ToArray();

      // Method 2
      var finalArgs = new List<string>();
      var cleanedUp = false;
      foreach (string arg in args)
      {
        // Tokens without a comma pass through unchanged. Any comma sets cleanedUp, which later
        // replaces the argument array and suppresses the deprecation notice.
        if(!arg.Contains(","))
        {
          finalArgs.Add(arg);
        }
        else
        {
          if (!cleanedUp)
            cleanedUp = true;
          var tempArg = arg.Trim();
          // A token that is only a comma, as in "server , workbench", adds nothing.
          if (tempArg.Equals(","))
            continue;
          foreach (var subArg in tempArg.SplitWithTokenizer(","))
          {
            finalArgs.Add(subArg);
          }
        }
      }

      // The split list replaces the original tokens only when splitting changed the count or a
      // comma was seen.
      if (finalArgs.Count() != args.Count() || cleanedUp)
        args = finalArgs;
      // Finish method 2

      var action = GetAction(args.FirstOrDefault(), false);
      if (action != null)
      {
        if (action.Keywords.Contains("install") ||
          action.Keywords.Contains("modify") ||
          action.Keywords.Contains("remove") ||
          action.Keywords.Contains("configure") ||
          action.Keywords.Contains("upgrade"))
        {
          // Package actions given more than one package as separate space-separated words, with no
          // commas, get the deprecation notice.
          if ((args.Count() > 2) && !cleanedUp)
            System.Console.WriteLine(Resources.ProgramDeprecatedActionBlockSyntax);
        }
      }
      return new List<string>(args);
    }

    static void ProductManager_ActionStart(string action)
    { System.Console.WriteLine(action); }

    /// <summary>
    /// Writes to standard error and returns 1 for use as an exit code.
    /// </summary>
    static int ShowHelp(string message)
    {
      System.Console.Error.WriteLine(message);
      return 1;
    }

    static void ShowError(string message)
    {
      System.Console.Error.WriteLine();
      System.Console.Error.WriteLine(message);
    }

    /// <summary>
    /// Checks the internet connection.
    /// </summary>
    static bool CheckInternetConnection(bool silentMode)
    {
      // In offline mode, or with no settings loaded, the network is never probed and the result is
      // false.
      if (InstallerConfiguration.Settings == null || InstallerConfiguration.Settings.OfflineMode)
        return false;
      System.Console.WriteLine(Core.Properties.Resources.InternetConnectionValidating);
      // Configured validation URLs are used when present; otherwise the defaults are used.
      bool isInternetAvailable = NetworkUtilities.CheckInternetConnection(InstallerConfiguration.Settings.InternetConnectionValidationUrls ??
        InstallerConfiguration.Settings.InternetConnectionDefaultValidationUrls);
      // Only interactive runs are asked whether to switch to offline mode.
      if (!isInternetAvailable && !silentMode && !InstallerConfiguration.Settings.OfflineMode)
      {
        System.Console.WriteLine(Core.Properties.Resources.InternetConnectionRequestToEnableOfflineModeConsole);
        System.Console.Write(Core.Properties.Resources.YesOrNoForConsoleText);
        // Only "y" or "Y" switches to offline mode; the setting is saved and reloaded, so
        // LoadConfigAndProducts sees it at once.
        if (string.Equals(System.Console.ReadLine(), "Y", StringComparison.InvariantCultureIgnoreCase))
        {
          InstallerConfiguration.Settings.OfflineMode = true;
          InstallerConfiguration.Settings.Save();
          InstallerConfiguration.Load();
        }
      }
      // The return value reflects the probe alone, even if the user just enabled offline mode.
      System.Console.WriteLine(isInternetAvailable ? Core.Properties.Resources.InternetConnectionFound : Core.Properties.Resources.InternetConnectionNotFound);
      return isInternetAvailable;
    }

    static BaseAction GetAction(string actionName, bool showErrorMessage = true)
    {
      if (string.IsNullOrEmpty(actionName))
        return null;
      var actions = BaseAction.GetAll();

      // Keywords are compared against the lowercased name, so matching ignores case only if the
      // keywords themselves are stored in lowercase.
      string lowerCaseActionName = actionName.ToLower();

      var action = actions.FirstOrDefault(a => a.Keywords.Contains(lowerCaseActionName));
      if (action != null)
        return action;

      // Callers that parse ahead pass false, so only the final lookup in Main reports an
      // unsupported action.
      if (showErrorMessage)
        System.Console.WriteLine(Resources.UnsupportedAction, actionName);
      return null;
    }
  }
}
