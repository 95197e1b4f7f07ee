/*
 * Runs an interactive search loop over the product catalog and prints each package whose name and
 * version contain the typed text. FindMatches walks categories, products, series and packages in
 * that order. It keeps only packages that carry the configured license.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WexInstaller.Core;

namespace WexInstallerConsole.Actions
{
    public class ListAction : BaseAction
    {
        public ListAction()
        {
            Keywords = new string[] { "list" };
            CommandHelp = "List      - Provides an interactive way to list all products available.";
        }

        public override ResultCode DoAction()
        {
            Console.WriteLine("List Products");
            Console.WriteLine("");
            while (true)
            {
                Console.Write("Enter search pattern (quit to exit): ");
                string response = Console.ReadLine();
                // A null line means standard input has ended, so the loop exits just as it does
                // for 'quit', which is matched without regard to case.
                if (response == null || response.Equals("quit", StringComparison.InvariantCultureIgnoreCase))
                    break;

                List<Package> packages = FindMatches(response);
                Console.WriteLine("MySQL Installer found " + packages.Count + " products matching " + response);
                foreach (Package p in packages)
                {
                    Console.WriteLine(string.Format("{0} License={1} Architecture={2}",
                        p.NameWithVersion, p.License, p.Architecture));
                }
            }
            return ResultCode.Success;
        }

        private List<Package> FindMatches(string pattern)
        {
            // Both sides are lower-cased, so 'SERVER' matches 'Server 8.0'. An empty pattern
            // matches every licensed package, because Contains of an empty string is true.
            string lpattern = pattern.ToLowerInvariant();
            List<Package> matches = new List<Package>();
            foreach (ProductCategory cat in ProductManager.ProductCategories)
            {
                foreach (Product prod in cat.Products)
                {
                    foreach (ProductSeries series in prod.Series)
                    {
                        foreach (Package package in series.Packages)
                        {
                            // Unlike command-line matching in PackageBasedAction, no architecture,
                            // version or already-selected filter applies here.
                            if(package.License == InstallerConfiguration.License &&
                                package.NameWithVersion.ToLowerInvariant().Contains(lpattern))
                            {
                                matches.Add(package);
                            }
                        }
                    }
                }
            }
            return matches;
        }

        override public void ShowHelp()
        {
            Console.WriteLine("The List command provides an interactive console where available " +
                "products can be queried.  At the console prompt you can enter a substring to use for matching.");
        }
    }
}
