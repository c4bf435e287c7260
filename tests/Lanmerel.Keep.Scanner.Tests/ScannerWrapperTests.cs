using System;
using Xunit;

namespace Lanmerel.Keep.Scanner.Tests
{
    public class ScannerWrapperTests
    {
        // ScannerWrapper creates the SDK's COM objects by CLSID in its static constructor, outside its try.
        // Without COM (Mono) every scan therefore throws, and Scanner publishes that message as failureReason.
        [Fact]
        public void Without_COM_a_scan_fails_in_the_type_initializer()
        {
            var e = Assert.Throws<TypeInitializationException>(() => ScannerWrapper.ScanId("dl", 0, true, 0));

            Assert.True(e.InnerException is PlatformNotSupportedException || e.InnerException is System.Runtime.InteropServices.COMException);
            Assert.Contains("Lanmerel.Keep.Scanner.ScannerWrapper", e.Message);
        }
    }
}
