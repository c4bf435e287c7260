/*
 * Seeds a MongoDB collection with static setup records: apps, a mobile platform, event types and
 * an access right. Each public or private step finds the single root instance, whose InFolderId is
 * null, files new objects under it and links them to it through InInstance and InstanceScope
 * object links. Inserts run in order, so later objects can link to the Ids of earlier ones. Any
 * failure is logged as fatal and rethrown, which stops the setup.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData 
    {
		public static async Task SetupEventDataObjects()
        {
	        try
	        {
				// Single throws unless exactly one Instance has no parent folder, so this step
				// needs exactly one root instance to exist already.
				var instance = Repository.KeepObjects.AsQueryable().OfType<Instance>()
			        .Single(x => x.InFolderId == null);

		        var app = new MobileApp
		        {
			        CommonName = "Keep Mobile",
			        ApiKey = "lanmerel.keep.mobile",
			        InFolderId = instance.Id,
			        ParentFolderIds = new[] {instance.Id},
			        ObjectLinks = new[]
			        {
				        instance.AsObjectLink("InstanceScope"),
				        instance.AsObjectLink("InInstance")
			        }
		        };

		        // The app is inserted before the platform and the event type are built, because
		        // they read app.Id for their links.
		        await Repository.KeepObjects.InsertOneAsync(app, new InsertOneOptions {BypassDocumentValidation = false});

		        var platform = new MobilePlatformApp
		        {
			        CommonName = "Keep Mobile (iOS)",
			        Platform = "iOS",
			        ObjectLinks = new[]
			        {
				        app.AsObjectLink("MobileApp"),
				        app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
				        app.ObjectLinks.Single(x => x.Relation == "InInstance")
			        },
			        InFolderId = instance.Id,
			        IsSandboxed = true,
			        AmazonResourceName = "arn:aws:sns:us-east-1:123456789012:app/APNS_SANDBOX/Lanmerel.Keep.Mobile.iOS",
					ParentFolderIds = new[] {instance.Id}
		        };
		        await Repository.KeepObjects.InsertOneAsync(platform, new InsertOneOptions {BypassDocumentValidation = false});


		        // With IsOrdered false, the server tries every document in the batch even if one
		        // fails. Any failure still throws and reaches the catch below.
		        await Repository.KeepObjects.InsertManyAsync(new EventType[]
		        {
			        new EventType
			        {
				        CommonName = "Application Registered",
				        InFolderId = app.InFolderId,
				        ParentFolderIds = app.ParentFolderIds,
				        MessageTemplateLong = "{App} on {Platform} registered by {User.CommonName}.",
				        MessageTemplateShort = "{App} on {Platform} registered by {User.CommonName}.",
				        Monikers = new[]
				        {
							new Moniker
							{
								Namespace = "lanmerel.keep.mobile",
								Nickname = "AppRegistered"
							} 
						},
				        ObjectLinks = new[]
						{
							// app (maybe InApplication)
							new ObjectLink
							{
								CommonName = app.CommonName,
								LinkedObjectId = app.Id,
								Relation = "App"
							},
							app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
							app.ObjectLinks.Single(x => x.Relation == "InInstance")
						}
					},
		        }, new InsertManyOptions {BypassDocumentValidation = false, IsOrdered = false});


		        // The build update runs only after every insert above has succeeded. An exception
		        // skips it.
		        await UpdateToBuild(12);
	        }
	        catch (Exception ex)
	        {

		        // Only the message goes into the template, and the full exception is passed as
		        // well so the stack trace is logged.
		        Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);


		        // A bare throw rethrows the same exception with its stack trace, so the caller
		        // sees the setup fail after logging.
		        throw;
	        }

		}

		private static async Task KeepImageCapture()
		{
			try
			{
				var keepApi = Repository.KeepObjects.AsQueryable().OfType<Instance>()
					.Single(x => x.InFolderId == null);

				// Unlike the other setup steps, the links are added after the app is constructed
				// rather than set in the initializer.
				var app = new App
				{
					CommonName = "Keep Image Capture",
					ApiKey = "KeepImageCapture",
					InFolderId = keepApi.Id,
					ParentFolderIds = new[] {keepApi.Id}
				};

				app.ObjectLinks.Add(keepApi.AsObjectLink("InInstance"));
				app.ObjectLinks.Add(keepApi.AsObjectLink("InstanceScope"));
				await Repository.KeepObjects.InsertOneAsync(app, new InsertOneOptions {BypassDocumentValidation = false});

				// The event type copies the app's folder fields, so it sits in the same folder as
				// the app.
				var imageCaptured = new EventType
				{
					CommonName = "Image Captured",
					InFolderId = app.InFolderId,
					ParentFolderIds = app.ParentFolderIds,
					MessageTemplateLong = "Image captured on device {Device.CommonName}",
					MessageTemplateShort = "Image captured on device {Device.CommonName}",
					Monikers = new[] {new Moniker {Namespace = "KeepImageCapture", Nickname = "ImageCaptured"}},
					ObjectLinks = new[]
					{
						app.AsObjectLink("App"),
						app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
						app.ObjectLinks.Single(x => x.Relation == "InInstance")
					},
					// Instead of adding this dynamically requiring a database call
					NonLogging = true
				};

				// This insert uses the driver's default options, unlike the other inserts in this
				// class.
				await Repository.KeepObjects.InsertOneAsync(imageCaptured);

				// This step records build 5, while SetupEventDataObjects records build 12.
				await UpdateToBuild(5);
			}
			catch (Exception ex)
			{
				Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);

				throw;
			}
		}

		public static async Task SetupSecurityObjects()
        {
	        try
	        {
				// Unlike the other steps, this query is not limited to Instance. SingleAsync
				// throws if any other object, of any type, also has a null InFolderId.
				var instance = await Repository.KeepObjects.Find(x => x.InFolderId == null)
					.SingleAsync();

				// The group must carry the "Group" discriminator and a metadata entry for KeepApi
				// whose values have IsAdministratorsGroup set to true. SingleAsync throws unless
				// exactly one group matches.
				var calculatedCredentialGroup = await Repository.KeepObjects.OfType<Group>().Find(Builders<Group>.Filter.And(
						Builders<Group>.Filter.Eq("_t", "Group"),
						Builders<Group>.Filter.ElemMatch(x => x.Metadata,
							Builders<Metadata>.Filter.And(
								Builders<Metadata>.Filter.Eq(x => x.Application, "KeepApi"),
								Builders<Metadata>.Filter.Eq("Values.IsAdministratorsGroup", true)))))
					.SingleAsync();

		        var groupTypes = typeof(KeepObject).Assembly.GetTypes();

		        var rootNode = typeof(KeepObject);


				Node[] staticNodes = groupTypes.Where(x => rootNode.IsAssignableFrom(x))
				.Select(x => new Node
				{
					NodeName = x.Name,
					ParentNode = x.BaseType.Name
				}).ToArray();


				// The metadata for this app starts its build value at 1.
				var app = new App
				{
					CommonName = "Keep API",
					ApiKey = "KeepApi",
					InFolderId = instance.Id,
					ParentFolderIds = new[] {instance.Id},
					Metadata = new[] {new Metadata {Application = "KeepApi", Values = new BsonDocument {{"Build", 1}}}},
					ObjectLinks = new[] {instance.AsObjectLink("InstanceScope"), instance.AsObjectLink("InInstance")}
				};
				await Repository.KeepObjects.InsertOneAsync(app, new InsertOneOptions {BypassDocumentValidation = false});

		        // These event types are only built here. They are inserted at the end, after the
		        // access right.
		        var appRegistered = new EventType[]
		        {
			        new EventType
			        {
				        CommonName = "Object Modified",
				        InFolderId = app.InFolderId,
				        ParentFolderIds = app.ParentFolderIds,
				        MessageTemplateLong = "{CommonName} modified by {User.CommonName}. Action {Action}",
				        MessageTemplateShort = "{CommonName} modified by {User.CommonName}",
				        Monikers = new Moniker[] {new Moniker {Namespace = "KeepApiEvents", Nickname = "ObjectMod"}},
				        ObjectLinks = new[]
				        {
					        // app (maybe InApplication)
					        new ObjectLink
					        {
						        CommonName = app.CommonName,
						        LinkedObjectId = app.Id,
						        Relation = "App"
					        },
					        instance.AsObjectLink("InstanceScope"),
					        instance.AsObjectLink("InInstance")
				        }
			        },
		        };

				// The Id is generated on the client, so it is known before the insert.
				var keepAccess = new OperationRight
				{
					Id = ObjectId.GenerateNewId(),
					InFolderId = instance.Id,
					ParentFolderIds = new[] {instance.Id},
					CommonName = "All Access for KeepApi",
					Actions = new[] { "*" },
					System = "*",
					GrantType = GrantTypes.Grant,
					Enabled = true,
					ObjectLinks = new[] {app.AsObjectLink("Application"), calculatedCredentialGroup.AsObjectLink("Credential"), instance.AsObjectLink("InInstance"), instance.AsObjectLink("InstanceScope")}
				};
				await Repository.KeepObjects.InsertOneAsync(keepAccess, new InsertOneOptions {BypassDocumentValidation = false});

				// The event types are inserted last, so an earlier failure leaves no event types
				// behind from this step.
				await Repository.KeepObjects.InsertManyAsync(appRegistered, new InsertManyOptions {BypassDocumentValidation = false, IsOrdered = false});
			}
	        catch (Exception ex)
	        {
		        Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);

		        throw;
	        }
        }
    }
}
