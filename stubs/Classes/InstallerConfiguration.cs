// Stands in for Oracle's MySql.Installer.Core engine: the installer's folders and settings.
// The Windows registry is played by a settings file under the installer's home folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using MySql.Installer.Core.Enums;

namespace MySql.Installer.Core.Classes
{
  public class InstallerConfiguration
  {
    /// <summary>How the settings and installed-products files are written.</summary>
    internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    public static InstallerConfiguration Instance { get; } = new InstallerConfiguration();

    public static LicenseType License { get; set; }

    public static InstallerSettings Settings { get; private set; }

    /// <summary>The installer's home folder: MYSQL_INSTALLER_HOME, else the machine's common application data folder.</summary>
    public static string HomeDirectory
    {
      get
      {
        var home = Environment.GetEnvironmentVariable("MYSQL_INSTALLER_HOME");
        return string.IsNullOrEmpty(home)
          ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MySQL", "MySQL Installer for Windows")
          : Path.GetFullPath(home);
      }
    }

    public static string ManifestDirectory => "Manifest";

    /// <summary>A catalog waiting to be applied.</summary>
    public static string TempManifest => Path.Combine(HomeDirectory, "products.xml");

    /// <summary>The catalog in use.</summary>
    public static string ManifestFile => Path.Combine(HomeDirectory, ManifestDirectory, "products.xml");

    public static string ProductCacheDirectory => Path.Combine(HomeDirectory, "Product Cache");

    public static string SettingsFile => Path.Combine(HomeDirectory, "settings.json");

    public static bool IsProductCacheEmpty => !Directory.Exists(ProductCacheDirectory) || !Directory.EnumerateFiles(ProductCacheDirectory).Any();

    public bool InstallOnlyGaProducts { get; set; }

    public static void Load()
    {
      Settings = InstallerSettings.Read();
    }

    public static void Save()
    {
      Settings?.Save();
    }

    /// <summary>Reads the version attribute of the catalog in the given folder (relative to the home folder).</summary>
    public static string GetManifestVersion(string directory)
    {
      var file = Path.Combine(HomeDirectory, directory, "products.xml");
      return File.Exists(file) ? (string)XDocument.Load(file).Root.Attribute("version") : null;
    }
  }

  /// <summary>The installer's options, kept in the settings file.</summary>
  public class InstallerSettings
  {
    public bool OfflineMode { get; set; }

    public int DaysToCheckForCatalogUpdates { get; set; } = 1;

    /// <summary>The URLs whose answer tells there is a connection; the defaults when not set otherwise.</summary>
    public string[] InternetConnectionValidationUrls { get; set; }

    /// <summary>The product download server's base URL (MYSQL_INSTALLER_CATALOG_URL), none when it is unset.</summary>
    [JsonIgnore]
    public string[] InternetConnectionDefaultValidationUrls => DownloadManager.BaseUrl == null ? new string[0] : new[] { DownloadManager.BaseUrl };

    public ProxyMode ProxyMode { get; set; } = ProxyMode.Automatic;

    public string ProxyServer { get; set; }

    public int ProxyPort { get; set; } = -1;

    public string ProxyUserName { get; set; }

    public string ProxyPassword { get; set; }

    public DateTime LastCatalogCheck { get; set; }

    public Dictionary<LicenseType, DateTime> LastRunDates { get; set; } = new Dictionary<LicenseType, DateTime>();

    /// <summary>Reads the settings file; defaults when it is absent.</summary>
    public static InstallerSettings Read()
    {
      var settings = File.Exists(InstallerConfiguration.SettingsFile)
        ? JsonSerializer.Deserialize<InstallerSettings>(File.ReadAllText(InstallerConfiguration.SettingsFile), InstallerConfiguration.JsonOptions)
        : new InstallerSettings();
      settings.InternetConnectionValidationUrls ??= settings.InternetConnectionDefaultValidationUrls;
      return settings;
    }

    public void Save()
    {
      var urls = InternetConnectionValidationUrls;
      // Automatic validation follows the defaults, so they are not written down.
      if (urls != null && urls.SequenceEqual(InternetConnectionDefaultValidationUrls))
        InternetConnectionValidationUrls = null;
      Directory.CreateDirectory(InstallerConfiguration.HomeDirectory);
      File.WriteAllText(InstallerConfiguration.SettingsFile, JsonSerializer.Serialize(this, InstallerConfiguration.JsonOptions));
      InternetConnectionValidationUrls = urls;
    }
  }
}
