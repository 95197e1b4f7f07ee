/*
 * Implements the "configure" command for installed products. As each package is selected, its
 * configuration text and any extra arguments are turned into value lists and checked by a
 * Configurator, which keeps the package only if the values apply. With -showsettings, packages are
 * only collected, and after selection their controllers' available settings are printed and the
 * list is emptied. Start then runs the Configurator over every accepted package.
 */
using System;
using System.Collections.Generic;
using WexInstaller.Core;
using WexInstaller.Core.Controllers;
using WexInstaller.Core.Enums;

namespace WexInstallerConsole.Actions
{
    public class ConfigureAction : PackageBasedAction
    {
        private ActionSwitch showSettings = new ActionSwitch("-showsettings", false);

        private Configurator configurator = new Configurator();

        public ConfigureAction()
        {
            Keywords = new string[1] { "configure" };
            CommandHelp = "Configure - Configures one or more of your installed programs.";
            this.AddSilent();
            Switches.Add(showSettings);
            HelpMessage = Properties.Resources.Configure_Help;
            RequiresElevation = true;
            // Clears a flag inherited from PackageBasedAction so that features cannot be named for
            // this command.
            canSpecifyFeatures = false;
        }

        protected override void PostPackageSelection()
        {
            base.PostPackageSelection();
            if (this.PackageList.Count == 0)
            {
                Console.WriteLine("No products given");
                return;
            }
            if (this.showSettings.IsPresent)
                this.ShowControllerSettings();
        }

        protected override void Start()
        {
            configurator.ConfigureProducts(ConfigurationType.Custom);
        }

        private void ShowControllerSettings()
        {
            if (this.PackageList.Count == 0)
                return;

            Console.WriteLine("Here are the available settings for your selected products.\r\n\r\n");
            foreach (var package in PackageList)
            {
                Console.WriteLine(package.NameWithVersion);
                Console.WriteLine(package.Controller.Settings.GenerateHelpString());
                Console.WriteLine("");
            }
            // Empties PackageList so that, after the listing, the selection holds no packages.
            this.PackageList.Clear();
        }

        protected override void TryToAddPackage(Package package, string configData, List<string> extraData)
        {
            // The package is added first and removed again if its values cannot be parsed or the
            // Configurator rejects them.
            this.PackageList.Add(package);
            if (this.showSettings.IsPresent)
                return;

            if (extraData == null)
                extraData = new List<string>();
            // The configuration text goes in front of the extra arguments so all of them are
            // parsed together as one set of value lists; a null list is replaced first so Insert
            // works.
            extraData.Insert(0, configData);
            List<ValueList> valueLists = GetValueListsFromString(package, extraData);
            if (valueLists == null)
            {
                this.PackageList.Remove(package);
            }
            else
            {
                if (!this.configurator.TryToAdd(package, valueLists))
                    this.PackageList.Remove(package);
            }
        }

        protected override string GetPackageConfirmationMessage(Package p)
        {
            return string.Format("    {0}", p.NameWithVersion);
        }

        protected override string GetConfirmationHeading()
        {
            return "The following products will be configured.";
        }
    }
}
