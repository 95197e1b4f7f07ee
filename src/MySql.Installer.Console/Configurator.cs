/*
 * Collects per-package configuration data, checks it against each package's controller, and then
 * configures the packages one at a time from the console. TryToAdd runs SetData to validate the
 * data and records the package in Configurations only when SetData reports success.
 * ConfigureProducts applies the stored data again, keeps only packages that have steps and changes
 * for the requested type, and starts each package's controller in turn. It then blocks on
 * ResetEvent until the ConfigurationEnded handler sets it. The step timer spins a console cursor
 * between the started and ended events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Timers;
using MySql.Installer.Console.Enums;
using MySql.Installer.Core.Controllers;
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Package;
using MySql.Installer.Core.Product;
using MySql.Installer.Console.Properties;

namespace MySql.Installer.Console
{
  [ExcludeFromCodeCoverage]
  public class Configurator
  {
    /// <summary>
    /// Fires every 250 ms while a package is being configured; it is enabled in
    /// ConfigurationStarted and disabled in ConfigurationEnded.
    /// </summary>
    private System.Timers.Timer _stepTimer;
    private ConsoleSpinner _spinner;
    /// <summary>
    /// The timer is created disabled and the event unsignaled, so nothing spins and no wait is
    /// released until a configuration actually starts and ends.
    /// </summary>
    public Configurator()
    {
      _stepTimer = new System.Timers.Timer(250);
      _spinner = new ConsoleSpinner();
      _stepTimer.Elapsed += stepTimer_Elapsed;
      Configurations = new List<PackageConfiguration>();
      ResetEvent = new ManualResetEvent(false);
    }

    public List<PackageConfiguration> Configurations { get; } 
    /// <summary>
    /// Gate between ConfigureProducts and the ConfigurationEnded handler: reset before each
    /// Configure call and set when that package's configuration ends.
    /// </summary>
    public ManualResetEvent ResetEvent { get; protected set; }

    /// <summary>
    /// Success is decided by the result code, not SetData's return value. The package is stored
    /// only when every block applied and the controller reports changes.
    /// </summary>
    public bool TryToAdd(Package package, List<ValueList> configData)
    {
      ResultCode result;
      SetData(package, configData, out result);
      if (result != ResultCode.Success)
        return false;

      var config = new PackageConfiguration();
      config.Pacakge = package;
      config.ConfigData = configData;
      Configurations.Add(config);
      return true;
    }

    public void ConfigureProducts(ConfigurationType configType)
    {
      var packages = new List<Package>();
      foreach (PackageConfiguration pc in Configurations)
      {
        var product = pc.Pacakge;
        ResultCode result;
        // Values are pushed into the controller again before steps are computed; the result code
        // is not checked here because TryToAdd already validated the same data.
        SetData(product, pc.ConfigData, out result);
        product.Controller.ConfigurationType = configType;
        product.Controller.UpdateConfigurationSteps();
        // A package with no steps for this configuration type, or with nothing changed, is skipped
        // entirely and its handlers are never attached.
        if (product.Controller.HasConfigStepsForType(configType) &&
          product.Controller.HasConfigurationChanges())
        {
          packages.Add(product);
        }
      }

      if (!packages.Any())
        return;

      System.Console.WriteLine(Resources.ConfigurationsStarting);
      foreach (Package pkg in packages)
      {
        // Hook up handlers for configuration.
        pkg.Controller.ConfigurationStatusChanged += ConfigurationStatusChanged;
        pkg.Controller.ConfigurationStarted += ConfigurationStarted;
        pkg.Controller.ConfigurationEnded += ConfigurationEnded;

        // Reset blocking thread and call configure.
        ResetEvent.Reset();
        // WaitOne below keeps this thread here until ConfigurationEnded sets the event, so
        // packages are configured strictly one after another.
        pkg.Controller.Configure();

        // Block thread execution until configuration completes.
        ResetEvent.WaitOne();

        // Unhook the configuration hooks.
        pkg.Controller.ConfigurationStatusChanged -= ConfigurationStatusChanged;
        // Detaching after each package keeps the handlers from being attached twice if the same
        // controller is configured again, which would print every message twice.
        pkg.Controller.ConfigurationStarted -= ConfigurationStarted;
        pkg.Controller.ConfigurationEnded -= ConfigurationEnded;
      }
      System.Console.WriteLine(Resources.ConfigurationsFinished);
    }

    /// <summary>
    /// Turns controller progress events into console output, reading the controller's current step
    /// for step descriptions and completion status.
    /// </summary>
    private void ConfigurationStatusChanged(object sender, ConfigurationEventType type, string msg)
    {
      var controller = sender as ProductConfigurationController;
      if (controller == null)
        return;
      var currentStep = controller.CurrentStep;
      switch (type)
      {
        case ConfigurationEventType.Information:
          System.Console.WriteLine(msg);
          break;
        case ConfigurationEventType.NextStep:
          System.Console.WriteLine(currentStep.Description);
          break;
        // Two blank lines separate the step's percent output, written without a newline, from its
        // result.
        case ConfigurationEventType.StepCompleted:
          System.Console.WriteLine();
          System.Console.WriteLine();
          if (currentStep.Status == ConfigurationStepStatus.CompletedSuccesfully)
            System.Console.WriteLine(" - Done!");
          else
            System.Console.WriteLine(" - Error!");
          break;
        case ConfigurationEventType.Percent:
          System.Console.Write(msg);
          break;
        case ConfigurationEventType.Substep:
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Stops the spinner first so it cannot write into the summary line, then prints the outcome
    /// from the controller's state and releases the waiting ConfigureProducts loop.
    /// </summary>
    private void ConfigurationEnded(object sender, EventArgs e)
    {
      var controller = sender as ProductConfigurationController;
      if (controller == null)
        return;
      _stepTimer.Enabled = false;
      var product = controller.Package;
      System.Console.Write("Configuration of " + product.NameWithVersion + " has completed ");
      switch (product.Controller.CurrentState)
      {
        case ConfigState.Completed:
          System.Console.WriteLine("successfully!");
          break;
        case ConfigState.CompletedWithWarnings:
          System.Console.WriteLine("successfully but with warnings!");
          break;
        case ConfigState.Error:
          System.Console.WriteLine("unsuccessfully! (Check the log for more details)");
          break;
      }

      // Without this the WaitOne in ConfigureProducts would never return.
      ResetEvent.Set();
    }

    /// <summary>
    /// Prints the package header and starts the spinner timer that ConfigurationEnded stops.
    /// </summary>
    private void ConfigurationStarted(object sender, EventArgs e)
    {
      var controller = sender as ProductConfigurationController;
      if (controller == null)
        return;
      var product = controller.Package;
      System.Console.WriteLine();
      System.Console.WriteLine("Configuring " + product.NameWithVersion + "  ");
      _stepTimer.Enabled = true;
    }

    /// <summary>
    /// Runs on each timer tick, every 250 ms while enabled.
    /// </summary>
    void stepTimer_Elapsed(object sender, ElapsedEventArgs e)
    { _spinner.Turn(); }

    /// <summary>
    /// Applies every value block to the package's controller. The result code starts as Error and
    /// becomes Success only at the very end, so every early return leaves Error except a duplicate
    /// settings block, which gives BadCommandLine. An empty or null list fails before the
    /// controller is touched.
    /// </summary>
    public bool SetData(Package package, List<ValueList> valueLists, out ResultCode result)
    {
      result = ResultCode.Error;
      if (valueLists == null || valueLists.Count == 0)
      { 
        System.Console.WriteLine("No changes given for " + package.NameWithVersion);
        return false;
      }
      var setConfig = false;
      foreach (var valueList in valueLists)
      {
        // The type is matched after lowercasing, so "Main" and "MAIN" both select the settings
        // block; blocks of any other type are skipped without a message.
        var blockType = valueList["type"].ToString().ToLower();
        switch (blockType)
        {
          case "main":
          case "config":
            if (blockType.Equals("config", StringComparison.InvariantCultureIgnoreCase))
            {
              System.Console.WriteLine(Resources.ConfiguratorDeprecatedConfigurationBlockType);
            }

            // Only one "main" or "config" block is accepted per package; a second one ends
            // processing with BadCommandLine.
            if (setConfig)
            {
              System.Console.WriteLine(String.Format(Resources.ConfigurationsMultipleConfigBlocksFound,
                package.NameWithVersion));
              result = ResultCode.BadCommandLine;
              return false;
            }
            if (!SetConfig(package, valueList))
              return false;
            setConfig = true;
            break;
          case "user":
            if (!SetUser(package, valueList))
              return false;
            break;
        }
      }

      // Even when every block applied, data that changes nothing counts as a failure.
      if (!package.Controller.HasConfigurationChanges())
      {
        System.Console.WriteLine(String.Format(Resources.ConfigurationsNoChangesRequired,
          package.NameWithVersion));
        return false;
      }
      result= ResultCode.Success;
      return true;
    }

    /// <summary>
    /// Sends every key except "type" to the controller as a setting. All stops at the first
    /// rejected key, so settings before it stay applied. A value that is not a string is passed as
    /// null.
    /// </summary>
    bool SetConfig(Package package, ValueList list)
    {
      var controller = package.Controller;

      return list.Keys
        .Cast<string>()
        .Where(key => !key.Equals("type", StringComparison.OrdinalIgnoreCase))
        .All(key => TryToSetValue(controller, key, list[key] as string ));
    }

    /// <summary>
    /// User blocks are refused outright when the controller does not allow adding users. Otherwise
    /// the whole block is handed to AddUser and its message is printed on failure.
    /// </summary>
    bool SetUser(Package package, ValueList list)
    {
      var controller = package.Controller;
      if (!controller.CanAddUsers)
      {
        System.Console.WriteLine(String.Format(Resources.ConfiguratorNoNewUsersPermitted,
          controller.Package.NameWithVersion));
        return false;
      }
      string msg;
      if (!controller.AddUser(list, out msg))
      { 
        System.Console.WriteLine(controller.Package.NameWithVersion + " - " + msg);
        return false;
      }
      return true;
    }

    /// <summary>
    /// The controller takes the setting name and value as a two-element array and reports failure
    /// through its message, which is printed with the package name.
    /// </summary>
    bool TryToSetValue(ProductConfigurationController controller, string setting, string value)
    {
      string msg;
      if (!controller.SetConfigurationValue(new [] {setting, value}, out msg))
      {
        System.Console.WriteLine(controller.Package.NameWithVersion + " - " + msg);
        return false;
      }
      return true;
    }

  }
}
