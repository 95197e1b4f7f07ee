/*
 * Drives the package-based console actions, such as install, modify and remove, that subclasses
 * build on. DoAction runs the base checks, PrePackageSelection, then matches each
 * "pattern:features:extra…" argument to one package, and then runs PostPackageSelection, Confirm
 * and Start before saving the log. The Result property is the shared error channel, and any step
 * that sets it to a value other than Success stops the later steps. Start first downloads uncached
 * install and upgrade packages and then runs the PackageManager queue, and both phases signal the
 * shared ResetEvent that Start waits on. Feature strings are remembered per package so they can be
 * reapplied when that package's download finishes.
 */
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Common;
using MySql.Installer.Core.Controllers;
using MySql.Installer.Core.Interfaces;
using MySql.Installer.Core.Package;
using MySql.Installer.Core.Product;
using MySql.Installer.Console.Properties;
using MySql.Utility.Classes.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MySql.Installer.Console.Enums;
using Action = System.Action;
using Environment = System.Environment;
using MySql.Installer.Core.Enums;
using MySql.Utility.Classes;

namespace MySql.Installer.Console.Actions
{
  /// <summary>
  /// This class contains the base logic for manipulating packages.
  /// </summary>
  public abstract class PackageBasedAction : BaseAction
  {
    /// <summary>
    /// One period is printed for every 5 percent of progress, so a complete bar is 20 periods.
    /// </summary>
    private const string PERIOD = ".";

    /// <summary>
    /// A new instance is created on each DownloadIfNecessary call, and DownloadFinished uses it to
    /// requeue failed downloads and lower concurrency.
    /// </summary>
    private DownloadManager _downloadManager;

    /// <summary>
    /// Holds the feature string of the argument being processed, or of the package whose download
    /// just finished. SetPackageFeatureStates and CheckFeatures read it, and QueueFinished clears
    /// it.
    /// </summary>
    private string _features;

    /// <summary>
    /// The features given for each package, taken up again once the package is downloaded.
    /// </summary>
    private readonly Dictionary<Package, string> _packageFeatures = new Dictionary<Package, string>();

    /// <summary>
    /// The PackageManager events are wired once here. ResetEvent starts unsignaled, so Start blocks
    /// until a download or queue completion sets it.
    /// </summary>
    protected PackageBasedAction()
    {
      _downloadManager = null;
      CanSpecifyFeatures = true;
      PackageList = new List<Package>();
      PackageManager = new PackageManager(false);
      ResetEvent = new ManualResetEvent(false);
      PackageManager.QueueStarted += QueueStarted;
      PackageManager.QueueFinished += QueueFinished;
      PackageManager.PackageStarted += PackageStarted;
      PackageManager.PackageFinished += PackageFinished;
      PackageManager.StatusChanged += StatusChanged;
      Options.Add(ContinueOnError = new ActionOption("continue", new[] { "-continue" }, false));
    }

    /// <summary>
    /// Gets or sets a flag indicating whether this instance supports the specification of product features.
    /// </summary>
    protected bool CanSpecifyFeatures { get; set; }

    /// <summary>
    /// Holds the packages chosen for the action. GetMatches skips anything already in this list, so
    /// the same package cannot be selected twice.
    /// </summary>
    protected List<Package> PackageList { get; set; }

    protected PackageManager PackageManager { get; set; }

    /// <summary>
    /// Record the amount of progress that has been written to the console.
    /// </summary>
    protected int ProgressReported { get; set; }

    /// <summary>
    /// DownloadQueueFinished and QueueFinished signal this event, and Start waits on it once for
    /// each phase.
    /// </summary>
    protected ManualResetEvent ResetEvent { get; set; }

    /// <summary>
    /// Performs the main package based action of Install, Modify, and Remove.
    /// </summary>
    /// <returns>The result of the action.</returns>
    public override ResultCode DoAction()
    {
      Result = base.DoAction();
      if (Result != ResultCode.Success)
        return Result;

      PrePackageSelection();
      if (Result != ResultCode.Success)
        return Result;

      // With no arguments, the list keeps only what PrePackageSelection added, such as the "*"
      // handling in RemoveAction.
      if (Arguments.Count > 0)
        GetPackageList();

      PostPackageSelection();
      if (Result != ResultCode.Success)
      {
        System.Console.WriteLine(string.Format(Resources.PackageActionOperationFailed, Action));
        return Result;
      }

      if (Confirm())
        Start();
      // The log is saved even when confirmation was declined or Start returned early.
      SaveLog();

      return Result;
    }

