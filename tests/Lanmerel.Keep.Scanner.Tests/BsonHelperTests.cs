using System;
using Lanmerel.Keep.Scanner.Helpers;
using MongoDB.Bson;
using Xunit;

namespace Lanmerel.Keep.Scanner.Tests
{
    public class BsonHelperTests
    {
        [Fact]
        public void A_scan_request_is_read_back_from_the_events_base64_BSON()
        {
            var request = new BsonDocument { { "ScannerName", "Front desk" }, { "RequestId", BsonNull.Value }, { "type", "passport" }, { "region", 2 } };

            var document = Convert.ToBase64String(request.ToBson()).BsonBase64ToBsonDocument();

            Assert.Equal("Front desk", document.GetValue("ScannerName", BsonValue.Create("")).AsString);
            Assert.True(document.GetValue("RequestId", "").IsBsonNull);
            Assert.Equal(2, document.GetValue("region", BsonValue.Create(0)).AsInt32);
            Assert.True(document.GetValue("detectstate", BsonValue.Create(true)).AsBoolean);
            Assert.Throws<FormatException>(() => "not base64!".BsonBase64ToBsonDocument());
        }
    }
}
