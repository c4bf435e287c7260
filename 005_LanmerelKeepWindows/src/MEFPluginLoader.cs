/*
 * Uses MEF to collect exports of T from the running assembly and from plugin subfolders into
 * Plugins when constructed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;

namespace Lanmerel.Keep.Windows
{
    public class MEFPluginLoader<T>
    {
        /// <summary>
        /// ImportMany lets composition assign every matching export, including an empty set when
        /// none exist.
        /// </summary>
        [ImportMany]
        public IEnumerable<T> Plugins { get; set; }

        public MEFPluginLoader(string path)
        {
            try
            {
                var catalog = new AggregateCatalog();
                catalog.Catalogs.Add(new AssemblyCatalog(Assembly.GetExecutingAssembly()));

                if (Directory.Exists(path))
                {
                    // Only immediate subdirectories of path are scanned; files directly inside
                    // path are not.
                    foreach (var directory in Directory.GetDirectories(path))
                        catalog.Catalogs.Add(new SafeDirectoryCatalog(directory));
                }

                var container = new CompositionContainer(catalog);

                // Fills Plugins; any exception here or above is discarded, leaving Plugins unset.
                container.ComposeParts(this);
            }
            catch (Exception)
            {
            }
        }
    }
}
