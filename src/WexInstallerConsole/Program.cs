/*
 * Entry point of the console installer. It refuses to start when another process with the same
 * name is running, then picks the license mode, either from an optional leading argument or from
 * the most recent last-run date. Next it loads the installer configuration and product catalog,
 * updating the manifest first unless "update" is on the command line. Finally it selects the
 * command named by the first remaining argument, "status" by default, hands it the rest as
 * arguments and returns its ResultCode as the exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using WexInstaller.Core;
using WexInstaller.Core.Classes;
using WexInstaller.Core.Extensions;
using WexInstallerConsole.Actions;

namespace WexInstallerConsole
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            // The raw command line is tokenized here and its first token, the program path, is
            // skipped on the next line.
            IEnumerable<string> argsArray = Environment.CommandLine.SplitWithTokenizer(" ", false);
            argsArray = argsArray.Skip(1).ToArray();
            // The count includes this process, so a value above one means another instance is
            // running.
            int processCount = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count();
            if (processCount > 1)
            {
                Console.WriteLine(Properties.Resources.AppAlreadyRunning);
                return (int)ResultCode.Error;
            }
            
            Console.WriteLine(Properties.Resources.InitStartLine);
            ProductManager.ActionStart += ProductManager_ActionStart;

            var list = new List<string>(argsArray);
            if (!Initialize(list))
                return (int)ResultCode.BadCommandLine;

            Console.WriteLine(Properties.Resources.LicenseMode, InstallerConfiguration.License);
            Console.WriteLine();
            // An "update" token anywhere in the arguments, in any case, turns off the
            // first-install check and the manifest upgrade during loading.
            ResultCode result = LoadConfigAndProducts(!list.Contains("update", StringComparer.OrdinalIgnoreCase));
            if (result != ResultCode.Success)
            {
                Console.WriteLine(Properties.Resources.InitializationFailed);
                return (int)result;
            }
            Console.WriteLine(Properties.Resources.InitEndLine);

            // Initialize has already removed a leading license name, so "mos configure x" runs
            // configure with arguments [x].
            BaseAction actionChoice = GetAction(list.Count > 0 ? list[0] : "status");
            if (actionChoice == null)
                return (int)ResultCode.BadCommandLine;

            if (list.Count > 0)
                list.RemoveAt(0);
            actionChoice.Arguments = list;

            return (int)actionChoice.DoAction();
        }

        private static bool Initialize(List<string> args)
        {
            if (args.Count > 0)
            {
                LicenseType overrideType;
                // Enum.TryParse ignores case here, so "community" or "MOS" as the first argument
                // forces that license and is consumed; this path does not record a run date.
                if (Enum.TryParse(args[0], true, out overrideType))
                {
                    args.RemoveAt(0);
                    InstallerConfiguration.License = overrideType;
                    return true;
                }
            }

            DateTime communityRun = Utilities.GetLastRunDate(LicenseType.Community);
            DateTime mosRun = Utilities.GetLastRunDate(LicenseType.MOS);
            // The license last run wins; equal dates choose MOS because the comparison is strict.
            InstallerConfiguration.License = communityRun > mosRun ? LicenseType.Community : LicenseType.MOS;
            Utilities.SetLastRunDate(InstallerConfiguration.License);
            return true;
        }

        private static ResultCode LoadConfigAndProducts(bool applyConfigIfNeeded)
        {
            try
            {
                // The first-install check runs before InstallerConfiguration.Load, and the upgrade
                // after it, downloading a manifest when the product cache is empty.
                if (applyConfigIfNeeded)
                    CheckForInitialInstall();

                InstallerConfiguration.Load();

                var failed = false;
                if (applyConfigIfNeeded)
                    failed = !CheckForUpgrade(true, InstallerConfiguration.IsProductCacheEmpty);

                if (failed || !ProductManager.LoadProducts())
                    return ResultCode.Error;

                // Configuration is saved only after the manifest and products have loaded.
                InstallerConfiguration.Save();

                Console.WriteLine(Properties.Resources.CatalogLastUpdate, InstallerConfiguration.Settings.LastCatalogCheck);

                return ResultCode.Success;
            }
            catch (Exception e)
            {
                // Any exception, including the corrupted-installation error from
                // CheckForInitialInstall, becomes Error with its message on standard error.
                ShowError(string.Format(Properties.Resources.UnableToLoadConfigAndProducts, e.Message));
                return ResultCode.Error;
            }
        }

        private static bool CheckForInitialInstall()
        {
            // a manifest directory holding a manifest means this is not a first time install
            if (Directory.Exists(InstallerConfiguration.ManifestDirectory) && 
                Directory.GetFiles(InstallerConfiguration.ManifestDirectory).Any(f => !f.Contains("config.xml")))
                return true;

            // we don't have a manifest folder, so we are probably doing a first time install.  We need to look for the temp files.
            if (!File.Exists(InstallerConfiguration.TempManifestOldHomeDir) &&
                !File.Exists(InstallerConfiguration.TempManifest))
                throw new InvalidOperationException(Properties.Resources.InstallationCorrupted);

            // A first install updates from the temporary manifest without saving changes.
            return CheckForUpgrade(false);
        }
        
        private static bool CheckForUpgrade(bool saveChanges, bool downloadManifest = false)
        {
            Console.WriteLine("Attempting to update manifest.");

            var updater = new ManifestUpdater(downloadManifest, false, saveChanges);
            updater.Update();
            // The update counts as failed when the updater asks the program to close.
            return !updater.ShouldClose;
        }
        
        private static void ProductManager_ActionStart(string action)
        {
            Console.WriteLine(action);
        }

        private static int ShowHelp(string message)
        {
            Console.Error.WriteLine(message);

            return 1;
        }

        private static void ShowError(string message)
        {
            Console.Error.WriteLine();
            Console.Error.WriteLine(message);
        }

        private static BaseAction GetAction(string actionName)
        {
            List<BaseAction> actions = BaseAction.GetAll();
            var keyword = actionName.ToLower();
            foreach (BaseAction action in actions)
            {
                // Keywords are matched exactly after lowercasing; an unknown name prints a message
                // and returns null, which Main reports as BadCommandLine.
                if (action.Keywords.Contains(keyword))
                    return action;
            }

            Console.WriteLine(Properties.Resources.UnsupportedAction, actionName);
            return null;
        }
    }
}
