/*
 * Stores five station properties as a single JSON object in the inherited Values string. Each
 * getter deserializes all of Values and picks one member, falling back to a one-member literal
 * when Values is null. Each setter rebuilds the whole object from the other four getters plus the
 * new value. Setting NodeNumber to 3 on a fresh instance stores
 * {"UniqueId":0,"DirectoryNumber":"0","NodeNumber":3,"DisplayText":"Default Display
 * Text","LineState":16}.
 */
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;

namespace Keep.Zenitel.Model
{
    public class ZenitelStationInfo : GenericInfo
    {
        public ZenitelStationInfo()
        {
            // Uses the runtime type, so a subclass records its own name here rather than this
            // class's.
            this.TypeName = this.GetType().Name;
        }

        public uint UniqueId
        {
            get { return JsonConvert.DeserializeAnonymousType((Values ?? "{'UniqueId':0}"), new { UniqueId = 0u }).UniqueId; }
            set { Values = JsonConvert.SerializeObject(new { UniqueId = value, DirectoryNumber, NodeNumber, DisplayText, LineState }); }
        }

        public string DirectoryNumber
        {
            // The null fallback gives the text "0", not an empty string.
            get { return JsonConvert.DeserializeAnonymousType((Values ?? "{'DirectoryNumber': '0'}"), new { DirectoryNumber = string.Empty }).DirectoryNumber; }
            set { Values = JsonConvert.SerializeObject(new { UniqueId, DirectoryNumber = value, NodeNumber, DisplayText, LineState }); }
        }

        public byte NodeNumber
        {
            get { return JsonConvert.DeserializeAnonymousType((Values ?? "{'NodeNumber': 0}"), new { NodeNumber = (byte)0 }).NodeNumber; }
            set { Values = JsonConvert.SerializeObject(new { UniqueId, DirectoryNumber, NodeNumber = value, DisplayText, LineState }); }
        }

        public string DisplayText
        {
            get { return JsonConvert.DeserializeAnonymousType((Values ?? "{'DisplayText': 'Default Display Text'}"), new { DisplayText = string.Empty }).DisplayText; }
            set { Values = JsonConvert.SerializeObject(new { UniqueId, DirectoryNumber, NodeNumber, DisplayText = value, LineState }); }
        }

        public LineStates LineState
        {
            // The fallback literal carries the line state as a number. The setter writes the enum
            // back as a number too, because no string-enum converter is applied.
            get { return JsonConvert.DeserializeAnonymousType((Values ?? "{'LineState': 16}"), new { LineState = LineStates.StationConfiguredNotConnected }).LineState; }
            set { Values = JsonConvert.SerializeObject(new { UniqueId, DirectoryNumber, NodeNumber, DisplayText, LineState = value }); }
        }
    }
}
