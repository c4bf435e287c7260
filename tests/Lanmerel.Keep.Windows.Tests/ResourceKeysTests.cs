using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Lanmerel.Keep.Windows.Properties;
using Xunit;

namespace Lanmerel.Keep.Windows.Tests
{
    /// <summary>
    /// The client's strings: each Resources property reads its entry by a key (the string its getter passes to
    /// ResourceManager.GetString); the entry must be in Resources.resx under that key, or the string reads null.
    /// ResourceManager itself needs WPF under Mono (the assembly's ThemeInfo), so the keys are read from the getters' IL.
    /// </summary>
    public class ResourceKeysTests
    {
        [Fact]
        public void Every_key_the_resources_class_reads_is_in_the_embedded_resources()
        {
            var names = new HashSet<string>();
            using (var reader = new ResourceReader(typeof(Resources).Assembly.GetManifestResourceStream("Lanmerel.Keep.Windows.Properties.Resources.resources")))
                for (var entry = reader.GetEnumerator(); entry.MoveNext();)
                    names.Add((string)entry.Key);

            var keys = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(x => x.PropertyType == typeof(string)).Select(x =>
            {
                var il = x.GetMethod.GetMethodBody().GetILAsByteArray();
                var ldstr = Enumerable.Range(0, il.Length - 4).First(i => il[i] == 0x72 && il[i + 4] == 0x70);
                return x.Module.ResolveString(BitConverter.ToInt32(il, ldstr + 1));
            }).ToList();

            Assert.True(keys.Count > 2000);
            Assert.Empty(keys.Except(names));
        }
    }
}