    /// <summary>
    /// Returns a value indicating if an action can be executed against a given package.
    /// </summary>
    /// <param name="package"><see cref="Package"/> object.</param>
    /// <returns>A value indicating if an action can be executed against a given package.</returns>
    protected virtual bool CanExecuteAction(Package package)
    {
      return true;
    }

    /// <summary>
    /// For non-silent installs, this Confirms the user wants to update or remove the managed MySQL packages they specified.
    /// </summary>
    /// <returns>Flag indicating success.</returns>
    protected bool Confirm()
    {
      // Silent mode never prompts, and an empty package list still counts as confirmed.
      if (Silent.IsPresent)
      {
        foreach (var package in PackageList)
        {
          if (!CanExecuteAction(package))
          {
            System.Console.WriteLine(GetPackageErrorMessage());
            return false;
          }
        }
        return true;
      }
      else
      {
        // Outside silent mode, an empty list returns false, so Start is skipped.
        if (PackageList.Count == 0)
          return false;

        System.Console.WriteLine(GetConfirmationHeading());
        foreach (Package p in PackageList)
        {
          // The package's details are printed before the check, so the error message appears right
          // under the offending package.
          System.Console.WriteLine(GetPackageConfirmationMessage(p));
          if (!CanExecuteAction(p))
          {
            System.Console.WriteLine(GetPackageErrorMessage());
            return false;
          }
        }
        System.Console.Write(Resources.PackageActionPressYToContinue);

        var readstring = System.Console.ReadLine();
        // Only an exact "Y" or "y" continues; "yes", an empty line or a null read all decline.
        return readstring == "Y" || readstring == "y";
      }
    }

    protected IEnumerable<Package> GetAllMatches(string pattern)
    {
      return GetMatches(ProductManager.Manifest.ByPackageCode.Values, pattern);
    }

    protected virtual string GetConfirmationHeading()
    {
      return null;
    }

    protected IEnumerable<Package> GetInstalledMatches(string pattern)
    {
      return GetMatches(ProductManager.InstalledPackages, pattern);
    }

    protected virtual string GetPackageErrorMessage()
    {
      return null;
    }

    /// <summary>
    /// Gets the display string for the specified package.
    /// </summary>
    /// <param name="package">The package to determine the display string to get.</param>
    /// <returns>The package's display string.</returns>
    protected virtual string GetPackageConfirmationMessage(Package package)
    {
      // The result is four spaces of indent, then the name with version, a hyphen and the
      // architecture.
      return $"    {package.NameWithVersion}-{package.Architecture}";
    }

    protected void GetPackageList()
    {
      // The first argument that fails clears every package selected so far, so a partial selection
      // never proceeds.
      foreach (string argument in Arguments)
      {
        ProcessPackageArgument(argument);
        if (Result != ResultCode.Success)
        {
          PackageList.Clear();
          return;
        }
      }
    }

    /// <summary>
    /// Gets a list of value lists.
    /// </summary>
    /// <param name="package">The package associated with this value list.</param>
    /// <param name="valueStrings">A list containing value list pairs..</param>
    /// <returns>List of value lists wrapping the input strings, or null if any of these pair value strings are invalid.</returns>
    protected List<ValueList> GetValueListsFromString(Package package, List<string> valueStrings)
    {
      // A null input returns null without touching Result, while a parse failure returns null and
      // also sets BadCommandLine, so callers must check Result to tell the two apart.
      if (valueStrings == null)
        return null;

      var result = new List<ValueList>();
      foreach (var s in valueStrings)
      {
        if (string.IsNullOrEmpty(s))
          continue;

        var value = new ValueList();
        if (!value.Parse(s))
        {
          System.Console.WriteLine(Resources.PackageActionErrorParsingOptionString, package.NameWithVersion, s);
          Result = ResultCode.BadCommandLine;
          return null;
        }

        // An entry without a "type" key defaults to "main".
        if (!value.ContainsKey("type"))
          value["type"] = "main";
        result.Add(value);
      }
      return result;
    }

