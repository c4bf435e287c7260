using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Lanmerel.Keep.Windows;
using Xunit;

namespace Lanmerel.Keep.Windows.Tests
{
    /// <summary>
    /// The editors' change tracking against what their saves read. A view model doesn't load under Mono (PanelViewModel
    /// holds a WPF ImageSource), so DocumentViewModel's own handler is read from the built client as metadata.
    /// </summary>
    public class ChangeTrackerTests
    {
        [Fact]
        public void A_row_added_to_a_tracked_list_is_recorded_as_the_change_every_save_reads_as_added()
        {
            var client = AssemblyDefinition.ReadAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lanmerel.Keep.Windows.exe"));
            var handler = client.MainModule.GetType("Lanmerel.Keep.Windows.DocumentViewModel`1").Methods.Single(x => x.Name == "CollectionChanged");
            // The first ChangeType the handler sets is the one of an added row (NotifyCollectionChangedAction.Add).
            var set = handler.Body.Instructions.First(x => (x.Operand as MethodReference)?.Name == "set_ChangeType");
            var recorded = (ChangeType)(set.Previous.OpCode.Code - Code.Ldc_I4_0);

            Assert.All(new[] { ChangeType.Add, ChangeType.New, ChangeType.Create, ChangeType.Insert }, x => Assert.Equal(x, recorded));
        }
    }
}
