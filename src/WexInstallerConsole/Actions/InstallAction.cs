/*
 * Installs the chosen products, either from a -type setup type or from package arguments, then
 * runs configuration once the install queue finishes. PrePackageSelection expands a setup type
 * into packages, and each command-line argument then goes through TryToAddPackage; both paths add
 * to PackageList and queue an Install operation. Option strings given with a package go to the
 * shared Configurator, whose ConfigureProducts runs after the installs end. With -showsettings,
 * the selected packages are only listed with their settings, and the list is then emptied.
 */
using System;
using System.Collections.Generic;
using WexInstaller.Core;
using WexInstaller.Core.Classes;
using WexInstaller.Core.Enums;
using WexInstaller.Core.Connector;
using WexInstaller.Core.Extensions;
using WexInstaller.Core.Controllers;
using WexInstaller.Core.MscaExtensions;

namespace WexInstallerConsole.Actions
{
    public class InstallAction : PackageBasedAction
    {
        /// <summary>
        /// The -type switch takes a value, and the third argument lists the setup type names.
        /// CheckSetupType validates the value.
        /// </summary>
        ActionSwitch _setupType = new ActionSwitch("-type", true, "Developer,Server,Client,Full,Custom");
        ActionSwitch _showSettings = new ActionSwitch("-showsettings", false);
        ActionSwitch _installOnlyGaProducts = new ActionSwitch("-only_ga_products", false);
        /// <summary>
        /// Collects per-package configuration values while arguments are parsed, then configures
        /// those products after the install queue ends.
        /// </summary>
        Configurator _configurator = new Configurator();

        public InstallAction()
        {
            Keywords = new string[] {"install"};
            CommandHelp = "Install   - Install and configure one or more available MySQL programs.";
            AddSilent();
            AddMOSSwitches();
            Switches.Add(_setupType);
            Switches.Add(_showSettings);
            Switches.Add(_installOnlyGaProducts);
            Action = "Install";
            HelpMessage = Properties.Resources.Install_Help;
            RequiresElevation = true;
        }

        protected override void PrePackageSelection()
        {
            base.PrePackageSelection();
            CheckSetupType();
        }

        protected override void PostPackageSelection()
        {
            base.PostPackageSelection();
            // Runs only when something was selected, so a -showsettings run that matched nothing
            // prints nothing.
            if (_showSettings.IsPresent && PackageList.Count > 0)
                ShowProductSettings();            
        }

        void ShowProductSettings()
        {
            Console.WriteLine("Here are the available settings for your selected products.\r\n\r\n");
            foreach (Package package in PackageList)
            {
                Console.WriteLine(package.NameWithVersion);
                // A package without a Controller is initialized first, because its Settings are
                // read on the next line.
                if (package.Controller == null)
                    package.Initialize();
                Console.WriteLine(package.Controller.Settings.GenerateHelpString());
                Console.WriteLine("");
            }
            // Emptying the list leaves nothing to confirm. Without -silent, Confirm then returns
            // false and nothing is started.
            PackageList.Clear();
        }

        protected override void QueueFinished(object sender, EventArgs e)
        {
            base.QueueFinished(sender, e);
            Console.Write("Product installations done.\r\n\r\n");
            // Runs after the base handler has signalled the waiting thread. Products that received
            // value lists in TryToAddPackage are configured here.
            _configurator.ConfigureProducts(ConfigurationType.Configure);
        }

        bool CheckSetupType()
        {
            if (!_setupType.IsPresent)
                return true;

            // Result is set to BadCommandLine up front, so every early return below leaves that
            // code for DoAction to stop on. Only the final step sets it back to Success.
            Result = ResultCode.BadCommandLine;
            string st = _setupType.Value.ToLower();
            if (st != "custom" && Arguments.Count > 0)
            {
                Console.WriteLine("A non-custom SetupType cannot be combined with a custom install list.");
                return false;
            }

            // A setup type other than custom is refused when any package at all is installed,
            // whatever its license.
            if (ProductManager.InstalledPackages.Count > 0 && _setupType.Value.ToLower() != "custom")
            {
                Console.WriteLine("A non-custom SetupType cannot be used when products are installed.");
                return false;
            }

            SetupType setupType = SetupType.FromString(st);
            if (setupType == null)
            {
                Console.WriteLine(st + " is not a valid setup type");
                return false;
            }

            // Stored in the shared configuration before the package list is built, because the
            // same flag is passed to GetPackageListForSetupType.
            InstallerConfiguration.Instance.InstallOnlyGaProducts = _installOnlyGaProducts.IsPresent;
            if (st == "custom" && _installOnlyGaProducts.IsPresent)
            {
                Console.WriteLine("The flag -only_ga_product will be ignored " +
                                 "becasue it doesn't apply for a Custom installation.");

            }

            // otherwise, we have valid setup type
            List<Package> packages = ProductManager.GetPackageListForSetupType(
                                     setupType, 
                                     InstallerConfiguration.Instance.InstallOnlyGaProducts);
            if (packages == null)
            {
                Console.WriteLine("Unable to determine proper package list for setup type " + setupType.Name);
                return false;
            }

            // A package whose requirement fails is reported and left out. The rest are queued
            // without initialization or feature choices.
            foreach (Package package in packages)
            {
                if (CheckRequirement(package))
                {
                    PackageList.Add(package);
                    QueuePackage(package, PackageAction.Install);
                }
            }
            Result = ResultCode.Success;
            return true;
        }

        /// <summary>
        /// A missing requirement counts as met. Otherwise it prints the package name and the
        /// requirement's fail message and returns false.
        /// </summary>
        bool CheckRequirement(Package p)
        {
            if (p.Requirement == null)
                return true;

            if (p.Requirement.IsMet())
                return true;

            Console.WriteLine(string.Format(
                "Package {0} cannot be installed due to failing requirement.",
                p.NameWithVersion));
            Console.WriteLine("     " + p.Requirement.FailMessage());
            return false;
        }

        protected override void TryToAddPackage(Package p, string features, List<string> extraData)
        {
            p.Initialize();
            // With -showsettings the package is added without requirement, feature or option
            // checks, so that only its settings get listed.
            if (!_showSettings.IsPresent)
            {
                // A failing requirement skips the package without changing Result, so the
                // remaining arguments are still processed.
                if (!CheckRequirement(p)) return;

                CheckFeatures(p, features);
                if (Result != ResultCode.Success)
                    return;

                // Extra colon-separated parts become value lists. A parse error there sets
                // BadCommandLine, and GetPackageList then clears PackageList and stops.
                List<ValueList> valueLists = GetValueListsFromString(p, extraData);
                if (valueLists != null && valueLists.Count > 0)
                {
                    // A value list the configurator refuses marks the run as Error.
                    if (!_configurator.TryToAdd(p, valueLists))
                        Result = ResultCode.Error;
                }
            }
            PackageList.Add(p);
            QueuePackage(p, PackageAction.Install);
        }
    
        private void CheckFeatures(Package p, string features)
        {
            // An empty feature part or '*' proposes every top-level feature for install. Otherwise
            // items may omit the +/- prefix and default to install, e.g. 'docs;-samples'.
            if (string.IsNullOrEmpty(features) || features == "*")
            {
                foreach (PackageFeature feature in p.Features)
                {
                    feature.ProposedInstalled = true;
                }
            }
            else
            {
                SetPackageFeatureStates(p, false, features);
            }
        }

        protected override string GetConfirmationHeading()
        {
            return "The following products will be installed.";
        }
    }
}
