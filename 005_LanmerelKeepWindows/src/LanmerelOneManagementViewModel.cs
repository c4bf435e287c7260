/*
 * Builds the list of people in a folder as two groups. Accepted people are Person documents
 * carrying the cardholder moniker namespace. Pending invites are unexpired certificate-request
 * generics linked to a person. LoadData runs two aggregation queries, turns each result into an
 * item view model with a status, and records both counts. A RefreshRequired message for person
 * data with a Delete or invite action repeats the load. RevokeInvite deletes the folder's
 * certificate requests before reloading.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm.Native;
using System.Collections.ObjectModel;
using MongoDB.Bson.Serialization.Serializers;

namespace Lanmerel.Keep.Windows
{
	public class LanmerelOneManagementViewModel : ListViewModel<LanmerelOneManagementItemViewModel>
	{
		/// <summary>
		/// Patterns for ParseDateTime; the trimmed text must match one of them exactly under
		/// invariant culture.
		/// </summary>
		public string[] FORMATS = { "yyyy-MM-ddTHH:mm:ss", "MM/dd/yyyy HH:mm:ss" };
		/// <summary>
		/// The loading overlay shows only after the view has loaded and while a load is running.
		/// OnIsLoadingDataChanged is the POCO change callback that re-raises ShowLoading whenever
		/// IsLoadingData flips.
		/// </summary>
		public override bool ShowLoading => IsLoaded && IsLoadingData;

		public virtual bool IsLoadingData { get; set; }
		public void OnIsLoadingDataChanged() =>
			RaisePropertyChanged(() => ShowLoading);

		private bool isSubmitting;

		/// <summary>
		/// Virtual, so the POCO proxy raises change notification. LoadData replaces the whole
		/// collection rather than adding to it.
		/// </summary>
		public virtual ObservableCollection<LanmerelOneManagementItemViewModel> People { get; set; } = new ObservableCollection<LanmerelOneManagementItemViewModel>();

		public virtual int PendingInvitesCount { get; set; }
		public virtual int AcceptedInvitesCount { get; set; }

		protected LanmerelOneManagementViewModel()
		{
			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				if (x.FolderKey == Folder.Key && x.ForType == typeof(PersonInfo))
				{
					if (x.Action == "Delete" || x.Action == "LanmerelOneInvite")
                    {
                        await Task.WhenAll(LoadData());
                    }
				}
			});
		}

		public static Task<LanmerelOneManagementViewModel> Create(FolderInfo folder)
		{
			var viewModel = ViewModelSource.Create(() => new LanmerelOneManagementViewModel());
			viewModel.Caption = Resources.Lanmerel_One_Management;
			viewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/Lanmerel_One.png"));
			viewModel.Folder = folder;
			viewModel.TargetName = DocumentHostKey;
			return Task.FromResult(viewModel);
		}

		protected override async Task Initialize()
		{
			await LoadData();
		}

		/// <summary>
		/// Pulls a timestamp out of a one-field JSON-like fragment. Braces are trimmed, the text
		/// after the first colon is kept, and spaces and quotes are trimmed. Everything from the
		/// first period onward is dropped, and text containing ISODate loses its first nine
		/// characters. Text that then fits neither format yields DateTime.MinValue instead of an
		/// exception.
		/// </summary>
		public DateTime ParseDateTime(string dateString)
		{
			string parsedString = dateString.Trim('{', '}').Split(new[] { ':' }, 2)[1]
                .Trim(' ').Trim('"').Split('.')[0];

            if(parsedString.Contains("ISODate"))
            {
                parsedString = parsedString.Substring(9);
            }

			if(!DateTime.TryParseExact(parsedString, FORMATS, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDateTime))
            {
                return DateTime.MinValue;
            }

			return parsedDateTime;
		}

		public async Task LoadData()
		{
			try
			{
				IsLoadingData = true;

				// Clearing first matters because People is only replaced when a query returns
				// rows, so an empty result leaves no stale entries.
				People.Clear();

				var pipeline = new BsonDocument[] {
					new BsonDocument
					{
						{ "$match", new BsonDocument
							{
								{"_t", "Person"},
								{"Monikers.Namespace", "com.lanmerel.Keep-Cardholders" },
							}
						}
					},
					new BsonDocument
					{
						{ "$project", new BsonDocument
							{
								{"_id", 1 },
								{"CommonName", 1 },
								{"ObjectLinks", 1 },
								{"Monikers", 1 },
								{"InFolderId", 1 }
							}
						}
					}
				};

				var result = await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", pipeline, 60, false);

                if (result.Any())
                {
					People = new ObservableCollection<LanmerelOneManagementItemViewModel>(result.Select(x => {
                        PersonInfo info = BsonSerializer.Deserialize<PersonInfo>(x);

                        return new LanmerelOneManagementItemViewModel(info)
                        {
                            Key = x["_id"].AsObjectId.ToString(),
                            InFolderHref = "/api/f/" + x["InFolderId"].AsObjectId.ToString(),
                            Status = InviteStatus.Accepted
                        };
                    }
                    ));
                }

				// Counts every Person document the first query returned, each shown as Accepted.
				AcceptedInvitesCount = result.Count();

				// Second query: unexpired certificate requests, one row per person link. The
				// person's fields are joined in under Person by the $keepLookup stage and then
				// projected.
				pipeline = new BsonDocument[]
				{
					new BsonDocument
					{
					  {"$match", new BsonDocument
						{
							{"_t", "Generic"},
							{"TypeName", "com.lanmerel.cardholders.certrequest" }
						}
					  }
					},
					new BsonDocument
					{
					  {"$match", new BsonDocument
						{
							{"Values.ExpiresOn", new BsonDocument { {"$gte", DateTime.UtcNow} } }
						}
					  }
					},
					new BsonDocument { {"$unwind", "$ObjectLinks" } },
					new BsonDocument { { "$match", new BsonDocument { {"ObjectLinks.Relation","Person"}}} },
					new BsonDocument{ {"$keepLookup", new BsonDocument{ { "as", "Person" }, {"localField", "ObjectLinks.LinkedObjectId"} } } },

					new BsonDocument
					{
						{ "$project", new BsonDocument
							{
								{"Person._id", 1 },
								{"Person.CommonName", 1 },
								{"Person.ObjectLinks", 1 },
								{"Person.Monikers", 1 },
								{"Person.InFolderId", 1 }
							}
						}
					}
				};

				var invitesResult = await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", pipeline, 60, false);

                if(invitesResult.Any())
                {
                    BsonSerializer.Deserialize<PersonInfo>(invitesResult.First());
                    // Pending rows are appended after the accepted ones by building a new
                    // collection, so the People setter fires for the combined list.
                    People = new ObservableCollection<LanmerelOneManagementItemViewModel>(People.Concat(new ObservableCollection<LanmerelOneManagementItemViewModel>(invitesResult.Select(x => {
                        PersonInfo info = BsonSerializer.Deserialize<PersonInfo>(x["Person"].AsBsonDocument);

                        return new LanmerelOneManagementItemViewModel(info)
                        {
                            Key = x["Person"]["_id"].AsObjectId.ToString(),
                            InFolderHref = "/api/f/" + x["Person"]["InFolderId"].AsObjectId.ToString(),
                            Status = InviteStatus.Pending
                        };
                    }
                    ))));
                }

				// Counts link rows, so a request linked to two people adds two.
				PendingInvitesCount = invitesResult.Count();
			}
			catch (Exception ex)
			{
				// A failure before initialization propagates, so Initialize fails with it;
				// afterwards the failure is only handled.
				if (!IsInitialized)
					throw ex;

				GlobalContext.HandleException(ex, nameof(LanmerelOneManagementViewModel), "LoadData");
			}

			// Reached after success and after a handled failure, so the overlay clears in both
			// cases.
			IsLoadingData = false;
		}

		/// <summary>
		/// Backed by a field rather than a virtual auto property, so it raises its own change
		/// notification.
		/// </summary>
		public bool IsSubmitting
		{
			get => isSubmitting;
			set
			{
				isSubmitting = value;
				RaisePropertyChanged(() => IsSubmitting);
			}
		}

		/// <summary>
		/// Asks for confirmation, then deletes each certificate-request generic the client returns
		/// for the folder, one at a time. It then reloads so both lists and counts reflect the
		/// removal.
		/// </summary>
		public async Task RevokeInvite()
        {
			if(DXMessageBox.Show(Resources.revoke_all_outstanding, Resources.Revoke_Lanmerel_One_Invites, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != MessageBoxResult.OK)
            {
				return;
            }

			var cardholderCertRequests = await GlobalContext.Client.GetGenericsAsync(Folder, "com.lanmerel.cardholders.certrequest");
			
			foreach(var cardholderCertRequest in cardholderCertRequests)
            {
				await GlobalContext.Client.DeleteGenericAsync(cardholderCertRequest);
            }

			await LoadData();
        }
	}
}
