// Stands in for Windows Installer, driven through Oracle's MySql.Installer.Core engine: installs, modifies, removes and
// upgrades packages by copying package files out of the product cache and keeping the installed-products file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Package;
using MySql.Utility.Classes.Logging;

namespace MySql.Installer.Core.Classes
{
  public delegate void PackageStatusEventHandler(PackageStatusEventArgs args);

  public class PackageStatusEventArgs : EventArgs
  {
    public PackageStatusEventArgs(Package.Package package, PackageAction action, PackageStatus status, int progress, string message)
    {
      Package = package;
      Action = action;
      Status = status;
      Progress = progress;
      Message = message;
    }

    public Package.Package Package { get; }
    public PackageAction Action { get; }
    public PackageStatus Status { get; }
    public int Progress { get; }
    public string Message { get; }

    public override string ToString()
    {
      var verb = Action switch
      {
        PackageAction.Install => "Installing",
        PackageAction.Modify => "Modifying",
        PackageAction.Remove => "Removing",
        _ => "Upgrading"
      };
      return $"{verb} {Package.NameWithVersion}";
    }
  }

  public class PackageOperation
  {
    public Package.Package Package { get; set; }
    public PackageAction Action { get; set; }
    public bool Enabled { get; set; } = true;
  }

  public class PackageManager
  {
    private readonly StringBuilder _log = new StringBuilder();

    public PackageManager(bool runningOnGui)
    {
      RunningOnConsole = !runningOnGui;
    }

    public event EventHandler QueueStarted;
    public event EventHandler QueueFinished;
    public event PackageStatusEventHandler PackageStarted;
    public event PackageStatusEventHandler PackageFinished;
    public event PackageStatusEventHandler StatusChanged;

    public bool RunningOnConsole { get; }

    public List<PackageOperation> PackageList { get; } = new List<PackageOperation>();

    public void QueuePackage(Package.Package package, PackageAction action)
    {
      PackageList.Add(new PackageOperation { Package = package, Action = action });
    }

    public void EnablePackage(Package.Package package, bool enable)
    {
      foreach (var operation in PackageList.Where(o => o.Package == package))
        operation.Enabled = enable;
    }

    public void AppendLog(string text)
    {
      _log.AppendLine(text);
    }

    public string GetLog()
    {
      return _log.ToString();
    }

    /// <summary>Runs the queued operations in order; each runs once.</summary>
    public void Start()
    {
      QueueStarted?.Invoke(this, EventArgs.Empty);
      var operations = PackageList.Where(o => o.Enabled).ToList();
      PackageList.Clear();
      foreach (var operation in operations)
      {
        var package = operation.Package;
        PackageStarted?.Invoke(new PackageStatusEventArgs(package, operation.Action, PackageStatus.Working, 0, null));
        var status = PackageStatus.Done;
        try
        {
          Run(operation);
        }
        catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is InvalidOperationException)
        {
          Logger.LogException(exception);
          Report(operation, 100, $"{operation.Action} of {package.NameWithVersion} failed: {exception.Message}");
          status = PackageStatus.Failed;
        }

        PackageFinished?.Invoke(new PackageStatusEventArgs(package, operation.Action, status, 100, null));
      }

      QueueFinished?.Invoke(this, EventArgs.Empty);
    }

    private void Run(PackageOperation operation)
    {
      var package = operation.Package;
      switch (operation.Action)
      {
        case PackageAction.Install:
          Install(operation, package, null);
          break;
        case PackageAction.Modify:
          var record = InstalledProducts.Find(package.Id) ?? throw new InvalidOperationException($"{package.NameWithVersion} is not installed.");
          ApplyProposedStates(record.Features, package.Features);
          InstalledProducts.Save();
          Report(operation, 100, $"Features of {package.NameWithVersion} changed: {FeatureStates(record.Features)}");
          break;
        case PackageAction.Remove:
          Uninstall(operation, package);
          break;
        case PackageAction.Upgrade:
          var installed = InstalledProducts.Find(package.UpgradeTarget.Id);
          if (!package.InCache)
            throw new InvalidOperationException($"{package.FileName} is not in the product cache.");
          Uninstall(operation, package.UpgradeTarget);
          Install(operation, package, installed);
          break;
      }
    }

    /// <summary>Copies the package file into the install folder and records the package, its features and what an upgraded one had.</summary>
    private void Install(PackageOperation operation, Package.Package package, InstalledProduct upgraded)
    {
      if (!package.InCache)
        throw new InvalidOperationException($"{package.FileName} is not in the product cache.");

      var directory = package.DefaultInstallDirectory;
      Directory.CreateDirectory(directory);
      Report(operation, 50, $"Copying {package.FileName} to {directory}");
      // The package file itself is copied into the install folder as it is. Windows Installer
      // would instead run the package and lay down the files it contains.
      File.Copy(package.FullPath, Path.Combine(directory, package.FileName), true);

      var features = PackageFeature.GetFeaturesForProduct(package.FullPath);
      var flat = Package.Package.Flatten(features).ToList();
      var proposed = Package.Package.Flatten(package.Features).Where(f => f.ProposedInstalled).Select(f => f.Name).ToList();
      var kept = Package.Package.Flatten(upgraded?.Features ?? new List<PackageFeature>()).Where(f => f.Installed).Select(f => f.Name).ToList();
      foreach (var feature in flat)
        feature.Installed = upgraded != null ? kept.Contains(feature.Name) : proposed.Count == 0 || proposed.Contains(feature.Name);

      InstalledProducts.Records.Add(new InstalledProduct
      {
        Id = package.Id, Title = package.Title, Version = package.Version, Series = package.Series, ProductType = package.ProductType,
        Architecture = package.Architecture, License = package.License, FileName = package.FileName,
        InstallDate = DateTime.Now, InstallDirectory = directory, Features = features,
        Values = upgraded?.Values ?? new Dictionary<string, string>(),
        Users = upgraded?.Users ?? new List<Dictionary<string, string>>()
      });
      InstalledProducts.Save();
      Report(operation, 100, $"Installed {package.NameWithVersion} with features: {FeatureStates(features)}");
    }

    private void Uninstall(PackageOperation operation, Package.Package package)
    {
      var record = InstalledProducts.Find(package.Id) ?? throw new InvalidOperationException($"{package.NameWithVersion} is not installed.");
      if (Directory.Exists(record.InstallDirectory))
        Directory.Delete(record.InstallDirectory, true);
      InstalledProducts.Remove(package.Id);
      Report(operation, 100, $"Removed {package.NameWithVersion} from {record.InstallDirectory}");
    }

    private static void ApplyProposedStates(List<PackageFeature> recorded, List<PackageFeature> proposed)
    {
      var states = Package.Package.Flatten(proposed).ToDictionary(f => f.Name, f => f.ProposedInstalled);
      foreach (var feature in Package.Package.Flatten(recorded))
        if (states.TryGetValue(feature.Name, out var installed))
          feature.Installed = installed;
    }

    private static string FeatureStates(List<PackageFeature> features)
    {
      return string.Join(", ", Package.Package.Flatten(features).Where(f => f.Installed).Select(f => f.Name));
    }

    private void Report(PackageOperation operation, int progress, string message)
    {
      Logger.LogInformation(message);
      StatusChanged?.Invoke(new PackageStatusEventArgs(operation.Package, operation.Action, PackageStatus.Working, progress, message));
    }
  }
}
