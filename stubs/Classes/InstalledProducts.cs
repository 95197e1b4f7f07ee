// Stands in for Windows Installer's database and the registry: the installed-products file under the installer's home folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Package;

namespace MySql.Installer.Core.Classes
{
  /// <summary>What is recorded of one installed package.</summary>
  public class InstalledProduct
  {
    public string Id { get; set; }
    public string Title { get; set; }
    public string Version { get; set; }
    public string Series { get; set; }
    public string ProductType { get; set; }
    public PackageArchitecture Architecture { get; set; }
    public LicenseType License { get; set; }
    public string FileName { get; set; }
    public DateTime InstallDate { get; set; }
    public string InstallDirectory { get; set; }
    public List<PackageFeature> Features { get; set; } = new List<PackageFeature>();
    public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    public List<Dictionary<string, string>> Users { get; set; } = new List<Dictionary<string, string>>();
  }

  /// <summary>The installed-products file.</summary>
  public static class InstalledProducts
  {
    private static List<InstalledProduct> _records;

    /// <summary>
    /// Installed packages are kept only in this JSON file, not in the Windows Installer database or
    /// the registry where Windows keeps them.
    /// </summary>
    private static string FilePath => Path.Combine(InstallerConfiguration.HomeDirectory, "installed-products.json");

    public static List<InstalledProduct> Records
    {
      get
      {
        if (_records == null)
          _records = File.Exists(FilePath)
            ? JsonSerializer.Deserialize<List<InstalledProduct>>(File.ReadAllText(FilePath), InstallerConfiguration.JsonOptions)
            : new List<InstalledProduct>();
        return _records;
      }
    }

    public static InstalledProduct Find(string id)
    {
      return Records.FirstOrDefault(r => r.Id == id);
    }

    public static void Remove(string id)
    {
      Records.RemoveAll(r => r.Id == id);
      Save();
    }

    public static void Save()
    {
      Directory.CreateDirectory(InstallerConfiguration.HomeDirectory);
      File.WriteAllText(FilePath, JsonSerializer.Serialize(Records, InstallerConfiguration.JsonOptions));
    }

    /// <summary>A deep copy of recorded features, so that proposed changes stay apart from the record.</summary>
    public static List<PackageFeature> CopyFeatures(List<PackageFeature> features)
    {
      return JsonSerializer.Deserialize<List<PackageFeature>>(JsonSerializer.Serialize(features, InstallerConfiguration.JsonOptions), InstallerConfiguration.JsonOptions);
    }
  }
}
