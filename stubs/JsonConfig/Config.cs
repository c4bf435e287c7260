// Stands in for the JsonConfig library: Config.Global is a dynamic view of the program's settings.conf
// (JSON, beside the program), over which a user config from ParseJson/SetUserConfig is laid. A setting
// that is absent reads as null.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JsonConfig
{
    public static class Config
    {
        public const string DefaultFileName = "settings.conf";

        public static ConfigObject Default { get; private set; }
        public static ConfigObject User { get; private set; }
        public static dynamic Global { get; private set; }

        static Config()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultFileName);
            Default = File.Exists(file) ? ParseJson(File.ReadAllText(file)) : new ConfigObject();
            User = new ConfigObject();
            Global = ConfigObject.Merge(User, Default);
        }

        public static ConfigObject ParseJson(string json)
        {
            return (ConfigObject)ConfigObject.FromToken(JObject.Parse(json));
        }

        public static void SetUserConfig(ConfigObject config)
        {
            User = config ?? new ConfigObject();
            Global = ConfigObject.Merge(User, Default);
        }
    }

    public class ConfigObject : DynamicObject
    {
        readonly Dictionary<string, object> members = new Dictionary<string, object>();

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            members.TryGetValue(binder.Name, out result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            members[binder.Name] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => members.Keys;

        internal static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new ConfigObject();
                    foreach (var p in ((JObject)token).Properties())
                        obj.members[p.Name] = FromToken(p.Value);
                    return obj;
                case JTokenType.Array:
                    return token.Select(FromToken).ToArray();
                case JTokenType.Integer:
                    var l = (long)token;
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Null:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        // Values of the first win; objects present in both are merged member by member.
        internal static ConfigObject Merge(ConfigObject over, ConfigObject under)
        {
            var merged = new ConfigObject();
            foreach (var kv in under.members) merged.members[kv.Key] = kv.Value;
            foreach (var kv in over.members)
            {
                merged.members[kv.Key] = kv.Value is ConfigObject o && merged.members.TryGetValue(kv.Key, out var u) && u is ConfigObject uo
                    ? Merge(o, uo)
                    : kv.Value;
            }
            return merged;
        }
    }
}
