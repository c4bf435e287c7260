/*
 * Seeds the keep store with static objects: two service-container apps, each with one linked event
 * type, and iOS and Android platform entries under the existing mobile app. Each method first
 * looks up objects that must already exist, such as the root object with no containing folder or
 * the mobile app, then inserts new documents linked to them. After its inserts it records a build
 * number through UpdateToBuild. Any exception is logged as fatal and rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Helpers;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
	public partial class SetupStaticData
	{
		public static async Task AddServiceContainerAppAsync()
		{
			try
			{
				#region Service Container App

				// Single throws unless exactly one stored object of any type has a null
				// InFolderId, so this needs the root folder and no other object without a parent.
				var keepSysConfFolder = Repository.KeepObjects.AsQueryable()
					.Single(x => x.InFolderId == null);

				// The app sits directly in the root folder, and both its InstanceScope and
				// InInstance links point to that same root.
				var serviceContainerApp = new App
				{
					CommonName = "Service Container App",
					ApiKey = "Lanmerel.Keep.ServiceContainer",
					InFolderId = keepSysConfFolder.Id,
					ParentFolderIds = new[] { keepSysConfFolder.Id },
					ObjectLinks = new[]
					{
						keepSysConfFolder.AsObjectLink("InstanceScope"),
						keepSysConfFolder.AsObjectLink("InInstance"),
					},
				};

				// The event type below reads serviceContainerApp.Id for its App link, so it is
				// built only after this insert.
				await Repository.KeepObjects.InsertOneAsync(serviceContainerApp);

				var serviceContainerEventTypes = new[]
					{
					new EventType
					{
						// The event type copies the app's folder placement and reuses the app's
						// two scope links, so it resolves to the same root as the app.
						CommonName = "Service Container Event",
						InFolderId = serviceContainerApp.InFolderId,
						ParentFolderIds = serviceContainerApp.ParentFolderIds,
						MessageTemplateLong = "Service Container {MacAddress} {Action} {Outcome}",
						MessageTemplateShort = "Service Container {MacAddress} {Action} {Outcome}",
						Monikers = new[]
						{
							new Moniker
							{
								Namespace = "Lanmerel.Keep.ServiceContainer",
								Nickname = "GeneralEvent",
							}
						},
						ObjectLinks = new[]
						{
							new ObjectLink
							{
								CommonName = serviceContainerApp.CommonName,
								LinkedObjectId = serviceContainerApp.Id,
								Relation = "App",
							},
							serviceContainerApp.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
							serviceContainerApp.ObjectLinks.Single(x => x.Relation == "InInstance"),
						},
					},
				};

				// This is a separate write from the app insert; if it fails, the app document
				// stays stored and UpdateToBuild is not reached.
				await Repository.KeepObjects.InsertManyAsync(serviceContainerEventTypes);

				// Runs only after both inserts succeed, so a failed seed never records build 18.
				await UpdateToBuild(18);

				#endregion
			}
			catch (Exception ex)
			{
				// Logs with the exception message as a structured property, then the bare throw
				// keeps the original stack trace for the caller.
				Serilog.Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
				throw;
			}
		}

		public static async Task AddServiceContainerCommandsAppAsync()
		{
			try
			{
				#region Service Container App Commands

				// Same root lookup as AddServiceContainerAppAsync; it throws unless exactly one
				// object has no folder.
				var keepSysConfFolder = Repository.KeepObjects.AsQueryable()
					.Single(x => x.InFolderId == null);

				var serviceContainerCommandApp = new App
				{
					CommonName = "Service Container App Commands",
					ApiKey = "Lanmerel.Keep.ServiceContainer.Commands",
					InFolderId = keepSysConfFolder.Id,
					ParentFolderIds = new[] { keepSysConfFolder.Id },
					ObjectLinks = new[]
					{
						keepSysConfFolder.AsObjectLink("InstanceScope"),
						keepSysConfFolder.AsObjectLink("InInstance"),
					},
				};

				await Repository.KeepObjects.InsertOneAsync(serviceContainerCommandApp);

				var serviceContainerCommandEventTypes = new[]
					{
					new EventType
					{
						// Unlike the service container event, this type sets only
						// MessageTemplateLong.
						CommonName = "Service Container Command",
						InFolderId = serviceContainerCommandApp.InFolderId,
						ParentFolderIds = serviceContainerCommandApp.ParentFolderIds,
						MessageTemplateLong = "Service Container Command: {Command}",
						Monikers = new[]
						{
							new Moniker
							{
								Namespace = "Lanmerel.Keep.ServiceContainer.Commands",
								Nickname = "GeneralCommand",
							}
						},
						ObjectLinks = new[]
						{
							new ObjectLink
							{
								CommonName = serviceContainerCommandApp.CommonName,
								LinkedObjectId = serviceContainerCommandApp.Id,
								Relation = "App",
							},
							serviceContainerCommandApp.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
							serviceContainerCommandApp.ObjectLinks.Single(x => x.Relation == "InInstance"),
						},
					},
				};

				await Repository.KeepObjects.InsertManyAsync(serviceContainerCommandEventTypes);

				// Recorded only after both inserts succeed.
				await UpdateToBuild(19);

				#endregion
			}
			catch (Exception ex)
			{
				Serilog.Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
				throw;
			}
		}

		public static async Task AddMobileIosPlatformAsync()
		{
			try
			{
				#region Keep Mobile DNA Platform (iOS)

				// Restricted to Instance documents, so only a root that is an Instance matches;
				// zero or several such roots throw.
				var keepInstance = Repository.KeepObjects.AsQueryable().OfType<Instance>()
					.Single(x => x.InFolderId == null);

				// The mobile app must already exist with this exact ApiKey; a missing or
				// duplicated key makes SingleAsync throw.
				var keepMobileApp = await Repository.KeepObjects.AsQueryable().OfType<MobileApp>()
					.SingleAsync(x => x.ApiKey == "lanmerel.keep.mobile");

				// The platform is linked to the mobile app and inherits that app's InstanceScope
				// and InInstance links, while its folder is the root instance.
				var keepMobileIosPlatform = new MobilePlatformApp
				{
					CommonName = "Keep Mobile (iOS Production)",
					Platform = "iOS",
					ObjectLinks = new[]
					{
						keepMobileApp.AsObjectLink("MobileApp"),
						keepMobileApp.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
						keepMobileApp.ObjectLinks.Single(x => x.Relation == "InInstance"),
					},
					InFolderId = keepInstance.Id,
					IsSandboxed = false,
					AmazonResourceName = "arn:aws:sns:us-east-1:ACCOUNT_ID:app/APNS/Lanmerel.Keep.Mobile.iOS",
					ParentFolderIds = new[] { keepInstance.Id },
				};

				await Repository.KeepObjects.InsertOneAsync(keepMobileIosPlatform);

				// Recorded only after the platform insert succeeds.
				await UpdateToBuild(14);
				#endregion
			}
			catch (Exception ex)
			{
				Serilog.Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
				throw;
			}
		}

		public static async Task AddMobileAndroidPlatformAsync()
		{
			try
			{
				#region Keep Mobile DNA Platform (Android)

				var keepInstance = Repository.KeepObjects.AsQueryable().OfType<Instance>()
					.Single(x => x.InFolderId == null);

				var keepMobileApp = await Repository.KeepObjects.AsQueryable().OfType<MobileApp>()
					.SingleAsync(x => x.ApiKey == "lanmerel.keep.mobile");

				// Built the same way as the iOS entry, differing in name, platform, resource name
				// and IsSandboxed being true.
				var keepMobileAndroidPlatform = new MobilePlatformApp
				{
					CommonName = "Keep Mobile (Android)",
					Platform = "Android",
					ObjectLinks = new[]
					{
						keepMobileApp.AsObjectLink("MobileApp"),
						keepMobileApp.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
						keepMobileApp.ObjectLinks.Single(x => x.Relation == "InInstance"),
					},
					InFolderId = keepInstance.Id,
					IsSandboxed = true,
					AmazonResourceName = "arn:aws:sns:us-east-1:ACCOUNT_ID:app/GCM/Lanmerel.Keep.Mobile.Android",
					ParentFolderIds = new[] { keepInstance.Id },
				};

				await Repository.KeepObjects.InsertOneAsync(keepMobileAndroidPlatform);

				// Recorded only after the platform insert succeeds.
				await UpdateToBuild(13);
				#endregion
			}
			catch (Exception ex)
			{
				Serilog.Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
				throw;
			}
		}

	}
}
