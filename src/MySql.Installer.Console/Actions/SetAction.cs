/*
 * Applies the 'set' command: each recognised option on the command line is validated and written
 * into InstallerConfiguration.Settings, with a console message for every accepted or rejected
 * value. DoAction runs the individual setters in a fixed order, and that order matters because
 * later setters read settings or fields that earlier ones change, such as the catalog update days,
 * the proxy mode and the connection validation mode. Setters that store something raise the shared
 * _saveInstallerOptions flag, and DoAction saves the settings once at the end when it is set. The
 * reset path is separate: it overwrites the related settings with defaults, saves at once and
 * applies no other option.
 */
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Enums;
using MySql.Installer.Console.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySql.Installer.Console.Actions
{
  /// <summary>
  /// Sets a series of options related to the installer program.
  /// </summary>
  public class SetAction : BaseAction
  {
    /// <summary>
    /// The '--catalog-update' option.
    /// </summary>
    private ActionOption _catalogUpdate;

    /// <summary>
    /// The '--catalog-update-days' option.
    /// </summary>
    private ActionOption _catalogUpdateDays;

    /// <summary>
    /// The '--connection-validation' option, valid values are 'automatic' or 'manual'.
    /// </summary>
    private ActionOption _connectionValidation;

    /// <summary>
    /// Flag indicating whether the connection validation modes is automatic or manual.
    /// </summary>
    private string _connectionValidationMode;

    /// <summary>
    /// The '--connection-validation-urls' option containing a valid URL to validate the internet connection.
    /// </summary>
    private ActionOption _connectionValidationUrls;

    /// <summary>
    /// The '--offline-mode' option.
    /// </summary>
    private ActionOption _offlineMode;

    /// <summary>
    /// The '--reset-defaults' option.
    /// </summary>
    private ActionOption _resetDefaults;

    /// <summary>
    /// Flag indicating whether any of the installer options get modified when executing a 'set' command which then requires that these get saved to disk.
    /// </summary>
    private bool _saveInstallerOptions;

    /// <summary>
    /// The '--proxy-mode' option.
    /// </summary>
    private ActionOption _proxyMode;

    /// <summary>
    /// The '--proxy-server' option.
    /// </summary>
    private ActionOption _proxyServer;

    /// <summary>
    /// The '--proxy-port' option.
    /// </summary>
    private ActionOption _proxyPort;

    /// <summary>
    /// The '--proxy-username' option.
    /// </summary>
    private ActionOption _proxyUserName;

    /// <summary>
    /// The '--proxy-password' option.
    /// </summary>
    private ActionOption _proxyPassword;

    /// <summary>
    /// Registers the keywords and the eleven options so they can be matched when the arguments are
    /// parsed; the help text comes from the resources.
    /// </summary>
    public SetAction()
    {
      this.Action = "Set";
      this.Keywords = new string[] { "--set", "set" };
      this.CommandHelp = "Set       - Configures the general options of MySQL Installer.";
      // Initialize the set options and their valid values.
      _catalogUpdate = new ActionOption("catalog-update", null, true, "true,false");
      // Options built with null as the last argument have no fixed value set; their values are
      // checked later by the matching setter, through an integer parse, the URL list rules or the
      // port range.
      _catalogUpdateDays = new ActionOption("catalog-update-days", null, true, null);
      _connectionValidation = new ActionOption("connection-validation", null, true, "automatic,manual");
      _connectionValidationUrls = new ActionOption("connection-validation-urls", null, true, null);
      _offlineMode = new ActionOption("offline-mode", null, true, "true,false");
      _proxyMode = new ActionOption("proxy-mode", null, true, "automatic,none,manual");
      _proxyPassword = new ActionOption("proxy-password", null, true, null);
      _proxyPort = new ActionOption("proxy-port", null, true, null);
      _proxyServer = new ActionOption("proxy-server", null, true, null);
      _proxyUserName = new ActionOption("proxy-username", null, true, null);
      // When reset-defaults is present, DoAction handles it first and ends the command before any
      // other option is applied.
      _resetDefaults = new ActionOption("reset-defaults", null, false, null);
      _saveInstallerOptions = false;// Flag indicating any options were modified
      // Read from the stored URLs rather than from the arguments, and it must be set before any
      // setter runs: SetInternetConnectionValidationUrlsOption refuses to change URLs while this
      // field is 'automatic'.
      _connectionValidationMode = GetConnectionValidationMode();
      // Add the new options and list the valid values.
      Options.Add(_catalogUpdate);
      Options.Add(_catalogUpdateDays);
      Options.Add(_connectionValidation);
      Options.Add(_connectionValidationUrls);
      Options.Add(_offlineMode);
      Options.Add(_proxyMode);
      Options.Add(_proxyPassword);
      Options.Add(_proxyPort);
      Options.Add(_proxyServer);
      Options.Add(_proxyUserName);
      Options.Add(_resetDefaults);
      this.HelpMessage = MySql.Installer.Console.Properties.Resources.Set_Help;
    }

    /// <summary>
    /// Perform the set action based on the options selected.
    /// </summary>
    /// <returns>The <see cref="ResultCode"/>.</returns>
    public override ResultCode DoAction()
    {
      // A bare 'set' with no arguments only prints help and still counts as success.
      if (!Arguments.Any())
      {
        ShowHelp();
        return ResultCode.Success;
      }

      // When parsing fails, Result already holds the failure code set during parsing, and it is
      // returned unchanged.
      if (!ParseOptions())
      {
        return Result;
      }

      if (_help.IsPresent)
      {
        ShowHelp();
        return ResultCode.Success;
      }

      // Reset takes priority over every other option and returns before the normal setters run, so
      // other options given with it change nothing.
      if (_resetDefaults.IsPresent)
      {
        SetResetDefaultsOption();
        return ResultCode.Success;
      }

      if (_offlineMode.IsPresent)
      {
        SetOfflineModeOption();
      }

      // Catalog update is applied before catalog update days because SetCatalogUpdateDaysOption
      // refuses to run while DaysToCheckForCatalogUpdates is 0; 'catalog-update true' with
      // 'catalog-update-days 7' first stores 1 and then 7.
      if (_catalogUpdate.IsPresent)
      {
        SetAutomaticCatalogUpdateOption();
      }

      if (_catalogUpdateDays.IsPresent)
      {
        SetCatalogUpdateDaysOption();
      }

      // When both options are given, the URLs are handled inside the connection validation setter;
      // the URLs option on its own is checked against the mode read from settings in the
      // constructor.
      if (_connectionValidation.IsPresent)
      {
        SetInternetConnectionValidationOption();
      }
      else if (_connectionValidationUrls.IsPresent)
      {
        SetInternetConnectionValidationUrlsOption();
      }

      // Proxy mode is set before the proxy details because SetProxyDetailsOptions only writes them
      // while Settings.ProxyMode is Manual, so one command can switch to manual and supply the
      // server.
      if (_proxyMode.IsPresent)
      {
        SetProxyModeOption();
      }

      if (_proxyServer.IsPresent || _proxyPort.IsPresent || _proxyUserName.IsPresent || _proxyPassword.IsPresent)
      {
        SetProxyDetailsOptions();
      }

      // Settings are written once for all changed options; the flag is cleared afterwards so a
      // later DoAction on the same instance saves again only if something changes.
      if (_saveInstallerOptions)
      {
        System.Console.Write(Properties.Resources.SetActionUpdatedOptions);
        InstallerConfiguration.Settings.Save();
        _saveInstallerOptions = false;
      }

      return ResultCode.Success;
    }

    /// <summary>
    /// Determines if the installer options are set to 'manual' or 'automatic' connection validation mode.
    /// </summary>
    private string GetConnectionValidationMode()
    {
      // With no settings loaded there is nothing to compare, so the automatic mode is assumed.
      if (InstallerConfiguration.Settings == null)
        return "automatic";

      // Determine if the configuration is set to the default Internet connection validation URLs.
      var currentUrls = InstallerConfiguration.Settings.InternetConnectionValidationUrls;
      if (currentUrls == null)
        return "manual";

      // SequenceEqual compares element by element in order, so the default URLs stored in a
      // different order still count as manual.
      if (!currentUrls.SequenceEqual(InstallerConfiguration.Settings.InternetConnectionDefaultValidationUrls))
        return "manual";

      return "automatic";
    }

    /// <summary>
    /// Enables or disables the automatic catalog updates based on the --catalog-update option.
    /// </summary>
    public void SetAutomaticCatalogUpdateOption()
    {
      // An empty value leaves the setting untouched and does not mark anything for saving.
      if (string.IsNullOrEmpty(_catalogUpdate.Value))
        return;

      bool validValue = InstallerConfiguration.Settings.DaysToCheckForCatalogUpdates > 0;
      // bool.TryParse accepts 'true' or 'false' in any letter case; any other text prints the
      // valid values and changes nothing.
      if (!bool.TryParse(_catalogUpdate.Value, out validValue))
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionInvalidOptionValueWithValidValues, _catalogUpdate.Value, "true|false", _catalogUpdate.Key));
        return;
      }

      // The day count doubles as the on/off switch: true stores 1 and false stores 0, which
      // SetCatalogUpdateDaysOption treats as disabled.
      InstallerConfiguration.Settings.DaysToCheckForCatalogUpdates = validValue ? 1 : 0;
      System.Console.WriteLine(string.Format(Properties.Resources.SetActionAutomaticCatalogUpdatesStatus, validValue ? "Enabled" : "Disabled"));
      _saveInstallerOptions = true;
      return;
    }

    /// <summary>
    /// Sets the number of days to check for catalog updates based on the --catalog-update-days option.
    /// </summary>
    public void SetCatalogUpdateDaysOption()
    {
      // A count of 0 or less means automatic updates are off, and a day count cannot be set until
      // they are enabled, either earlier in the same command or in the saved settings.
      if (InstallerConfiguration.Settings.DaysToCheckForCatalogUpdates <= 0)
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionAutomaticCatalogUpdatesDisabled, _catalogUpdateDays.Key));
        return;
      }

      int validValue = 0;
      if (!int.TryParse(_catalogUpdateDays.Value, out validValue))
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionInvalidOptionValue, _catalogUpdateDays.Value, _catalogUpdateDays.Key));
        return;
      }

      // Zero and negative numbers parse but are refused, since 0 is the disabled marker; '0'
      // prints the lower-limit message and leaves the setting as it was.
      if (validValue <= 0)
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionDaysToCheckForCatalogUpdatesLowerLimit, _catalogUpdateDays.Key));
        return;
      }

      InstallerConfiguration.Settings.DaysToCheckForCatalogUpdates = validValue;
      System.Console.WriteLine(string.Format(Properties.Resources.SetActionDaysToCheckForCatalogUpdatesStatus, validValue));
      _saveInstallerOptions = true;
    }

    /// <summary>
    /// Validates the --connection-validation argument and makes adjustments to it's related options.
    /// </summary>
    public void SetInternetConnectionValidationOption()
    {
      if (string.IsNullOrEmpty(_connectionValidation.Value))
        return;

      // The mode field is updated before any validation, so the URL setter called below sees the
      // requested mode; ToLower lets 'Automatic' match.
      _connectionValidationMode = _connectionValidation.Value.ToLower();
      // Only 'automatic' restores the default URLs; every other value takes the manual branch.
      if (_connectionValidationMode == "automatic")
      {
        InstallerConfiguration.Settings.InternetConnectionValidationUrls = InstallerConfiguration.Settings.InternetConnectionDefaultValidationUrls;
        _saveInstallerOptions = true;
      }
      else
      {
        // Manual mode needs the URL list in the same command; without it the stored URLs and mode
        // stay as they were.
        if (!_connectionValidationUrls.IsPresent)
        {
          System.Console.WriteLine(string.Format(Properties.Resources.SetActionUrlsOptionMissing, _connectionValidation.Key));
          return;
        }
        else
        {
          // When no URL is stored, the mode message below is not printed.
          if (!SetInternetConnectionValidationUrlsOption())
            return;
        }
      }

      System.Console.WriteLine(string.Format(Properties.Resources.SetActionConnectionValidationMode, _connectionValidationMode));
      // URLs given together with automatic mode are not applied, and the user is told so.
      if (_connectionValidationUrls.IsPresent && _connectionValidationMode == "automatic")
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionSkipUpdatingUrls, _connectionValidationUrls.Key));
      }
    }

    /// <summary>
    /// Sets the --connection-validation-urls option value if the --connection-validation mode is set to 'manual'.
    /// </summary>
    public bool SetInternetConnectionValidationUrlsOption()
    {
      // In automatic mode the URL list is the default one, so a custom list is refused; false
      // tells the caller that nothing was stored.
      if (_connectionValidationMode == "automatic")
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionSkipUpdatingUrls, _connectionValidationUrls.Key));
        return false;
      }
      
      var urls = _connectionValidationUrls.Value.Trim();
      // The whole list must arrive wrapped in double quotes, and those quotes are stripped before
      // splitting on commas.
      if (!urls.StartsWith("\"") || !urls.EndsWith("\""))
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionUrlsNotEnclosedInDoubleQuotes, _connectionValidationUrls.Key));
        return false;
      }
      
      // For example, three comma-separated entries inside the quotes where the middle one fails
      // IsValidHttpUrl print one skip message and store a two-element array.
      urls = urls.Substring(1, urls.Length - 2);
      var urlsList = urls.Split(',');
      var validatedUrlsList = new List<string>();
      foreach (var url in urlsList)
      {
        string validatedUrl = url.Trim();
        if (!Utilities.IsValidHttpUrl(validatedUrl))
        {
          System.Console.WriteLine(string.Format(Properties.Resources.SetActionSkipUpdatingUrl, validatedUrl));
          continue;
        }

        System.Console.WriteLine(string.Format(Properties.Resources.SetActionAddedUrl, validatedUrl));
        validatedUrlsList.Add(validatedUrl);
      }
      
      // If every entry is rejected, the previous URLs stay in place and false is returned.
      if (validatedUrlsList.Count == 0)
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionNoValidUrlsProvided, _connectionValidationUrls.Key));
        return false;
      }

      InstallerConfiguration.Settings.InternetConnectionValidationUrls = validatedUrlsList.ToArray();
      _saveInstallerOptions = true;
      return true;
    }

    /// <summary>
    /// Sets the --offline-mode option value.
    /// </summary>
    public void SetOfflineModeOption()
    {
      if (string.IsNullOrEmpty(_offlineMode.Value))
        return;

      bool validValue;
      if (!bool.TryParse(_offlineMode.Value, out validValue))
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionInvalidOptionValueWithValidValues, _offlineMode.Value, "true|false", _offlineMode.Key));
        return;
      }

      // The message echoes the option text as typed rather than the parsed bool.
      InstallerConfiguration.Settings.OfflineMode = validValue;
      System.Console.WriteLine(string.Format(Properties.Resources.GenericOptionSet, _offlineMode.Key, _offlineMode.Value));
      _saveInstallerOptions = true;
    }

    /// <summary>
    /// Sets the --proxy-mode option value.
    /// </summary>
    public void SetProxyModeOption()
    {
      // Any value other than 'none' or 'manual', compared without regard to case, results in
      // Automatic.
      ProxyMode mode = ProxyMode.Automatic;
      if (_proxyMode.Value.Equals("none", StringComparison.OrdinalIgnoreCase))
      {
        mode = ProxyMode.None;
      }
      else if (_proxyMode.Value.Equals("manual", StringComparison.OrdinalIgnoreCase))
      {
        mode = ProxyMode.Manual;
      }

      // Leaving manual mode clears the stored server, port, user and password; -1 is the port
      // value written in that case, the same as in SetResetDefaultsOption.
      if (mode != ProxyMode.Manual)
      {
        InstallerConfiguration.Settings.ProxyPassword = null;
        InstallerConfiguration.Settings.ProxyPort = -1;
        InstallerConfiguration.Settings.ProxyServer = null;
        InstallerConfiguration.Settings.ProxyUserName = null;
      }
      else if (!_proxyServer.IsPresent && !_proxyPort.IsPresent)
      {
        // Manual mode needs a server or a port in the same command; otherwise the mode is not
        // changed and nothing is marked for saving.
        System.Console.WriteLine(Properties.Resources.ProxyServerAndOrPortMissing);
        return;
      }

      InstallerConfiguration.Settings.ProxyMode = mode;
      System.Console.WriteLine(string.Format(Properties.Resources.GenericOptionSet, _proxyMode.Key, _proxyMode.Value));
      _saveInstallerOptions = true;
    }

    /// <summary>
    /// Sets the proxy server address/name, port number, user and password.
    /// </summary>
    public void SetProxyDetailsOptions()
    {
      // Details are only accepted while the stored mode is Manual, which SetProxyModeOption may
      // have set earlier in the same DoAction.
      if (InstallerConfiguration.Settings.ProxyMode != ProxyMode.Manual)
      {
        System.Console.WriteLine(string.Format(Properties.Resources.ProxyModeSet, InstallerConfiguration.Settings.ProxyMode.ToString()));
        return;
      }

      // Each detail is applied on its own; a value that is present but empty is skipped without a
      // message.
      if (_proxyServer.IsPresent && !string.IsNullOrEmpty(_proxyServer.Value))
      {
        InstallerConfiguration.Settings.ProxyServer = _proxyServer.Value;
        System.Console.WriteLine(string.Format(Properties.Resources.GenericOptionSet, _proxyServer.Key, _proxyServer.Value));
        _saveInstallerOptions = true;
      }

      if (_proxyPort.IsPresent && !string.IsNullOrEmpty(_proxyPort.Value))
      {
        int port;
        if (int.TryParse(_proxyPort.Value, out port))
        {
          // Valid ports are 0 to 65535 inclusive: 70000 parses but gets the out-of-range message
          // and 'abc' gets the invalid-number message, and neither stops the user name or password
          // from being set.
          if (port < 0 || port > ushort.MaxValue)
          {
            System.Console.WriteLine(string.Format(Properties.Resources.ProxyOutOfRangePortNumber, _proxyPort.Key));
          }
          else
          {
            InstallerConfiguration.Settings.ProxyPort = port;
            System.Console.WriteLine(string.Format(Properties.Resources.GenericOptionSet, _proxyPort.Key, _proxyPort.Value));
            _saveInstallerOptions = true;
          }
        }
        else
        {
          System.Console.WriteLine(string.Format(Properties.Resources.ProxyInvalidPortNumber, _proxyPort.Key));
        }
      }

      if (_proxyUserName.IsPresent && !string.IsNullOrEmpty(_proxyUserName.Value))
      {
        InstallerConfiguration.Settings.ProxyUserName = _proxyUserName.Value;
        System.Console.WriteLine(string.Format(Properties.Resources.GenericOptionSet, _proxyUserName.Key, _proxyUserName.Value));
        _saveInstallerOptions = true;
      }

      if (_proxyPassword.IsPresent && !string.IsNullOrEmpty(_proxyPassword.Value))
      {
        InstallerConfiguration.Settings.ProxyPassword = _proxyPassword.Value;
        // The password is echoed as asterisks instead of its value.
        System.Console.WriteLine(string.Format(Properties.Resources.GenericOptionSet, _proxyPassword.Key, "***"));
        _saveInstallerOptions = true;
      }
    }

    /// <summary>
    /// Sets the related installer options to their defaults.
    /// </summary>
    public void SetResetDefaultsOption()
    {
      // The defaults are the default validation URL list, catalog updates enabled with a day count
      // of 1, automatic proxy mode and cleared proxy details; offline mode is not touched.
      InstallerConfiguration.Settings.InternetConnectionValidationUrls = InstallerConfiguration.Settings.InternetConnectionDefaultValidationUrls;
      InstallerConfiguration.Settings.DaysToCheckForCatalogUpdates = 1;
      InstallerConfiguration.Settings.ProxyMode = ProxyMode.Automatic;
      InstallerConfiguration.Settings.ProxyPassword = null;
      InstallerConfiguration.Settings.ProxyPort = -1;
      InstallerConfiguration.Settings.ProxyServer = null;
      InstallerConfiguration.Settings.ProxyUserName = null;
      // A notice that other options are skipped is printed only when a catalog or connection
      // validation option comes with the reset; offline and proxy options are skipped without a
      // notice.
      if (_catalogUpdate.IsPresent || _catalogUpdateDays.IsPresent || _connectionValidation.IsPresent || _connectionValidationUrls.IsPresent)
      {
        System.Console.WriteLine(string.Format(Properties.Resources.SetActionSkipOtherOptions, _resetDefaults.Key));
      }

      // Saved here directly because DoAction returns right after this call without reaching its
      // own save step.
      InstallerConfiguration.Settings.Save();
      System.Console.WriteLine(Properties.Resources.SetActionOptionsRestored);
    }
  }
}
