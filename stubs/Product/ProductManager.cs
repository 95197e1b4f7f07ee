// Stands in for Oracle's MySql.Installer.Core engine: the product catalog in use and the installed packages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Package;

namespace MySql.Installer.Core.Product
{
  public static class ProductManager
  {
    private static readonly Dictionary<string, Package.Package> _recordedOnly = new Dictionary<string, Package.Package>();

    public static event Action<string> ActionStart;

    public static List<ProductCategory> ProductCategories { get; private set; } = new List<ProductCategory>();

    public static Manifest Manifest { get; private set; } = new Manifest();

    /// <summary>
    /// The catalog's packages that the installed-products file records; a recorded one missing from the catalog is built from its record.
    /// </summary>
    public static List<Package.Package> InstalledPackages
    {
      get
      {
        var packages = new List<Package.Package>();
        foreach (var record in InstalledProducts.Records)
        {
          if (!Manifest.ByPackageCode.TryGetValue(record.Id, out var package) && !_recordedOnly.TryGetValue(record.Id, out package))
          {
            package = new Package.Package
            {
              Id = record.Id, Title = record.Title, Version = record.Version, Series = record.Series, ProductType = record.ProductType,
              Architecture = record.Architecture, License = record.License, FileName = record.FileName, IsGa = true
            };
            _recordedOnly[record.Id] = package;
          }

          if (package.Controller == null)
            package.Initialize();
          packages.Add(package);
        }

        return packages;
      }
    }

    /// <summary>Loads the catalog in use.</summary>
    public static bool LoadProducts()
    {
      if (!File.Exists(InstallerConfiguration.ManifestFile))
        return false;

      ActionStart?.Invoke("Loading the product catalog");
      var root = XDocument.Load(InstallerConfiguration.ManifestFile).Root;
      ProductCategories = root.Elements("Category").Select(c => new ProductCategory { Products = c.Elements("Product").Select(ReadProduct).ToList() }).ToList();
      Manifest = new Manifest();
      foreach (var package in ProductCategories.SelectMany(c => c.Products).SelectMany(p => p.Series).SelectMany(s => s.Packages))
        Manifest.ByPackageCode[package.Id] = package;
      return true;
    }

    /// <summary>The newest matching package of each product of the setup type; none for Custom.</summary>
    public static List<Package.Package> GetPackageListForSetupType(SetupType type, bool onlyGa)
    {
      return ProductCategories.SelectMany(c => c.Products)
        .Where(p => p.SetupTypes.Contains(type.Name, StringComparer.OrdinalIgnoreCase))
        .Select(p => p.Series.SelectMany(s => s.Packages)
          .Where(pk => pk.License == InstallerConfiguration.License && (pk.IsGa || !onlyGa) && pk.MatchesCurrentArchitecture)
          .OrderByDescending(pk => Version.Parse(pk.Version))
          .FirstOrDefault())
        .Where(pk => pk != null)
        .ToList();
    }

    private static Product ReadProduct(XElement element)
    {
      var product = new Product
      {
        Name = (string)element.Attribute("name"),
        Type = (string)element.Attribute("type") ?? "plain",
        SetupTypes = ((string)element.Attribute("setupTypes") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)
      };
      product.Series = element.Elements("Series").Select(s => new ProductSeries
      {
        Packages = s.Elements("Package").Select(p => new Package.Package
        {
          Id = (string)p.Attribute("id"),
          Title = product.Name,
          Version = (string)p.Attribute("version"),
          Series = (string)s.Attribute("version"),
          ProductType = product.Type,
          Architecture = Enum.Parse<PackageArchitecture>((string)p.Attribute("architecture"), true),
          License = Enum.Parse<LicenseType>((string)p.Attribute("license"), true),
          FileName = (string)p.Attribute("file"),
          IsGa = (bool?)p.Attribute("ga") ?? true,
          Requirement = p.Attribute("requirement") == null ? null : new Requirement((string)p.Attribute("requirement"))
        }).ToList()
      }).ToList();
      return product;
    }
  }

  /// <summary>The catalog's packages by their id.</summary>
  public class Manifest
  {
    public Dictionary<string, Package.Package> ByPackageCode { get; } = new Dictionary<string, Package.Package>();
  }

  public class ProductCategory
  {
    public List<Product> Products { get; set; }
  }

  public class Product
  {
    public string Name { get; set; }
    public string Type { get; set; }
    public string[] SetupTypes { get; set; }
    public List<ProductSeries> Series { get; set; }
  }

  public class ProductSeries
  {
    public List<Package.Package> Packages { get; set; }
  }

  /// <summary>A setup type: a named set of products to install at once.</summary>
  public class SetupType
  {
    private static readonly string[] _names = { "Developer", "Server", "Client", "Full", "Custom" };

    private SetupType(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public static SetupType FromString(string name)
    {
      var known = _names.FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
      return known == null ? null : new SetupType(known);
    }
  }
}