    /// <summary>
    /// Allows subclasses to perform actions after package selection is handled.
    /// </summary>
    protected virtual void PostPackageSelection()
    {
    }

    protected virtual void PrePackageSelection()
    {
    }

    protected void QueuePackage(Package p, PackageAction action)
    {
      PackageManager.QueuePackage(p, action);
    }

    protected void SetPackageFeatureStates(Package package, bool prefixRequired, string featureString)
    {
      // Reads the current _features field; when it is null or empty, no feature states change.
      if (string.IsNullOrEmpty(_features))
        return;

      // Items are separated by ';' and empty items are dropped, so "+a;;-b" yields "+a" and "-b".
      var featureArray = _features.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      foreach (string item in featureArray)
      {
        var featureName = item;

        // When the prefix is optional, as on the CheckFeatures path, a bare name means add.
        if (prefixRequired && !featureName.StartsWith("-") && !featureName.StartsWith("+"))
        {
          System.Console.WriteLine(Resources.PackageActionNoFeaturePrefixError, item);
          Result = ResultCode.BadCommandLine;
          return;
        }

        // For example, "-docs" gives removeFeature true with name "docs", and "docs" gives false
        // with the name unchanged.
        var removeFeature = featureName[0] == '-';
        if (featureName[0] == '-' || featureName[0] == '+')
          featureName = item.Substring(1);

        //if the package does not have any features, populate them now and set their states
        if (package.Features == null || package.Features.Count == 0)
        {
          //if it is installed, pull the features from the registry for the given package
          if (package.IsInstalled)
            package.Features = PackageFeature.GetFeaturesForProduct(package.Id);

          //else if it is in the cache pull the features from the file system using the package path on disk
          else if (package.InCache)
          {
            package.Features = PackageFeature.GetFeaturesForProduct(package.FullPath);
          }

          //set the states of the features
          package.SetFeatureStates();
        }

        // Every feature returned for the name receives the same proposed state.
        var matchingFeatureList = package.GetFeatures(featureName, true);
        if (matchingFeatureList.Count == 0)
        {
          System.Console.WriteLine(Resources.PackageActionNoMatchingFeaturesFound, package.NameWithVersion, featureName);
          // Items processed earlier in this call keep the ProposedInstalled values they already
          // set.
          Result = ResultCode.BadCommandLine;
          return;
        }

        foreach (var pf in matchingFeatureList)
          pf.ProposedInstalled = !removeFeature;
      }

      // This is only a notice, and Result stays Success.
      if (!package.HasFeatureChanges)
        System.Console.WriteLine(string.Format(Resources.PackageActionFeaturesNoChangesRequired, package.NameWithVersion));
    }

    private void CheckFeatures(Package package)
    {
      // An empty string or "*" proposes installing each feature in package.Features; nested
      // features are not visited here.
      if (string.IsNullOrEmpty(_features) || _features == "*")
      {
        foreach (var feature in package.Features)
          feature.ProposedInstalled = true;
      }
      else
      {
        SetPackageFeatureStates(package, false, _features);
      }
    }

    protected virtual void Start()
    {
      // On a false return, such as missing commercial credentials, the package queue never starts.
      if (!DownloadIfNecessary())
        return;

      // The first wait ends when the download queue finishes, or at once when nothing was queued.
      // Reset re-arms the event so the second wait blocks until QueueFinished.
      ResetEvent.WaitOne();
      ResetEvent.Reset();
      PackageManager.Start();
      ResetEvent.WaitOne();
    }

    protected virtual void PackageFinished(PackageStatusEventArgs args)
    {
      // Only the Done status prints the done text, and every other final status prints the failed
      // text.
      System.Console.WriteLine(args.Status == PackageStatus.Done
        ? Resources.PackageActionIndentedDoneText
        : Resources.PackageActionIndentedFailedText);
    }

    protected virtual void PackageStarted(PackageStatusEventArgs args)
    {
      // The counter is reset for each package so its dots start from zero.
      ProgressReported = 0;
      System.Console.Write($"{args}");
    }

    protected virtual void QueueFinished(object sender, EventArgs e)
    {
      ResetEvent.Set();
      _features = null;
    }

    protected virtual void QueueStarted(object sender, EventArgs e)
    {
    }

