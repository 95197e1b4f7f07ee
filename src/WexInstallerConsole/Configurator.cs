/*
 * Applies user-supplied settings and users to product configuration controllers and then runs the
 * configurations one at a time on the console. TryToAdd tests a package's value lists through
 * SetData and keeps those that apply as PackageConfiguration entries. ConfigureProducts applies
 * each stored set again, rebuilds the steps for the requested type, and picks packages that have
 * steps and pending changes. Each chosen package is configured in turn: the controller's events
 * are hooked, the call blocks on ResetEvent until ConfigurationEnded sets it, and then the
 * handlers are removed. While a configuration runs, a 250 ms timer turns a ConsoleSpinner;
 * ConfigurationStarted enables the timer and ConfigurationEnded disables it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using WexInstaller.Core;
using WexInstaller.Core.Controllers;
using WexInstaller.Core.Enums;

namespace WexInstallerConsole
{
    public class Configurator
    {
        public Configurator()
        {
            // System.Timers.Timer repeats by default, so the spinner turns every 250 ms on a pool
            // thread while it is enabled.
            _stepTimer = new System.Timers.Timer(250);
            _spinner = new ConsoleSpinner();
            _stepTimer.Elapsed += stepTimer_Elapsed;
            Configurations = new List<PackageConfiguration>();
            this.ResetEvent = new ManualResetEvent(false);
        }

        public List<PackageConfiguration> Configurations { get; }

        public ManualResetEvent ResetEvent { get; protected set; }

        public bool TryToAdd(Package package, List<ValueList> configData)
        {
            ResultCode result;

            // SetData already pushes the values into the package's controller, so a rejected
            // package may keep part of them applied.
            this.SetData(package, configData, out result);

            if (result != ResultCode.Success)
                return false;

            var pc = new PackageConfiguration();
            pc.Pacakge = package;
            pc.ConfigData = configData;
            Configurations.Add(pc);
            return true;
        }

        public void ConfigureProducts(ConfigurationType configType)
        {
            var needsConfiguration = new List<Package>();

            foreach (var pc in Configurations)
            {
                var package = pc.Pacakge;
                ResultCode result;
                // The stored values are applied to the controller again before its steps are
                // rebuilt; the result is not checked here.
                SetData(package, pc.ConfigData, out result);
                package.Controller.ConfigurationType = configType;
                package.Controller.UpdateConfigurationSteps();
                // Packages with no steps for this type, or with nothing changed, are skipped
                // silently.
                if (package.Controller.HasConfigStepsForType(configType) && package.Controller.HasConfigurationChanges())
                    needsConfiguration.Add(package);
            }

            if (!needsConfiguration.Any())
                return;

            Console.WriteLine(Properties.Resources.ConfigurationsStarting);

            foreach (var package in needsConfiguration)
            {
                package.Controller.ConfigurationStatusChanged += ConfigurationStatusChanged;
                package.Controller.ConfigurationStarted += ConfigurationStarted;
                package.Controller.ConfigurationEnded += ConfigurationEnded;
                // Reset before Configure and WaitOne after it make the loop sequential; it waits
                // until ConfigurationEnded calls Set, so that event must fire for every package.
                ResetEvent.Reset();
                package.Controller.Configure();
                ResetEvent.WaitOne();
                package.Controller.ConfigurationStatusChanged -= ConfigurationStatusChanged;
                package.Controller.ConfigurationStarted -= ConfigurationStarted;
                package.Controller.ConfigurationEnded -= ConfigurationEnded;
            }
            Console.WriteLine(Properties.Resources.ConfigurationsFinished);
        }

        private void ConfigurationStatusChanged(object sender, ConfigurationEventType type, string msg)
        {
            var controller = sender as ProductConfigurationController;
            if (controller == null)
                return;

            switch (type)
            {
                case ConfigurationEventType.ConfigStepStarted:
                    // Write without a newline leaves the cursor after the description, so the
                    // completion case finishes the same line with " - Done!" or " - Error!".
                    Console.Write(controller.CurrentStep.Description);
                    break;
                case ConfigurationEventType.ConfigStepCompleted:
                    Console.WriteLine(controller.CurrentStep.Status == ConfigurationStepStatus.Ended ? " - Done!" : " - Error!");
                    break;
            }
        }

        private void ConfigurationEnded(object sender, EventArgs e)
        {
            var controller = sender as ProductConfigurationController;
            if (controller == null)
                return;

            _stepTimer.Enabled = false;
            var p = controller.Package;
            Console.Write($"Configuration of {p.NameWithVersion} has completed ");
            // States other than the three listed print nothing after the leading text.
            switch (p.Controller.CurrentState)
            {
                case ConfigState.Ended:
                    Console.WriteLine("successfully!");
                    break;
                case ConfigState.EndedWithWarnings:
                    Console.WriteLine("successfully but with warnings!");
                    break;
                case ConfigState.Error:
                    Console.WriteLine("unsuccessfully!  (Check log for more details)");
                    break;
            }
            ResetEvent.Set();
        }

        private void ConfigurationStarted(object sender, EventArgs e)
        {
            var controller = sender as ProductConfigurationController;
            if (controller == null)
                return;

            var p = controller.Package;
            Console.WriteLine();
            Console.WriteLine($"Configuring {p.NameWithVersion}  ");
            _stepTimer.Enabled = true;
        }

        private System.Timers.Timer _stepTimer;
        private readonly ConsoleSpinner _spinner;

        private void stepTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _spinner.Turn();
        }

        public bool SetData(Package package, List<ValueList> valueLists, out ResultCode result)
        {
            // Result stays Error for every failure path except a second config block, which is
            // reported as BadCommandLine.
            result = ResultCode.Error;
            if (valueLists == null || valueLists.Count == 0)
            {
                Console.WriteLine($"No changes given for {package.NameWithVersion}");
                return false;
            }

            bool foundConfigBlock = false;

            foreach (ValueList list in valueLists)
            {
                // Each ValueList is expected to carry a "type" entry; at most one "config" block
                // and any number of "user" blocks are accepted, and other types are ignored.
                switch (list["type"].ToString().ToLower())
                {
                    case "config":
                        if (foundConfigBlock)
                        {
                            Console.WriteLine($"{package.NameWithVersion} - Only one configuration block can be given.");
                            result = ResultCode.BadCommandLine;
                            return false;
                        }
                        if (!SetConfig(package, list))
                            return false;
                        foundConfigBlock = true;
                        break;
                    case "user":
                        if (!SetUser(package, list))
                            return false;
                        break;
                }
            }

            // Even fully valid input is rejected when the controller reports no change from the
            // current configuration.
            if (!package.Controller.HasConfigurationChanges())
            {
                Console.WriteLine($"No changes required for {package.NameWithVersion}");
                return false;
            }
            result = ResultCode.Success;
            return true;
        }

        private bool SetConfig(Package p, ValueList list)
        {
            ProductConfigurationController controller = p.Controller;

            if (list.Keys == null)
                return true;

            // The "type" entry is skipped in any letter case; for keys {type, port, server_id},
            // port and then server_id are set.
            var keys = from string key in list.Keys where !key.Equals("type", StringComparison.OrdinalIgnoreCase) select key;
            
            // All stops at the first setting that fails, so later settings are not applied while
            // earlier ones stay applied; values that are not strings are passed as null.
            return keys.All(key => TryToSetValue(controller, key, list[key] as string));
        }

        private bool SetUser(Package p, ValueList list)
        {
            // Users can only be added to packages that are not yet installed, and only when the
            // controller allows it.
            if (p.IsInstalled)
            {
                Console.WriteLine($"{p.NameWithVersion} - Users can only be specified when installing new products.");
                return false;
            }

            ProductConfigurationController controller = p.Controller;
            if (!controller.CanAddUsers)
            {
                Console.WriteLine($"Cannot add new users to {controller.Package.NameWithVersion}");
                return false;
            }

            string msg;
            if (!controller.AddUser(list, out msg))
            {
                Console.WriteLine($"{controller.Package.NameWithVersion} - {msg}");
                return false;
            }

            return true;
        }

        private bool TryToSetValue(ProductConfigurationController controller, string setting, string value)
        {
            string msg;
            // The setting is passed as a two-element name/value array.
            if (!controller.SetConfigurationValue(new[] { setting, value }, out msg))
            {
                Console.WriteLine($"{controller.Package.NameWithVersion} - {msg}");
                return false;
            }

            return true;
        }
    }
}
