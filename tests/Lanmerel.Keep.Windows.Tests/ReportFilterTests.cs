using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using Lanmerel.Keep.Windows;
using Xunit;

namespace Lanmerel.Keep.Windows.Tests
{
    /// <summary>
    /// The report filters' "Filter People By" against what their runs read. A view model doesn't load under Mono, so the
    /// filter view models are read from the built client as metadata.
    /// </summary>
    public class ReportFilterTests
    {
        // The values a method tests PeopleFilterType against: a constant compared, a test for zero, or a switch's own cases
        // (of the value itself or of the local a switch expression keeps it in).
        static IEnumerable<int> Tested(MethodDefinition method)
        {
            method.Body.SimplifyMacros();
            bool IsRead(Instruction x) => (x?.Operand as MethodReference)?.Name == "get_PeopleFilterType";
            var kept = method.Body.Instructions.Where(x => x.OpCode == OpCodes.Stloc && IsRead(x.Previous)).Select(x => x.Operand).ToList();
            foreach (var next in method.Body.Instructions.Where(x => IsRead(x) || x.OpCode == OpCodes.Ldloc && kept.Contains(x.Operand)).Select(x => x.Next))
                if (next.OpCode == OpCodes.Brtrue || next.OpCode == OpCodes.Brfalse) yield return 0;
                else if (next.OpCode == OpCodes.Ldc_I4 && new[] { OpCodes.Beq, OpCodes.Bne_Un, OpCodes.Ceq }.Contains(next.Next.OpCode)) yield return (int)next.Operand;
                else if (next.OpCode == OpCodes.Switch)
                    foreach (var x in ((Instruction[])next.Operand).Select((target, value) => (target, value)).Where(x => x.target != next.Next.Operand)) yield return x.value;
        }

        static IEnumerable<MethodDefinition> Methods(TypeDefinition type) => type.Methods.Where(x => x.HasBody).Concat(type.NestedTypes.SelectMany(Methods));

        [Fact]
        public void A_new_filter_opens_on_the_value_each_filter_view_model_reads_for_the_picked_people()
        {
            var client = AssemblyDefinition.ReadAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lanmerel.Keep.Windows.exe"));
            var filters = client.MainModule.Types.Where(x => x.Properties.Any(y => y.Name == "PeopleFilterType")).ToList();

            Assert.Equal(10, filters.Count);
            Assert.All(filters, filter =>
            {
                // No constructor sets PeopleFilterType, so a new filter opens on the default value.
                Assert.DoesNotContain(filter.Methods.Where(x => x.IsConstructor).SelectMany(x => x.Body.Instructions), x => (x.Operand as MethodReference)?.Name == "set_PeopleFilterType");
                // Anything tested for other than access levels and badge types is the picked people.
                var people = Methods(filter).SelectMany(Tested).Distinct().Except(new[] { (int)PeopleFilterType.AccessLevels, (int)PeopleFilterType.BadgeType });
                Assert.Equal(new[] { (int)default(PeopleFilterType) }, people);
            });
        }
    }
}