    private void StatusChanged(PackageStatusEventArgs args)
    {
      // When running on the console, every status message is appended to the log, including those
      // that print no progress.
      if (PackageManager.RunningOnConsole)
        PackageManager.AppendLog(args.Message);
      if (args.Status != PackageStatus.Working || ProgressReported >= 100)
        return;

      // For example, with ProgressReported at 0, Progress 17 prints three periods and leaves 15,
      // and Progress 20 prints one more. Reaching 100 ends the line, and later updates are
      // ignored.
      while (args.Progress - ProgressReported >= 5)
      {
        System.Console.Write(PERIOD);
        ProgressReported += 5;
      }

      if (ProgressReported >= 100)
        System.Console.WriteLine();
    }

    private void DownloadFinished(DownloadItem downloadItem, Exception ex, bool cancelled, bool skipped)
    {
      var package = downloadItem.Package as Package;

      if (ex != null)
      {
        var installerException = ex as InstallerException;

        // Only an InstallerException with the NoError code is retried. It is requeued while
        // RetryCount is below 3, or at any count while more than one parallel download is allowed.
        if (installerException != null &&
            installerException.InstallerErrorCode == Core.Enums.InstallerError.NoError && (downloadItem.RetryCount < 3 || _downloadManager.MaxActiveDownloads > 1))
        {
          _downloadManager.Queue(package);
          // The manager is restarted only when NumQueued reports zero after the package was
          // requeued.
          if (_downloadManager.NumQueued == 0)
            _downloadManager.Start(false);

          // Once RetryCount passes 1, each failure lowers parallel downloads by one until it
          // reaches 1. After that, RetryCount limits how many retries remain.
          if (downloadItem.RetryCount > 1 && _downloadManager.MaxActiveDownloads > 1)
            _downloadManager.MaxActiveDownloads--;

        }
        else
        {
          System.Console.WriteLine(Resources.PackageActionIndentedFailedText);
          System.Console.WriteLine(Resources.PackageActionDownloadFailedError, package.NameWithVersion);
          // The package is disabled so the queue skips it, but Result is not changed.
          PackageManager.EnablePackage(package, false);
        }
      }
      else
      {
        if (CanSpecifyFeatures)
        {
          // TryGetValue sets _features to null when the package has no entry, so CheckFeatures
          // then selects every feature.
          _packageFeatures.TryGetValue(package, out _features);
          CheckFeatures(package);
        }
        System.Console.WriteLine(Resources.PackageActionIndentedDoneText);
      }
    }

    private bool DownloadIfNecessary()
    {
      _downloadManager = new DownloadManager();
      // Credentials given on the command line overwrite the session values.
      if (MosUser != null && MosUser.IsPresent)
      {
        MosSession.MosUser = MosUser.Value;
        MosSession.MosPassword = MosPassword.Value;
      }

      // A silent commercial run without credentials stops before anything is queued for download.
      if (InstallerConfiguration.License == LicenseType.Commercial &&
          string.IsNullOrEmpty(MosSession.MosUser) && Silent.IsPresent)
      {
        System.Console.WriteLine(Resources.PackageActionMosCredentialsMissing);
        return false;
      }

      // Only Install and Upgrade packages that are not cached are downloaded, and none are
      // downloaded in offline mode.
      foreach (PackageOperation o in PackageManager.PackageList)
        if (o.Action == PackageAction.Install || o.Action == PackageAction.Upgrade)
          if (!o.Package.InCache && !InstallerConfiguration.Settings.OfflineMode)
            _downloadManager.Add(o.Package);

      if (InstallerConfiguration.Settings.OfflineMode)
        System.Console.WriteLine(Core.Properties.Resources.OfflineModeEnabled);

      // When there is nothing to download, the event is signaled at once so Start's first wait
      // returns.
      if (_downloadManager.NumQueued == 0)
      {
        DownloadQueueFinished(null, EventArgs.Empty);
      }
      else
      {
        _downloadManager.DownloadStarted += DownloadStarted;
        _downloadManager.DownloadFinished += DownloadFinished;
        _downloadManager.DownloadProgress += DownloadProgress;
        _downloadManager.QueueFinished += DownloadQueueFinished;
        _downloadManager.Start(false);
      }

      //check if we have any commercial packages that need downloading and no authenticated credentials
      if (InstallerConfiguration.License == LicenseType.Commercial && !MosSession.IsAuthenticated)
      {
        // This check runs after the downloads have already been started.
        var notFoundCommercial = (PackageManager.PackageList.Any(o => (o.Action == PackageAction.Install || o.Action == PackageAction.Upgrade)
            && !o.Package.InCache));
        if (notFoundCommercial)
          return false;
      }

      return true;
    }

