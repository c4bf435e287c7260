using System.Linq;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using Xunit;

namespace Lanmerel.Keep.WebApi.Model.Tests
{
    public class ModelSerializationTests
    {
        static readonly JsonSerializerSettings Typed = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };

        [Fact]
        public void Person_round_trips_through_json_with_type_names_of_the_model_assembly()
        {
            var person = new PersonInfo
            {
                Key = "5f1d7c2e9b1e8a3d4c5b6a79",
                GivenName = "Ada",
                Surname = "Lovelace",
                Addresses = new AddressInfo[] { new EmailAddressInfo { Key = "a1", MailTo = "ada@example.org" }, new PhoneInfo { Key = "p1", Number = "555-0100" } },
                CardAssignments = new[] { new CardAssignmentInfo { Key = "c1", EncodedCardNumber = 4242, LastUsed = new LastUsedItem { Reader = "Front door" } } },
                ElevatorUserSettings = new ElevatorUserSettingsInfo[] { new KoneElevatorUserSettingsInfo { ControllerKey = "k1", DefaultFloor = 3 } }
            };

            var json = JsonConvert.SerializeObject(person, Typed);
            Assert.Contains("\"$type\":\"Lanmerel.Keep.WebApi.Model.PersonInfo, Lanmerel.Keep.WebApi.Model\"", json);
            Assert.Contains("\"$type\":\"Lanmerel.Keep.WebApi.Model.EmailAddressInfo, Lanmerel.Keep.WebApi.Model\"", json);

            var back = (PersonInfo)JsonConvert.DeserializeObject<BaseInfo>(json, Typed);
            Assert.Equal("Lovelace", back.Surname);
            Assert.Equal("ada@example.org", Assert.IsType<EmailAddressInfo>(back.Addresses[0]).MailTo);
            Assert.Equal("555-0100", Assert.IsType<PhoneInfo>(back.Addresses[1]).Number);
            Assert.Equal("Front door", back.CardAssignments.Single().LastUsed.Reader);
            Assert.Equal(3, Assert.IsType<KoneElevatorUserSettingsInfo>(back.ElevatorUserSettings.Single()).DefaultFloor);
        }

        [Fact]
        public void Dispatch_settings_round_trip_through_bson_by_their_discriminator()
        {
            DestinationDispatchSettings settings = new KoneDestinationDispatchSettings { HasFrontAndRearFloors = true, MaxElevatorCabinAccessConfigurations = 8 };

            var document = settings.ToBsonDocument<DestinationDispatchSettings>();
            Assert.Equal(new BsonArray { "DestinationDispatchSettings", "KoneDestinationDispatchSettings" }, document["_t"]);

            var back = Assert.IsType<KoneDestinationDispatchSettings>(BsonSerializer.Deserialize<DestinationDispatchSettings>(document));
            Assert.True(back.HasFrontAndRearFloors);
            Assert.Equal(8, back.MaxElevatorCabinAccessConfigurations);
        }

        [Fact]
        public void A_persons_event_data_with_an_email_and_a_phone_address_decodes_as_the_audit_log_reads_it()
        {
            // The person as the server's event data holds it: each address typed by its class name, a class this process has not
            // written to BSON.
            var document = new BsonDocument { { "_t", "PersonInfo" }, { "Surname", "Lovelace" }, { "Addresses", new BsonArray {
                new BsonDocument { { "_t", "EmailAddressInfo" }, { "MailTo", "ada@example.org" } }, new BsonDocument { { "_t", "PhoneInfo" }, { "Number", "555-0100" } } } } };

            var person = BsonSerializer.Deserialize<PersonInfo>(document);
            Assert.Equal("ada@example.org", Assert.IsType<EmailAddressInfo>(person.Addresses[0]).MailTo);
            Assert.Equal("555-0100", Assert.IsType<PhoneInfo>(person.Addresses[1]).Number);
        }

        [Fact]
        public void An_event_document_with_fields_the_model_lacks_still_loads()
        {
            var document = new BsonDocument { { "Key", "e1" }, { "RequiresAcknowledgement", true }, { "FieldTheModelLacks", "x" } };
            var back = BsonSerializer.Deserialize<EventMessageData>(document);
            Assert.Equal("e1", back.Key);
            Assert.True(back.RequiresAcknowledgement);
        }

        [Fact]
        public void Created_on_comes_from_an_object_id_key_and_is_null_for_other_keys()
        {
            var id = ObjectId.GenerateNewId(new System.DateTime(2024, 5, 1, 12, 0, 0, System.DateTimeKind.Utc));
            Assert.Equal(new System.DateTime(2024, 5, 1, 12, 0, 0, System.DateTimeKind.Utc), new FolderInfo { Key = id.ToString() }.CreatedOn());
            Assert.Null(new FolderInfo { Key = "not-an-object-id" }.CreatedOn());
            Assert.Null(new FolderInfo().CreatedOn());
        }

        [Fact]
        public void An_object_link_carries_the_objects_key_name_and_href()
        {
            var link = new PersonInfo { Key = "p1", CommonName = "Ada", Href = "/api/f/f1/people/p1" }.AsObjectLink("Host");
            Assert.Equal(("p1", "Ada", "Host", "/api/f/f1/people/p1"), (link.LinkedObjectKey, link.CommonName, link.Relation, link.Href));
        }
    }
}
