// Stands in for Oracle's MySql.Installer.Core engine: checks, downloads and applies the product catalog, fetched from
// the product download server (MYSQL_INSTALLER_CATALOG_URL, a folder served over HTTP on this machine).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using MySql.Installer.Core.Product;
using MySql.Utility.Classes.Logging;

namespace MySql.Installer.Core.Classes
{
  public static class ManifestValidator
  {
    /// <summary>Throws when there is neither a catalog in use nor one waiting to be applied.</summary>
    public static void CheckForInitialInstall()
    {
      if (!File.Exists(InstallerConfiguration.ManifestFile) && !File.Exists(InstallerConfiguration.TempManifest))
        throw new InvalidOperationException($"MySQL Installer is not installed correctly: there is no product catalog in {InstallerConfiguration.HomeDirectory}.");
    }

    /// <summary>Downloads the server's catalog when asked, applies a waiting one, and tells whether a catalog is in use.</summary>
    public static bool CheckForUpgrade(bool save, bool download)
    {
      if (download)
        DownloadCatalog(out _);
      if (File.Exists(InstallerConfiguration.TempManifest))
        ApplyTempManifest();
      if (save)
        InstallerConfiguration.Save();
      return File.Exists(InstallerConfiguration.ManifestFile);
    }

    /// <summary>True when catalog updates are on and their days have passed since the last check.</summary>
    public static bool ProductCatalogCheckRequired()
    {
      var settings = InstallerConfiguration.Settings;
      return settings.DaysToCheckForCatalogUpdates > 0 && (DateTime.UtcNow - settings.LastCatalogCheck).TotalDays >= settings.DaysToCheckForCatalogUpdates;
    }

    /// <summary>True when the catalog in use is the partial one a new installation brings and a server is set.</summary>
    public static bool ShouldAttemptToDownloadFullManifest()
    {
      return DownloadManager.BaseUrl != null && File.Exists(InstallerConfiguration.ManifestFile)
        && ((bool?)XDocument.Load(InstallerConfiguration.ManifestFile).Root.Attribute("partial") ?? false);
    }

    /// <summary>Fetches the full catalog, applies it and reloads the products.</summary>
    public static void CheckForFullManifest()
    {
      if (DownloadCatalog(out _))
      {
        ApplyTempManifest();
        ProductManager.LoadProducts();
      }
    }

    /// <summary>Downloads the server's catalog into <see cref="InstallerConfiguration.TempManifest"/>.</summary>
    internal static bool DownloadCatalog(out string error)
    {
      error = null;
      if (DownloadManager.BaseUrl == null)
      {
        error = "No product download server is set.";
        return false;
      }

      try
      {
        var text = NetworkUtilities.Client.GetStringAsync(DownloadManager.BaseUrl + "products.xml").GetAwaiter().GetResult();
        XDocument.Parse(text);
        Directory.CreateDirectory(InstallerConfiguration.HomeDirectory);
        File.WriteAllText(InstallerConfiguration.TempManifest, text);
        InstallerConfiguration.Settings.LastCatalogCheck = DateTime.UtcNow;
        return true;
      }
      catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException || exception is XmlException)
      {
        Logger.LogException(exception);
        error = exception.Message;
        return false;
      }
    }

    internal static void ApplyTempManifest()
    {
      Directory.CreateDirectory(Path.GetDirectoryName(InstallerConfiguration.ManifestFile));
      File.Move(InstallerConfiguration.TempManifest, InstallerConfiguration.ManifestFile, true);
    }
  }

  /// <summary>Updates the catalog from the product download server.</summary>
  public class ManifestUpdater
  {
    private readonly bool _download;
    private readonly bool _save;

    public ManifestUpdater(bool download, bool silent, bool save)
    {
      _download = download;
      _save = save;
    }

    public event EventHandler ConnectDone;
    public event EventHandler DownloadDone;
    public event EventHandler UpdateDone;

    public bool Failed { get; private set; }

    public string Message { get; private set; }

    /// <summary>Connects, downloads and applies the catalog and reloads the products on a worker thread; <see cref="UpdateDone"/> always ends it.</summary>
    public void UpdateAsync()
    {
      Task.Run(() =>
      {
        try
        {
          Failed = !NetworkUtilities.CheckInternetConnection(InstallerConfiguration.Settings.InternetConnectionDefaultValidationUrls);
          Message = Failed ? "The product download server did not answer." : null;
          ConnectDone?.Invoke(this, EventArgs.Empty);
          if (Failed || !_download)
            return;

          Failed = !ManifestValidator.DownloadCatalog(out var error);
          Message = error;
          DownloadDone?.Invoke(this, EventArgs.Empty);
          if (Failed)
            return;

          ManifestValidator.ApplyTempManifest();
          ProductManager.LoadProducts();
          if (_save)
            InstallerConfiguration.Save();
        }
        finally
        {
          UpdateDone?.Invoke(this, EventArgs.Empty);
        }
      });
    }
  }
}
