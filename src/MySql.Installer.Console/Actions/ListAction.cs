/*
 * Implements the list command in three modes. With -all, it prints every package of every product
 * series. With -name, -version or -arch, it prints the packages that match the installer's license
 * and those filters. Otherwise it keeps prompting for a search pattern and prints license-matching
 * packages whose name contains it. In every mode, packages are gathered by flattening
 * ProductManager's categories, products and series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Installer.Console.Enums;
using MySql.Installer.Console.Properties;
using MySql.Installer.Core;
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Enums;
using MySql.Installer.Core.Package;
using MySql.Installer.Core.Product;
using MySql.Utility.Classes.Logging;

namespace MySql.Installer.Console.Actions
{
  public class ListAction : BaseAction
  {
    private ActionOption _all;
    private ActionOption _architecture;
    private ActionOption _name;
    private ActionOption _version;

    public ListAction()
    {
      Keywords = new[] { "--list", "list" };
      CommandHelp = "List      - Lists all available MySQL products.";
      Action = "List";
      HelpMessage = Resources.List_Help;
      _all = new ActionOption("all");
      _architecture = new ActionOption("arch", null, true, "any,x86,x64");
      _name = new ActionOption("name", null, true);
      _version = new ActionOption("version", null, true);
      Options.Add(_all);
      Options.Add(_architecture);
      Options.Add(_name);
      Options.Add(_version);
    }

    public override ResultCode DoAction()
    {
      if (!ParseOptions())
      {
        return Result;
      }

      // _help belongs to the base action; when it is given, help is shown instead of a listing.
      if (_help.IsPresent)
      {
        ShowHelp();
        return ResultCode.Success;
      }

      if (_all.IsPresent)
      {
        // No license filter is applied in this mode, unlike the other two.
        List<Package> packages = new List<Package>();
        foreach (var series in ProductManager.ProductCategories.SelectMany(c => c.Products.SelectMany(p => p.Series)))
        {
          packages.AddRange(series.Packages);
        }

        System.Console.WriteLine(string.Format("MySQL Installer found {0} products.", packages.Count));
        foreach (Package package in packages)
        {
          System.Console.WriteLine(string.Format("{0} License={1} Architecture={2}", package.NameWithVersion, package.License, package.Architecture));
        }
      }
      else if (_name.IsPresent || _version.IsPresent || _architecture.IsPresent)
      {
        List<Package> list = new List<Package>();
        foreach (var series in ProductManager.ProductCategories.SelectMany(c => c.Products.SelectMany(p => p.Series)))
        {
          // Filters are applied per series in this order: license, name, architecture, version.
          // Name and version are both case-insensitive substring tests on NameWithVersion, so
          // version "8.0" matches any name containing "8.0".
          List<Package> filteredList = series.Packages
            .Where(package => package.License == InstallerConfiguration.License)
            .ToList();
          if (_name.Value != null)
          {
            filteredList = filteredList.Where(package => package.NameWithVersion.IndexOf(_name.Value, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
          }

          if (_architecture.Value != null)
          {
            PackageArchitecture packageArch;
            // Enum.TryParse is case-sensitive here, hence the upper-casing. "x86" becomes "X86"
            // and parses. "any" becomes "ANY", fails to parse, and falls back to Any, as does any
            // other unparsable value.
            if (!Enum.TryParse(_architecture.Value.ToUpper(), out packageArch))
            {
              packageArch = PackageArchitecture.Any;
            }

            // Any keeps Any, Neutral and X86 packages and leaves out every other architecture.
            if (packageArch == PackageArchitecture.Any)
            {
              filteredList = filteredList.Where(package => package.Architecture == PackageArchitecture.Any
                                                        || package.Architecture == PackageArchitecture.Neutral
                                                        || package.Architecture == PackageArchitecture.X86).ToList();
            }
            else
            {
              filteredList = filteredList.Where(package => package.Architecture == packageArch).ToList();
            }
          }

          if (_version.Value != null)
          {
            filteredList = filteredList.Where(package => package.NameWithVersion.IndexOf(_version.Value, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
          }

          list.AddRange(filteredList);
        }

        // Filters that were not given print as empty text in the criteria line.
        System.Console.WriteLine(Resources.ListActionFoundProductsMatching, list.Count, "Name pattern=" + _name.Value + ":Version=" + _version.Value
                                 + ":Architecture=" + _architecture.Value);
        foreach (Package package in list)
        {
          System.Console.WriteLine(string.Format("{0} License={1} Architecture={2}", package.NameWithVersion, package.License, package.Architecture));
        }
      }
      else
      {
        ResultCode result = ResultCode.Success;
        try
        {
          System.Console.WriteLine(Resources.ListActionListProducts);
          System.Console.WriteLine();
          string pattern;
          // Loops until the user types quit in any case, or until ReadLine returns null at the end
          // of input.
          while (true)
          {
            System.Console.Write(Resources.ListActionEnterSearchPattern);
            pattern = System.Console.ReadLine();
            if (pattern != null)
            {
              if (pattern.Equals("quit", StringComparison.InvariantCultureIgnoreCase))
              {
                break;
              }

              List<Package> list = FindMatches(pattern, _version.Value, _architecture.Value);
              System.Console.WriteLine(Resources.ListActionFoundProductsMatching, list.Count, pattern);
              foreach (Package package in list)
              {
                System.Console.WriteLine(string.Format("{0} License={1} Architecture={2}", package.NameWithVersion, package.License, package.Architecture));
              }
            }
            else
            {
              break;
            }
          }
        }
        catch (Exception exc)
        {
          // A failure inside the prompt loop is logged and turns the result into Error instead of
          // escaping DoAction.
          Logger.LogException(exc, false, null, null, false, true);
          result = ResultCode.Error;
        }

        return result;
      }

      return ResultCode.Success;
    }

    /// <summary>
    /// Collects, across all series, the packages whose license equals
    /// InstallerConfiguration.License and whose NameWithVersion contains the pattern, ignoring
    /// case.
    /// </summary>
    private List<Package> FindMatches(string pattern, string version, string architecture)
    {
      List<Package> list = new List<Package>();
      foreach (var series in ProductManager.ProductCategories.SelectMany(c => c.Products.SelectMany(p => p.Series)))
      {
        list.AddRange(series.Packages.Where(pack => pack.License == InstallerConfiguration.License && pack.NameWithVersion.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0));
      }

      return list;
    }

  }
}
