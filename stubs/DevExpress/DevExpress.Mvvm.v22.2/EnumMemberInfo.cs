// Stand-in for DevExpress.Mvvm.EnumMemberInfo (DevExpress.Mvvm v22.2): one enum value as offered by an EnumItemsSource.
namespace DevExpress.Mvvm {
    public class EnumMemberInfo {
        public EnumMemberInfo(object id, string name, string description = null) { Id = id; Name = name; Description = description; }
        public object Id { get; }
        public string Name { get; }
        public string Description { get; }
        public override string ToString() => Name;
    }
}