    private void DownloadProgress(Package package, int progress)
    {
      // Uses the same five-percent period logic as StatusChanged.
      if (ProgressReported >= 100)
        return;

      while (progress - ProgressReported >= 5)
      {
        System.Console.Write(PERIOD);
        ProgressReported += 5;
      }
    }

    private void DownloadQueueFinished(object sender, EventArgs e)
    {
      ResetEvent.Set();
    }

    private void DownloadStarted(IPackage package, string url)
    {
      ProgressReported = 0;
      // The periods from DownloadProgress follow on the same line, and DownloadFinished ends it.
      System.Console.Write(Resources.PackageActionDownloading, package.NameWithVersion);
    }

    protected virtual void TryToAddPackage(Package package, string features, List<string> extraData)
    {
    }

    private string CheckPackage(Package package, string pattern)
    {
      //first check if the package that was found conflicts with anything already installed
      foreach (Package installed in ProductManager.InstalledPackages)
      {
        // Any installed package in the same upgrade group counts as a conflict, and a license
        // mismatch is reported with its own message.
        if (installed.InSameUpgradeGroup(package))
        {
          if (installed.License != package.License)
            return string.Format(Resources.InstallActionConflictingLicenseInstalled, installed.License, installed.NameWithVersion);
          return string.Format(Resources.InstallActionConflictingPackageAlreadyInstalled, installed.NameWithVersion);
        }
      }
      return null;
    }

    private bool IsConflictingPackage(Package package, string pattern)
    {
      string checkResult = CheckPackage(package, pattern);
      if (!string.IsNullOrEmpty(checkResult))
      {
        System.Console.WriteLine(checkResult);
        // Setting Error makes ProcessPackageArgument keep this code instead of BadCommandLine.
        Result = ResultCode.Error;
        return true;
      }
      return false;
    }

    private IEnumerable<Package> GetMatches(IEnumerable<Package> listToSearch, string pattern)
    {
      // A pattern such as "server;8.0;x64" is matched case-insensitively: the name part as a
      // substring of NameWithVersion, the version as a substring of Version, and the architecture
      // as a substring of Architecture. The architecture is used only when there are exactly three
      // parts.
      var parts = pattern.Split(';');
      string ver = parts.Length >= 2 ? parts[1] : null;
      string arch = parts.Length == 3 ? parts[2] : null;
      foreach (var package in listToSearch)
      {
        if (PackageList.Contains(package)) continue;
        // Only packages of the configured license that match the current architecture and are
        // downloadable can match.
        if (package.License != InstallerConfiguration.License) continue;
        if (package.NameWithVersion.IndexOf(parts[0], StringComparison.OrdinalIgnoreCase) == -1) continue;
        if (ver != null && package.Version.IndexOf(ver, StringComparison.OrdinalIgnoreCase) == -1) continue;
        if (arch != null
          && package.Architecture.ToString().IndexOf(arch, StringComparison.OrdinalIgnoreCase) == -1) continue;
        if (!package.MatchesCurrentArchitecture || !package.IsDownloadable) continue;

        yield return package;
      }
      yield break;
    }

