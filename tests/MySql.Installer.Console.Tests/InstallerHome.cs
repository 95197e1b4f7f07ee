using System.Diagnostics;
using System.Net;

namespace MySql.Installer.Console.Tests
{
  /// <summary>A fresh installer home folder, seeded with the starter catalog, that the built console runs against.</summary>
  public sealed class InstallerHome : IDisposable
  {
    /// <summary>
    /// Resolved once, when the type is first used, and shared by every home and the download
    /// server.
    /// </summary>
    public static readonly string Stubs = FindStubs();

    public InstallerHome(bool seed = true)
    {
      // Each home is a new temp folder, so no test sees another's installs, settings or cache.
      Path = Directory.CreateTempSubdirectory("installer-home-").FullName;
      if (seed)
        System.IO.File.Copy(System.IO.Path.Combine(Stubs, "catalog", "products.xml"), File("products.xml"));
    }

    public string Path { get; }

    /// <summary>The download server's base URL given to the console; none when null.</summary>
    public string CatalogUrl { get; set; }

    /// <summary>
    /// With no parts this returns the home folder itself.
    /// </summary>
    public string File(params string[] parts) => System.IO.Path.Combine(new[] { Path }.Concat(parts).ToArray());

    /// <summary>Puts a package file of the download server into the product cache, as an earlier download would.</summary>
    public void Cache(string fileName)
    {
      Directory.CreateDirectory(File("Product Cache"));
      // Overwrites, so caching the same file twice does not throw.
      System.IO.File.Copy(System.IO.Path.Combine(Stubs, "download", fileName), File("Product Cache", fileName), true);
    }

    /// <summary>Runs the console as a user does, with the given lines on its standard input.</summary>
    public (int ExitCode, string Output) Run(string input, params string[] args)
    {
      var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
      start.ArgumentList.Add(System.IO.Path.Combine(AppContext.BaseDirectory, "MySQLInstallerConsole.dll"));
      foreach (var arg in args)
        start.ArgumentList.Add(arg);
      // TMPDIR also points into the home, so the console's temp files go away with it on Dispose.
      start.Environment["MYSQL_INSTALLER_HOME"] = Path;
      start.Environment["TMPDIR"] = Path;
      // The variable is removed rather than left alone, so a value inherited from the test
      // runner's environment never reaches the console.
      if (CatalogUrl == null)
        start.Environment.Remove("MYSQL_INSTALLER_CATALOG_URL");
      else
        start.Environment["MYSQL_INSTALLER_CATALOG_URL"] = CatalogUrl;

      using var process = Process.Start(start);
      // Both streams are read before input is written and before waiting, so a full pipe buffer
      // cannot stall the console while it waits for the test.
      var output = process.StandardOutput.ReadToEndAsync();
      var error = process.StandardError.ReadToEndAsync();
      process.StandardInput.Write(input ?? string.Empty);
      // Closing stdin lets any prompt beyond the given lines see end of input instead of waiting
      // for more.
      process.StandardInput.Close();
      // Sixty-second limit; the whole process tree is killed so nothing keeps the home folder in
      // use.
      if (!process.WaitForExit(60000))
      {
        process.Kill(true);
        throw new TimeoutException(string.Join(" ", args) + " did not end: " + output.Result);
      }

      // Standard error is appended after standard output, not interleaved with it.
      return (process.ExitCode, output.Result + error.Result);
    }

    public void Dispose()
    {
      Directory.Delete(Path, true);
    }

    private static string FindStubs()
    {
      var directory = new DirectoryInfo(AppContext.BaseDirectory);
      while (!Directory.Exists(System.IO.Path.Combine(directory.FullName, "stubs", "download")))
        directory = directory.Parent;
      return System.IO.Path.Combine(directory.FullName, "stubs");
    }
  }

  /// <summary>The product download server: the stubs' download folder served over HTTP on 127.0.0.1.</summary>
  public sealed class DownloadServer : IDisposable
  {
    private readonly HttpListener _listener = new HttpListener();

    public DownloadServer()
    {
      // A free loopback port from DownUrl is claimed here, so this URL does answer.
      Url = DownUrl;
      _listener.Prefixes.Add(Url);
      _listener.Start();
      // The serving loop runs in the background and ends when the listener is closed.
      Task.Run(Serve);
    }

    public string Url { get; }

    /// <summary>A home on this server with the given products installed, one install each.</summary>
    public InstallerHome HomeWith(params string[] products)
    {
      var home = new InstallerHome { CatalogUrl = Url };
      foreach (var product in products)
        home.Run(null, "community", "install", product, "--silent");
      return home;
    }

    /// <summary>A URL on which nothing answers.</summary>
    public static string DownUrl
    {
      get
      {
        // Port 0 lets the OS choose a free port; stopping the probe leaves nothing listening on
        // it.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return $"http://127.0.0.1:{port}/";
      }
    }

    public void Dispose()
    {
      _listener.Close();
    }

    private async Task Serve()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = await _listener.GetContextAsync();
        }
        catch (Exception exception) when (exception is HttpListenerException || exception is ObjectDisposedException)
        {
          // Dispose closes the listener, which makes the pending wait throw; that ends the loop.
          return;
        }

        // Only the last path segment is kept, so "/a/b/x.zip" is served from "download/x.zip".
        var file = System.IO.Path.Combine(InstallerHome.Stubs, "download", System.IO.Path.GetFileName(context.Request.Url.AbsolutePath));
        if (System.IO.File.Exists(file))
        {
          var bytes = await System.IO.File.ReadAllBytesAsync(file);
          context.Response.ContentLength64 = bytes.Length;
          await context.Response.OutputStream.WriteAsync(bytes);
        }
        else
        {
          context.Response.StatusCode = 404;
        }

        context.Response.Close();
      }
    }
  }
}
