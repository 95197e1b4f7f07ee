/*
 * Changes which features of installed products are installed, from arguments of the form
 * name:+feature;-feature. Each argument sets proposed feature states and queues a Modify
 * operation. After selection, packages with no feature changes are dropped from PackageList and
 * disabled in the package manager. When every selected package is unchanged, their feature trees
 * are printed instead. The same tree text serves as each package's confirmation message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WexInstaller.Core;
using WexInstaller.Core.Connector;
using WexInstaller.Core.Enums;

namespace WexInstallerConsole.Actions
{
    public class ModifyAction : PackageBasedAction
    {
        public ModifyAction()
        {
            Keywords = new string[] { "modify" };
            CommandHelp = "Modify    - Modifies the features of installed products.";
            AddSilent();
            Action = "Modify";
            HelpMessage = Properties.Resources.Modify_Help;
        }

        protected override void PostPackageSelection()
        {
            base.PostPackageSelection();
            ShowFeaturesIfNoChanges();
        }

        private void ShowFeaturesIfNoChanges()
        {
            if (PackageList.Count == 0)
                return;

            List<Package> noChangeList = new List<Package>();
            foreach (Package p in PackageList)
            {
                if (!p.HasFeatureChanges())
                    noChangeList.Add(p);
            }

            // Removal happens in a second loop because PackageList cannot be changed while it is
            // being enumerated.
            foreach (Package p in noChangeList)
            {
                PackageList.Remove(p);
                PackageManager.EnablePackage(p, false);
            }
            // The trees are shown only when nothing is left to modify, so the user can see the
            // current feature states.
            if (PackageList.Count > 0)
                return;

            Console.WriteLine("Here are the packages you selected with their feature list:\r\n");
            foreach (Package p in noChangeList)
            {
                OutputFeatureTree(p);
            }
        }

        private void OutputFeatureTree(Package p)
        {
            Console.WriteLine(GetFeatureTree(p));
        }

        private string GetFeatureTree(Package p)
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine(p.NameWithVersion + ":");
            // Top-level features start at three spaces of indent, and each level below adds three
            // more.
            OutputFeatureList(p.Features, 3, s);
            return s.ToString();
        }

        private void OutputFeatureList(List<PackageFeature> featureList, int indent, StringBuilder s)
        {
            foreach (PackageFeature f in featureList)
            {
                // A feature without a title or without components is skipped together with all its
                // children.
                if (!string.IsNullOrEmpty(f.Title) && f.HasComponents)
                {
                    for (int i = 0; i < indent; i++)
                        s.Append(' ');
                    string changes = "";
                    // When HasChanges reports a change, the proposed state picks the label. For
                    // example, an installed feature proposed off prints '   [X] ---Docs  **To Be
                    // Removed**'.
                    if (f.HasChanges())
                        changes = f.ProposedInstalled ? 
                            "  **To Be Added**" : "  **To Be Removed**";
                    s.Append("[" + (f.Installed ? "X" : " ") + "] ");
                    s.AppendLine("---" + f.Title + changes);
                    OutputFeatureList(f.Features, indent + 3, s);
                }
            }
        }

        protected override void TryToAddPackage(Package p, string features, List<string> extraData)
        {
            // prefixRequired is true, so each feature item must start with '+' or '-'. A failure
            // leaves the package unqueued.
            SetPackageFeatureStates(p, true, features);
            if (Result != ResultCode.Success)
                return;

            QueuePackage(p, PackageAction.Modify);
            PackageList.Add(p);
            return;
        }

        protected override string GetConfirmationHeading()
        {
            return "The following modifications will be performed.";
        }

        protected override string GetPackageConfirmationMessage(Package p)
        {
            return GetFeatureTree(p);
        }
    }
}
