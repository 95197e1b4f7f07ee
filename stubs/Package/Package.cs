// Stands in for Oracle's MySql.Installer.Core engine: a package of the product catalog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Controllers;
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Interfaces;
using MySql.Installer.Core.Product;
using MySql.Installer.Plugins.Router;
using MySql.Installer.Plugins.Server;

namespace MySql.Installer.Core.Package
{
  public class Package : IPackage
  {
    public string Id { get; set; }

    /// <summary>The product's name.</summary>
    public string Title { get; set; }

    public string Version { get; set; }

    /// <summary>The release series, e.g. 8.0.</summary>
    public string Series { get; set; }

    /// <summary>server, router or plain.</summary>
    public string ProductType { get; set; }

    public PackageArchitecture Architecture { get; set; }

    public LicenseType License { get; set; }

    public string FileName { get; set; }

    public bool IsGa { get; set; }

    public Requirement Requirement { get; set; }

    public List<PackageFeature> Features { get; set; } = new List<PackageFeature>();

    public ProductConfigurationController Controller { get; private set; }

    public Package UpgradeTarget { get; set; }

    public string NameWithVersion => $"{Title} {Version}";

    public bool IsServer => ProductType == "server";

    public bool IsInstalled => InstalledProducts.Find(Id) != null;

    public DateTime InstallDate => InstalledProducts.Find(Id)?.InstallDate ?? DateTime.MinValue;

    public string FullPath => Path.Combine(InstallerConfiguration.ProductCacheDirectory, FileName);

    public bool InCache => File.Exists(FullPath);

    /// <summary>Where the package is installed: Program Files/title series under the home folder.</summary>
    internal string DefaultInstallDirectory => Path.Combine(InstallerConfiguration.HomeDirectory, "Program Files", $"{Title} {Series}");

    public bool IsDownloadable => !string.IsNullOrEmpty(FileName);

    public bool MatchesCurrentArchitecture => Architecture != PackageArchitecture.X64 || Environment.Is64BitOperatingSystem;

    public bool HasFeatureChanges => Flatten(Features).Any(f => f.HasChanges());

    /// <summary>Catalog packages of the same product, series, licence and architecture with a higher version, newest first.</summary>
    public List<Package> AvailableUpgrades => ProductManager.Manifest.ByPackageCode.Values
      .Where(p => InSameUpgradeGroup(p) && p.License == License && p.Architecture == Architecture && System.Version.Parse(p.Version) > System.Version.Parse(Version))
      .OrderByDescending(p => System.Version.Parse(p.Version))
      .ToList();

    public bool InSameUpgradeGroup(Package other)
    {
      return other.Title == Title && other.Series == Series;
    }

    /// <summary>Gives the package the configuration controller of its product type.</summary>
    public void Initialize()
    {
      Controller = ProductType switch
      {
        "server" => new ServerConfigurationController(),
        "router" => new RouterController(),
        _ => new ProductConfigurationController()
      };
      Controller.Package = this;
    }

    /// <summary>Sets each feature's proposed state to its installed one.</summary>
    public void SetFeatureStates()
    {
      foreach (var feature in Flatten(Features))
        feature.ProposedInstalled = feature.Installed;
    }

    /// <summary>The features whose name or title is the given one, searching child features when asked.</summary>
    public List<PackageFeature> GetFeatures(string name, bool includeChildren)
    {
      return (includeChildren ? Flatten(Features) : Features)
        .Where(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(f.Title, name, StringComparison.OrdinalIgnoreCase))
        .ToList();
    }

    /// <summary>
    /// Servers of another series that are installed (when asked) or in the given list (when asked), beside this server,
    /// and the warning that names them.
    /// </summary>
    public Tuple<List<Package>, string> GetIncompatibleInstalledServerPackagesAndWarningMessage(bool checkInstalled, bool checkList, List<Package> packageList)
    {
      if (!IsServer)
        return null;

      var candidates = new List<Package>();
      if (checkInstalled)
        candidates.AddRange(ProductManager.InstalledPackages);
      if (checkList && packageList != null)
        candidates.AddRange(packageList);
      var incompatible = candidates.Where(p => p != this && p.IsServer && p.Series != Series).Distinct().ToList();
      if (incompatible.Count == 0)
        return new Tuple<List<Package>, string>(incompatible, null);

      return new Tuple<List<Package>, string>(incompatible,
        $"Warning: {NameWithVersion} is of another series than {string.Join(", ", incompatible.Select(p => p.NameWithVersion))}. " +
        "Servers of different series must not share a port or a data folder.");
    }

    internal static IEnumerable<PackageFeature> Flatten(IEnumerable<PackageFeature> features)
    {
      return features.SelectMany(f => new[] { f }.Concat(Flatten(f.Features)));
    }
  }

  /// <summary>A product that must be installed before a package can be.</summary>
  public class Requirement
  {
    public Requirement(string productTitle)
    {
      ProductTitle = productTitle;
    }

    public string ProductTitle { get; }

    public bool IsMet()
    {
      return ProductManager.InstalledPackages.Any(p => p.Title == ProductTitle);
    }

    public string FailMessage()
    {
      return $"{ProductTitle} must be installed first.";
    }
  }
}
