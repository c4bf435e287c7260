using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The MEF parts of the assemblies in a plug-in folder; an assembly that cannot be loaded or whose types cannot be read
    /// is skipped instead of failing the whole composition.
    /// </summary>
    public class SafeDirectoryCatalog : ComposablePartCatalog
    {
        private readonly AggregateCatalog catalog = new AggregateCatalog();

        public SafeDirectoryCatalog(string directory)
        {
            foreach (var file in Directory.EnumerateFiles(directory, "*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    var assemblyCatalog = new AssemblyCatalog(Assembly.LoadFrom(file));
                    // Reading the parts makes MEF load the types; a plug-in built against other assemblies throws here.
                    if (assemblyCatalog.Parts.ToList().Any())
                        catalog.Catalogs.Add(assemblyCatalog);
                }
                catch (ReflectionTypeLoadException)
                {
                }
                catch (BadImageFormatException)
                {
                }
                catch (FileLoadException)
                {
                }
            }
        }

        public override IQueryable<ComposablePartDefinition> Parts => catalog.Parts;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                catalog.Dispose();
            base.Dispose(disposing);
        }
    }
}
