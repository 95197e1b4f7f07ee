// Stands in for Oracle's MySql.Installer.Core engine: downloads package files from the product download server
// (MYSQL_INSTALLER_CATALOG_URL, a folder served over HTTP on this machine) into the product cache, and plays the
// MOS sign-in, which always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MySql.Installer.Core.Common;
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Interfaces;
using MySql.Utility.Classes.Logging;

namespace MySql.Installer.Core.Classes
{
  public delegate void DownloadStartedEventHandler(IPackage package, string url);
  public delegate void DownloadFinishedEventHandler(DownloadItem item, Exception exception, bool cancelled, bool skipped);
  public delegate void DownloadProgressEventHandler(Package.Package package, int progress);

  /// <summary>The MOS sign-in stand-in: it refuses every user.</summary>
  public static class MosSession
  {
    public static string MosUser { get; set; }

    public static string MosPassword { get; set; }

    /// <summary>
    /// Fixed at false here, so Download refuses every commercial package whatever MosUser and
    /// MosPassword hold; a real My Oracle Support session reports true once its sign-in has been
    /// accepted.
    /// </summary>
    public static bool IsAuthenticated => false;
  }

  public class DownloadItem
  {
    public IPackage Package { get; set; }
    public int RetryCount { get; set; }
  }

  public class DownloadManager
  {
    private readonly Queue<DownloadItem> _queue = new Queue<DownloadItem>();
    private readonly Dictionary<IPackage, int> _tries = new Dictionary<IPackage, int>();

    public event DownloadStartedEventHandler DownloadStarted;
    public event DownloadFinishedEventHandler DownloadFinished;
    public event DownloadProgressEventHandler DownloadProgress;
    public event EventHandler QueueFinished;

    public int MaxActiveDownloads { get; set; } = 1;

    public int NumQueued => _queue.Count;

    /// <summary>The download server's base URL, or null.</summary>
    internal static string BaseUrl
    {
      get
      {
        var url = Environment.GetEnvironmentVariable("MYSQL_INSTALLER_CATALOG_URL");
        return string.IsNullOrEmpty(url) ? null : url.EndsWith("/") ? url : url + "/";
      }
    }

    public void Add(Package.Package package)
    {
      Queue(package);
    }

    /// <summary>Queues a package; queued again, it counts as a retry.</summary>
    public void Queue(Package.Package package)
    {
      _tries[package] = _tries.TryGetValue(package, out var tries) ? tries + 1 : 0;
      _queue.Enqueue(new DownloadItem { Package = package, RetryCount = _tries[package] });
    }

    /// <summary>Downloads the queued packages one after another, then raises <see cref="QueueFinished"/>.</summary>
    public void Start(bool async)
    {
      while (_queue.Count > 0)
      {
        var item = _queue.Dequeue();
        var package = (Package.Package)item.Package;
        DownloadStarted?.Invoke(package, BaseUrl + package.FileName);
        Exception error = null;
        try
        {
          Download(package);
        }
        catch (InstallerException exception)
        {
          Logger.LogException(exception, includeStackTrace: false);
          error = exception;
        }

        DownloadFinished?.Invoke(item, error, false, false);
      }

      QueueFinished?.Invoke(this, EventArgs.Empty);
    }

    private void Download(Package.Package package)
    {
      if (package.License == LicenseType.Commercial && !MosSession.IsAuthenticated)
        throw new InstallerException(InstallerError.DownloadFailed, "Commercial packages need a MOS sign-in.");
      if (BaseUrl == null)
        throw new InstallerException(InstallerError.DownloadFailed, "No product download server is set.");

      try
      {
        using var response = NetworkUtilities.Client.GetAsync(BaseUrl + package.FileName, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
        if (!response.IsSuccessStatusCode)
          throw new InstallerException(InstallerError.DownloadFailed, $"The server answered {(int)response.StatusCode} for {package.FileName}.");

        Directory.CreateDirectory(InstallerConfiguration.ProductCacheDirectory);
        var length = response.Content.Headers.ContentLength ?? 0;
        var partial = package.FullPath + ".part";
        using (var source = response.Content.ReadAsStream())
        using (var target = File.Create(partial))
        {
          var buffer = new byte[8192];
          long done = 0;
          int read;
          while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
          {
            target.Write(buffer, 0, read);
            done += read;
            DownloadProgress?.Invoke(package, length > 0 ? (int)(done * 100 / length) : 0);
          }
        }

        File.Move(partial, package.FullPath, true);
      }
      catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException || exception is IOException)
      {
        throw new InstallerException(InstallerError.NoError, exception.Message);
      }
    }
  }
}