    /// <summary>
    /// Auxiliary method to retrieve a Package instance from a pattern evaluation.
    /// </summary>
    /// <param name="pattern">The search pattern for a matching package.</param><param name="multipleMatchesFound">Is it flagged whenever more than one package matches the pattern.</param><param name="conflictingPackageFound">Is it flagged whenever any conflicting package is found.</param>
    /// <returns>A <see cref="Package"/> instance; <c>null</c> of no matching package is found.</returns>
    private Package GetMatchingPackage(string pattern, out bool multipleMatchesFound, out bool conflictingPackageFound)
    {
      conflictingPackageFound = false;
      multipleMatchesFound = false;
      // An empty Action or "Install" searches the whole manifest, and every other action searches
      // only installed packages.
      var matches = string.IsNullOrEmpty(Action) || Action.Equals("Install", StringComparison.InvariantCultureIgnoreCase)
        ? GetAllMatches(pattern).ToList()
        : GetInstalledMatches(pattern).ToList();

      if (matches.Count > 1)
      {
        multipleMatchesFound = true;

        // In silent mode several matches are an error, while interactive mode asks about each
        // match in turn.
        if (Silent.IsPresent)
        {
          System.Console.WriteLine(Resources.PackageActionMultipleMatchesFoundError, pattern);
          return null;
        }
      }

      foreach (var package in matches)
      {
        // Count is the same on every pass, so a single match returns on the first pass.
        switch (matches.Count)
        {
          case 1:
            if (Action.Equals("Install", StringComparison.InvariantCultureIgnoreCase)
                && IsConflictingPackage(package, pattern))
              {
                conflictingPackageFound = true;
                return null;
              }
            return package;
          default:
            System.Console.Write(Resources.PackageActionPerformPackageActionQuestion, Action, package.NameWithVersion, package.Architecture);
            var ask = System.Console.ReadLine() ?? string.Empty;
            // "y" selects this match. "quit" stops with null, and any other answer moves on to the
            // next match. Declining every match returns null with multipleMatchesFound set.
            if (ask.Equals("y", StringComparison.InvariantCultureIgnoreCase))
            {
              if (!Action.Equals("Install", StringComparison.InvariantCultureIgnoreCase))
                return package;

              if (IsConflictingPackage(package, pattern))
              {
                conflictingPackageFound = true;
                return null;
              }
              return package;
            }
            if (ask.Equals("quit", StringComparison.InvariantCultureIgnoreCase))
            {
              System.Console.Write(Resources.InstallActionSkip);
              return null;
            }
            break;
        }
      }
      return null;
    }

    private void ProcessPackageArgument(string packageArgument)
    {
      // The argument is split at ':' into the search pattern, an optional feature string and any
      // extra data items; for example, "server:+docs" gives pattern "server" and features "+docs".
      string[] parts = packageArgument.SplitWithTokenizer(":").ToArray();
      bool multipleMatchesFound;
      bool conflictingPackageFound;
      var package = GetMatchingPackage(parts[0], out multipleMatchesFound, out conflictingPackageFound);
      if (package == null)
      {
        // The not-found message is printed only when no other message was already shown.
        if (!conflictingPackageFound && !multipleMatchesFound)
            System.Console.WriteLine(Resources.PackageActionMatchingProductsNotFound, parts[0]);
        // A Result already set, such as Error from a conflict, is kept; otherwise BadCommandLine
        // is used.
        if (Result == ResultCode.Success)
          Result = ResultCode.BadCommandLine;

        return;
      }

      //get any extra data strings that may be specified
      List<string> extraData = new List<string>();
      int dataIndex = 2;
      while (parts.Length > dataIndex)
        extraData.Add(parts[dataIndex++]);

      //process features first then pass it off to the sub class action to determine this operation needs
      _features = parts.Length >= 2 ? parts[1] : null;
      // The feature string is stored per package so DownloadFinished can reapply it after the
      // package is downloaded.
      _packageFeatures[package] = _features;
      TryToAddPackage(package, _features, extraData.Count > 0 ? extraData : null);
    }

    private void SaveLog()
    {
      // The log is saved only for these four action types.
      if (!(this is InstallAction || this is RemoveAction || this is ModifyAction || this is UpgradeAction))
        return;

      var logText = PackageManager.GetLog();
      if (string.IsNullOrEmpty(logText))
        return;

      try
      {
        // The file goes to the temp directory, named with the user name and a timestamp. Only an
        // IOException is caught.
        var time = DateTime.Now.ToString("yyyy-MM-ddT-HH_mm_ss");
        var defaulFileName = Path.Combine(Path.GetTempPath(), $"{Environment.UserName}-installer-cli {time}.log");
        File.WriteAllText(defaulFileName, logText);
        System.Console.WriteLine(string.Format(Resources.PackageActionLogSavedTo, defaulFileName));
        Logger.LogInformation(string.Format(Resources.PackageActionLogSavedTo, defaulFileName));
      }
      catch (IOException ioException)
      {
        System.Console.WriteLine(string.Format(Resources.PackageActionLogGenerationFailed, ioException.Message));
        Logger.LogException(ioException);
      }
    }
  }
}
