/*
 * Drives the flow shared by the package commands: parse arguments into packages, confirm with the
 * user, download what is missing, then run the package manager's queue. DoAction calls
 * PrePackageSelection, GetPackageList, PostPackageSelection and Confirm in order, and stops as
 * soon as Result is not Success. Subclasses hook in by overriding those steps and TryToAddPackage.
 * PackageList holds what the user confirms, while QueuePackage records the operations in
 * PackageManager. Start blocks on one ManualResetEvent, which the download queue sets first and
 * the package queue sets second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WexInstaller.Core.Classes;
using WexInstaller.Core.Extensions;
using WexInstaller.Core.Controllers;
using WexInstaller.Core;
using System.Threading;
using WexInstaller.Core.Connector;
using WexInstaller.Core.Enums;

namespace WexInstallerConsole.Actions
{
    public abstract class PackageBasedAction : BaseAction
    {
        /// <summary>
        /// The last progress percentage printed as dots, always a multiple of five. It is reset
        /// whenever a package or a download starts.
        /// </summary>
        protected int progressReported;
        /// <summary>
        /// Packages shown for confirmation. A subclass may list a different package from the one it
        /// queues, as UpgradeAction does.
        /// </summary>
        protected List<Package> PackageList = new List<Package>();
        protected PackageManager PackageManager = new PackageManager();
        /// <summary>
        /// Set when the download queue or the package queue finishes. Start waits on it twice.
        /// </summary>
        protected ManualResetEvent resetEvent = new ManualResetEvent(false);
        protected bool canSpecifyFeatures = true;

        public PackageBasedAction() 
        {
            PackageManager = new PackageManager();
            PackageManager.QueueStarted += QueueStarted;
            PackageManager.QueueFinished += QueueFinished;
            PackageManager.PackageStarted += PackageStarted;
            PackageManager.PackageFinished += PackageFinished;
            PackageManager.StatusChanged += StatusChanged;
            // The -continue switch is stored in ContinueOnError for subclasses to consult.
            Switches.Add(ContinueOnError = new ActionSwitch("-continue", false));
        }

        public override ResultCode DoAction()
        {
            Result = base.DoAction();
            if (Result != ResultCode.Success)
                return Result;

            PrePackageSelection();
            if (Result != ResultCode.Success)
                return Result;

            // handle our package list
            if(Arguments.Count > 0)
                GetPackageList(); 
            
            // show confirmation, etc
            PostPackageSelection();
            if (Result != ResultCode.Success)
                return Result;

            // Start runs only when Confirm agrees. A refusal still returns the current Result.
            if (Confirm())
                Start();
            
            return Result;
        }

        protected virtual void PrePackageSelection()
        {            
        }

        protected virtual void PostPackageSelection()
        {
        }

        protected virtual void Start()
        {
            // Downloads finish on other threads. The first wait ends when DownloadQueueFinished
            // sets the event.
            DownloadIfNecessary();
            resetEvent.WaitOne();
            // The reset must come before the package queue starts, otherwise the second wait would
            // return at once from the download signal.
            resetEvent.Reset();
            PackageManager.Start();
            resetEvent.WaitOne();
        }

        protected void QueuePackage(Package p, PackageAction action)
        {
            PackageManager.QueuePackage(p, action);
        }

        void StatusChanged(PackageStatusEventArgs args)
        {
            // Only Downloading status updates print dots, and none are printed once 100 percent is
            // reached.
            if (args.Status != PackageStatus.Downloading || progressReported >= 100)
                return;

            // One dot is printed per whole five-percent step. For example, progress 23 from 0
            // prints four dots and leaves progressReported at 20; progress 41 then prints four
            // more, up to 40.
            while (args.Progress - progressReported >= 5)
            {
                Console.Write(".");
                progressReported += 5;
            }
            if (progressReported >= 100)
                Console.WriteLine("");
        }

        protected virtual void PackageFinished(PackageStatusEventArgs args)
        {
            // Any status other than Complete is reported as failed.
            Console.WriteLine(args.Status == PackageStatus.Complete ? "done!" : "failed!");
        }

        protected virtual void PackageStarted(PackageStatusEventArgs args)
        {
            progressReported = 0;
            Console.Write(args.ToString());
        }

        protected virtual void QueueFinished(object sender, EventArgs e)
        {
            resetEvent.Set();
        }

        protected virtual void QueueStarted(object sender, EventArgs e)
        {
            // do nothing
        }

        void DownloadIfNecessary()
        {
            WexInstaller.Core.DownloadManager dm = new WexInstaller.Core.DownloadManager();
            // The switch object may be null, so both its existence and its presence are checked
            // before its value is used.
            if(MOSUser != null && MOSUser.IsPresent)
                dm.MosUser = MOSUser.Value;
            foreach (PackageOperation po in PackageManager.PackageList)
            {
                // An Install operation fetches its own package and an Upgrade operation fetches
                // the package's UpgradeTarget. Other actions download nothing.
                if (po.Action == PackageAction.Install && !po.Package.InCache())
                {
                    dm.Add(po.Package);
                }
                else if (po.Action == PackageAction.Upgrade && !po.Package.UpgradeTarget.InCache())
                {
                    dm.Add(po.Package.UpgradeTarget);
                }
            }
            // With nothing to download, the finish handler is called directly so that Start's
            // first wait still ends.
            if (dm.NumQueued == 0)
            {
                DownloadQueueFinished(null, EventArgs.Empty);
                return;
            }

            dm.DownloadStarted += DownloadStarted;
            dm.DownloadFinished += DownloadFinished;
            dm.DownloadProgress += DownloadProgress;
            dm.QueueFinished += DownloadQueueFinished;
            dm.Start(false);
        }

        void DownloadQueueFinished(object sender, EventArgs e)
        {
            resetEvent.Set();
        }

        void DownloadProgress(Package p, int progress)
        {
            if (progressReported >= 100)
                return;
            
            while (progress - progressReported >= 5)
            {
                Console.Write(".");
                progressReported += 5;
            }
        }

        void DownloadFinished(Package p, Exception ex, bool cancelled, bool skipped)
        {
            // A failed download disables the package in the package manager, which matches the
            // printed notice that it will be skipped.
            if (ex != null)
            {
                Console.WriteLine("  Failed!");
                Console.WriteLine(string.Format("{0} download failed.  Will be skipped.",
                     p.NameWithVersion));
                PackageManager.EnablePackage(p, false);
                return;
            }
            Console.WriteLine("Done!");
        }

        void DownloadStarted(Package p, string url)
        {
            progressReported = 0;
            Console.Write("Downloading " + p.NameWithVersion);
        }

        protected void GetPackageList()
        {
            // The first argument that fails stops parsing and empties PackageList, so nothing is
            // offered for confirmation.
            foreach (string s in Arguments)
            {
                ProcessPackageArgument(s);
                if (Result != ResultCode.Success)
                {
                    PackageList.Clear();
                    return;
                }
            }
        }

        private void ProcessPackageArgument(string package)
        {
            // For example, 'server;8.0:docs:opt1:opt2' gives the search pattern 'server;8.0', the
            // feature text 'docs' and the extra data opt1 and opt2.
            string[] parts = package.SplitWithTokenizer(":").ToArray();
            Package matchingPackage = GetMatchingPackage(parts[0]);
            if (matchingPackage == null)
            {
                Console.WriteLine("Unable to find any products that match " + parts[0]);
                Result = ResultCode.BadCommandLine;
                return;
            }

            List<string> data = new List<string>();
            int i = 2;
            while (parts.Length > i)
                data.Add(parts[i++]);
            // A missing feature part is passed as null. No extra parts also gives null rather than
            // an empty list.
            TryToAddPackage(matchingPackage, parts.Length>=2 ? parts[1] : null, data.Count > 0 ? data : null);
        }

        /// <summary>
        /// Subclasses decide whether to add and queue the package, and they may set Result to stop
        /// further parsing.
        /// </summary>
        protected virtual void TryToAddPackage(Package p, string features, List<string> extraData)
        {
            // nothing by default
        }

        protected List<ValueList> GetValueListsFromString(Package p, List<string> valueStrings)
        {
            // Null input means no options and returns null without touching Result.
            if (valueStrings == null) return null;

            List<ValueList> retlist = new List<ValueList>();
            // Empty strings are skipped, and each remaining string is parsed into its own
            // ValueList.
            foreach (var option in (from o in valueStrings where !string.IsNullOrEmpty(o) select o))
            {
                ValueList valueList = new ValueList();
                if (!valueList.Parse(option))
                {
                    Console.WriteLine(string.Format("{0} - Error parsing option string '{1}'",
                            p.NameWithVersion, option));
                    // One bad option string rejects all options for the package by returning null.
                    Result = ResultCode.BadCommandLine;
                    return null;
                }
                // A value list without a 'type' key defaults to type 'config'.
                if (!valueList.ContainsKey("type"))
                    valueList["type"] = "config";
                retlist.Add(valueList);
            }
            return retlist;
        }

        private Package GetMatchingPackage(string pattern)
        {
            // Install searches the whole manifest. Every other action searches only installed
            // packages.
            IEnumerable<Package> matches = Action == "Install" ? 
                GetAllMatches(pattern) : GetInstalledMatches(pattern);
            // With -silent, an ambiguous pattern is refused instead of prompting, and the null
            // return makes the caller report no match.
            if (Silent.IsPresent && matches.Count() > 1)
            {
                Console.WriteLine("More than one package matches '" + pattern +
                    "' and the silent flag was given.  Skipping.");
                return null;
            }
            foreach (Package p in matches)
            {
                // With several matches, each is offered in turn. Only 'n' or 'N' declines and
                // moves on, any other reply picks that package, and declining all of them returns
                // null.
                if (matches.Count() > 1)
                {
                    Console.Write(string.Format("{0} {1}-{2}? [Y/N]", 
                        Action, p.NameWithVersion, p.Architecture.ToString()));
                    string resp = Console.ReadLine();
                    if (resp == "n" || resp == "N")
                        continue;
                    return p;
                }
                return p;
            }
            return null;
        }

        IEnumerable<Package> GetMatches(IEnumerable<Package> listToSearch, string pattern)
        {
            // The pattern is name;version;arch, e.g. 'server;8.0;x64'. The name and architecture
            // are compared lower-cased. The version is checked when there are at least two parts,
            // and the architecture only when there are exactly three.
            string lowerPattern = pattern.ToLower();
            string[] parts = lowerPattern.Split(new char[] { ';' });
            string ver = parts.Length >= 2 ? parts[1] : null;
            string arch = parts.Length == 3 ? parts[2] : null;
            foreach (Package package in listToSearch)
            {
                // Packages already chosen are excluded, so a repeated argument cannot select the
                // same package twice.
                if (PackageList.Contains(package)) continue;
                if (package.License != InstallerConfiguration.License) continue;
                if (!package.NameWithVersion.ToLower().Contains(parts[0])) continue;
                if (ver != null && !package.Version.Contains(ver)) continue;
                if (arch != null && !package.Architecture.ToString().ToLower().Contains(arch)) continue;
                // Packages for a different machine architecture never match, whatever the pattern
                // says.
                if (!package.MatchesCurrentArchitecture()) continue;
                yield return package;
            }
        }

        protected IEnumerable<Package> GetInstalledMatches(string pattern)
        {
            return GetMatches(ProductManager.InstalledPackages, pattern);
        }

        protected IEnumerable<Package> GetAllMatches(string pattern)
        {
            return GetMatches(ProductManager.Manifest.ByPackageCode.Values, pattern);
        }

        protected void SetPackageFeatureStates(Package p, bool prefixRequired, string featureString)
        {
            if (string.IsNullOrEmpty(featureString)) return;
            // Items are split on ';' and empty items are dropped. For example, '+docs;-samples'
            // proposes docs for install and samples for removal. When prefixes are not required, a
            // bare name means install.
            string[] list = featureString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in list)
            {
                string featureName = item;
                if (prefixRequired && !featureName.StartsWith("-") && !featureName.StartsWith("+"))
                {
                    Console.WriteLine("Feature '" + item + "' must be prefixed with either '-' or '+'.");
                    Result = ResultCode.BadCommandLine;
                    return;
                }
                // RemoveEmptyEntries guarantees that each item has at least one character here.
                bool removeFeature = featureName[0] == '-';
                if (featureName[0] == '-' || featureName[0] == '+')
                    featureName = item.Substring(1);
                List<PackageFeature> features = p.GetFeatures(featureName, true);
                // A name that matches no feature stops processing with BadCommandLine. Items
                // already applied keep their new states.
                if (features.Count == 0)
                {
                    Console.WriteLine(p.NameWithVersion + ": No features match '" + featureName + "'");
                    Result = ResultCode.BadCommandLine;
                    return;
                }
                foreach (PackageFeature pf in features)
                {
                    pf.ProposedInstalled = !removeFeature;
                }
            }
        }

        protected virtual string GetConfirmationHeading()
        {
            return null;
        }

        protected virtual string GetPackageConfirmationMessage(Package p)
        {
            return string.Format("    {0}-{1}", p.NameWithVersion, p.Architecture.ToString());
        }

        protected bool Confirm()
        {
            // Silent mode skips the prompt and returns true, even when PackageList is empty.
            if (Silent.IsPresent)
                return true;

            if (PackageList.Count == 0)
                return false;

            Console.WriteLine(GetConfirmationHeading());
            foreach (Package p in PackageList)
            {
                Console.WriteLine(GetPackageConfirmationMessage(p));
            }
            Console.Write("Press [Y] to continue, any other character to abort.");
            string response = Console.ReadLine();
            // Only 'Y' or 'y' continues. An empty line or the end of input aborts.
            if (response != "Y" && response != "y")
                return false;
            return true;
        }
    }
}
