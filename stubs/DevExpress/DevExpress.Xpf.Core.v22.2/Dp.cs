// Stand-in helper (no DevExpress counterpart): registers the dependency properties of the DevExpress control stand-ins.
using System.Windows;

namespace DevExpress.Xpf.Core.Native {
    static class Dp {
        public static DependencyProperty Reg<TOwner, T>(string name, T defaultValue = default(T)) =>
            DependencyProperty.Register(name, typeof(T), typeof(TOwner), new FrameworkPropertyMetadata(defaultValue));
        public static DependencyProperty Attached<TOwner, T>(string name, T defaultValue = default(T)) =>
            DependencyProperty.RegisterAttached(name, typeof(T), typeof(TOwner), new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.Inherits));
    }
}
