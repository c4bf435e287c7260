// The driver tests (tests/Lanmerel.Keep.Dorvevia.Tests) check the internal DataHelpers rules.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lanmerel.Keep.Dorvevia.Tests")]
