/*
 * Base of all messages, holding an optional SCP id and printing itself as type name plus JSON.
 */
using Newtonsoft.Json;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class Message
    {
        public int? ScpId { get; set; }

        public override string ToString()
        {
            try
            {
                return $"{GetType()}:{JsonConvert.SerializeObject(this)}";
            }
            catch
            {
                // Falls back to the default type-name text if serialization throws.
                return base.ToString();
            }
        }
    }
}
