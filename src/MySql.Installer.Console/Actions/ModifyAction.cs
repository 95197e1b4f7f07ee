/*
 * Implements the console modify command on top of PackageBasedAction. Each matched package gets
 * its feature string applied, and each feature item must carry a "+" or "-" prefix. A package is
 * queued for a Modify operation only if that parsing succeeds. After selection, packages whose
 * features did not change are dropped and disabled in the package manager. If no package is left,
 * their current feature trees are printed instead. During confirmation, each package is shown as
 * an indented feature tree with pending additions and removals marked.
 */
using MySql.Installer.Core.Package;
using MySql.Installer.Console.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MySql.Installer.Console.Actions
{
  /// <summary>
  /// MySQL Installer will modify the MySQL products deployed on a machine.
  /// </summary>
  public class ModifyAction : PackageBasedAction
  {
    public ModifyAction()
    {
      Keywords = new[] { "--modify", "modify" };
      CommandHelp = "Modify    - Modifies the features of installed products.";
      Action = "Modify";
      HelpMessage = Resources.Modify_Help;
    }

    /// <summary>
    /// A package is refused when any feature with a pending change is marked Required, so a
    /// required feature can never be toggled. A null package or a null feature list is refused as
    /// well.
    /// </summary>
    protected override bool CanExecuteAction(Package package)
    {
      return package != null && package.Features != null && !package.Features.Any(feature => feature.HasChanges() && feature.Required);
    }

    protected override string GetConfirmationHeading()
    {
      return Resources.ModifyActionModificationsToPerform;
    }

    protected override string GetPackageConfirmationMessage(Package p)
    {
      return GetFeatureTree(p);
    }

    protected override string GetPackageErrorMessage()
    {
      return Resources.ModifyActionPackageErrorMessage;
    }

    protected override void PostPackageSelection()
    {
      base.PostPackageSelection();
      ShowFeaturesIfNoChanges();
    }

    protected override void TryToAddPackage(Package p, string features, List<string> extraData)
    {
      // Passing true makes the "+" or "-" prefix mandatory for every feature item. A bad item sets
      // Result to BadCommandLine, and the early return then keeps the package out of the queue and
      // the list.
      SetPackageFeatureStates(p, true, features);
      if (Result != Console.Enums.ResultCode.Success)
        return;

      QueuePackage(p, Core.Enums.PackageAction.Modify);
      PackageList.Add(p);
    }

    private string GetFeatureTree(Package p)
    {
      StringBuilder s = new StringBuilder(p.NameWithVersion);
      s.AppendLine(":");
      // Top-level features start at 3 spaces, and each nesting level adds 3 more through the
      // recursive call.
      OutputFeatureList(p.Features, 3, s);
      return s.ToString();
    }

    private void OutputFeatureList(IEnumerable<PackageFeature> featureList, int indent, StringBuilder s)
    {
      // A feature without a title or without components is skipped together with its whole
      // subtree, because the recursion happens inside this loop.
      foreach (var feature in featureList.Where(feature => !String.IsNullOrEmpty(feature.Title) && feature.HasComponents))
      {
        for (int x = 0; x < indent; x++)
          s.Append(' ');

        var changedColumn = string.Empty;
        if (feature.HasChanges())
          changedColumn = feature.ProposedInstalled ? "  **To Be Added**" : "  **To Be Removed**";
        // The box shows the current Installed state, not the proposed one; the change column
        // carries the proposal. An example line is "   [X] ---Title(Required)  **To Be Removed**".
        s.Append("[" + (feature.Installed ? "X" : " ") + "] ");
        s.Append("---" + feature.Title);
        s.Append(feature.Required ? "(Required)" : string.Empty);
        s.AppendLine(changedColumn);
        OutputFeatureList(feature.Features, indent + 3, s);
      }
    }

    private void OutputFeatureTree(Package p)
    {
      System.Console.WriteLine(GetFeatureTree(p));
    }

    private void ShowFeaturesIfNoChanges()
    {
      if (PackageList.Count == 0)
        return;

      // ToList materializes the query before removal, since removing from PackageList while
      // enumerating the live query would throw.
      var toRemove = PackageList.Where(package => !package.HasFeatureChanges).ToList();
      foreach (var package in toRemove)
      {
        PackageList.Remove(package);
        PackageManager.EnablePackage(package, false);
      }

      // If at least one package still has changes, nothing is printed and only the changed
      // packages go on to confirmation.
      if (PackageList.Count > 0)
        return;

      System.Console.WriteLine(Resources.ModifyActionSelectedPackagesList);
      System.Console.WriteLine();
      foreach (var package in toRemove)
      {
        // When no feature string was given, the features may never have been loaded, so they are
        // fetched by product id before the tree is printed.
        if (package.Features == null || package.Features.Count == 0)
        {
          package.Features = PackageFeature.GetFeaturesForProduct(package.Id);
          package.SetFeatureStates();
        }
        OutputFeatureTree(package);
      }
    }
  }
}
