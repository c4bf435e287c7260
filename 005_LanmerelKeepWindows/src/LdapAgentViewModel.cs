/*
 * Edits one LDAP agent in a folder: it loads the agent, the user linked to it, the folder's users,
 * the LDAP queries attached to the agent and the folder's person custom forms, and writes edits
 * back through GlobalContext.Client. Create builds the instance and sets Folder, and Initialize
 * then loads the data and hooks change tracking onto AssignedLdapQueries. Saving stores the agent
 * first so that it has a key, then reconciles the user link, applies the pending query creates,
 * updates and deletes from ChangeTrackers, and applies each query's custom form links. It ends by
 * broadcasting RefreshRequired, and RefreshRequired messages for the same folder reload the user
 * or custom form lists.
 */
namespace Lanmerel.Keep.Windows
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.ComponentModel.DataAnnotations;
   using System.Linq;
   using System.Threading.Tasks;
   using System.Windows;
   using System.Windows.Input;

   using DevExpress.Mvvm;
   using DevExpress.Mvvm.DataAnnotations;
   using DevExpress.Mvvm.POCO;
   using DevExpress.Xpf.Core;

   using Lanmerel.Keep.WebApi.Model;

   /// <summary>
   /// Validation through INotifyDataErrorInfo covers only the display name, and reports it only
   /// while IsSubmitting is set.
   /// </summary>
   public class LdapAgentViewModel : DocumentViewModel<LdapAgentInfo>, INotifyDataErrorInfo
   {
      protected LdapAgentViewModel(LdapAgentInfo item) : base(item)
      {
         // The handler compares against Folder.Key, so it depends on Create having assigned
         // Folder. Messages for other folders or other types are ignored, and a CustomForm refresh
         // must name that generic type.
         Messenger.Default.Register<RefreshRequired>(this, async x =>
         {
            if (x.FolderKey == Folder.Key)
            {
               if (x.ForType == typeof(UserInfo))
               {
                  await this.LoadUsers();
               }

               if ((x.ForType == typeof(GenericInfo)) && (x.GenericTypeName == "CustomForm"))
               {
                  await this.LoadCustomForms();
               }
            }
         });
      }

      /// <summary>
      /// The returned task is already complete, since nothing is awaited. With ldapAgent left null,
      /// the caption falls back to the New_LDAP_Agent resource.
      /// </summary>
      public static Task<LdapAgentViewModel> Create(FolderInfo folder, LdapAgentInfo ldapAgent = null)
      {
         // ViewModelSource builds a generated subclass of this type, which is why the constructor
         // is protected and the collections are virtual properties.
         var viewModel = ViewModelSource.Create(() => new LdapAgentViewModel(ldapAgent));
         viewModel.Caption = viewModel.CommonName ?? Properties.Resources.New_LDAP_Agent;
         viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Actions/OpenHyperlink_16x16.png");
         // Folder is set after the caption, and the Caption getter appends the folder name on
         // every read.
         viewModel.Folder = folder;

         return Task.FromResult(viewModel);
      }

      protected override async Task Initialize()
      {
         try
         {
            // These loads run concurrently. During initialization each loader rethrows its
            // failure, so any error reaches the catch below, which shows it and closes the
            // document.
            await Task.WhenAll
            (
               this.LoadItem(),
               this.LoadAssignedUser(),
               this.LoadUsers(),
               this.LoadAssignedLdapQueries(),
               this.LoadCustomForms()
            );

            // Each query's custom form links can be fetched only once AssignedLdapQueries holds
            // the loaded queries, so this step waits for the first batch.
            await Task.WhenAll(AssignedLdapQueries.Select(x => this.LoadAssignedCustomForms(x)));

            // LoadAssignedLdapQueries replaces the collection object rather than filling it, so
            // the handler is attached only after the final instance exists.
            this.AddCollectionChangedEventHandler(AssignedLdapQueries);
         }
         catch (Exception ex)
         {
            DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(LdapAgentViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            this.Close();
         }
      }

      /// <summary>
      /// Adds and removes, which are not PropertyChangedEventArgs, go to the base handler, as do
      /// query property changes not named here. For example, editing a query's Port raises "Port",
      /// which passes through, while a ShowPassword toggle only refreshes Caption so that the "*"
      /// marker is re-evaluated.
      /// </summary>
      protected override void CollectionChanged(object sender, EventArgs e)
      {
         if (!(e is PropertyChangedEventArgs) ||
            ((e is PropertyChangedEventArgs) && ((PropertyChangedEventArgs)e).PropertyName != nameof(LdapQueryViewModel.ShowPassword) &&
             ((PropertyChangedEventArgs)e).PropertyName != nameof(LdapQueryViewModel.Caption) &&
             ((PropertyChangedEventArgs)e).PropertyName != nameof(LdapQueryViewModel.PersonFieldsMapping) &&
             ((PropertyChangedEventArgs)e).PropertyName != nameof(LdapQueryViewModel.AssignedCustomForms) &&
             ((PropertyChangedEventArgs)e).PropertyName != nameof(LdapQueryViewModel.ChangeTrackers)))
         {
            base.CollectionChanged(sender, e);
         }
         else
         {
            this.RaisePropertyChanged(() => this.Caption);
         }
      }

      protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Replacing the Users or CustomForms lists, which the loaders and refresh messages do, is
         // kept from the base handler, unlike every other property.
         if (e.PropertyName != nameof(Users) && e.PropertyName != nameof(CustomForms))
         {
            base.OnPropertyChanged(sender, e);
         }

         if (e.PropertyName == nameof(CommonName))
         {
            // A blank or whitespace-only name shows the default New_LDAP_Agent caption.
            this.Caption = !string.IsNullOrWhiteSpace(this.CommonName) ? this.CommonName : Properties.Resources.New_LDAP_Agent;
         }
      }

      /// <summary>
      /// Key of the user chosen for this agent. Saving looks it up in Users, so a key missing from
      /// that list counts as no user.
      /// </summary>
      public virtual string AssignedUserKey { get; set; }

      public override string Caption
      {
         get
         {
            // The caption is composed on each read from the stored text, the folder and a "*" when
            // CanSave is true. For example, "Agent1" in folder "Sales" with unsaved edits and
            // permission reads "Agent1 in Sales*", so raising Caption is how the marker gets
            // refreshed.
            return this.GetProperty(() => this.Caption) + (this.Folder != null ? " in " : string.Empty) + this.Folder?.CommonName + (this.CanSave() ? "*" : string.Empty);
         }
         set
         {
            this.SetProperty(() => this.Caption, value);
         }
      }

      /// <summary>
      /// The stored ping time is shown in local time, and a missing ping stays null.
      /// </summary>
      public DateTime? LastPing => this.GetItemProperty(() => this.LastPing)?.ToLocalTime();

      public virtual ObservableCollection<BaseViewModel<UserInfo>> Users { get; set; } = new ObservableCollection<BaseViewModel<UserInfo>>();

      public virtual ObservableCollection<LdapQueryViewModel> AssignedLdapQueries { get; set; } = new ObservableCollection<LdapQueryViewModel>();

      public virtual ObservableCollection<AssociationViewModel> CustomForms { get; set; } = new ObservableCollection<AssociationViewModel>();

      /// <summary>
      /// An unsaved agent has no links and is skipped. When more than one user references the agent
      /// through "LdapAgent", every one of those links is removed and no user is selected. Exactly
      /// one gives its key, and none gives null.
      /// </summary>
      public async Task LoadAssignedUser()
      {
         try
         {
            if (this.Item.Key != null)
            {
               var assignedUsers = await GlobalContext.Client.GetReferencingObjectsAsync<UserInfo>(this.Item, "LdapAgent");
               if (assignedUsers.Count() > 1)
               {
                  foreach (var item in assignedUsers)
                  {
                     await GlobalContext.Client.RemoveConnectedObjectAsync(item, this.Item, "LdapAgent");
                  }

                  assignedUsers = null;
                  this.AssignedUserKey = null;
               }
               else
               {
                  this.AssignedUserKey = assignedUsers.SingleOrDefault()?.Key;
               }
            }
         }
         catch (Exception ex)
         {
            if (!this.IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(LdapAgentViewModel), nameof(this.LoadUsers));
         }
      }

      public async Task LoadUsers()
      {
         try
         {
            // Replaces the whole Users collection with wrappers around the folder's users.
            var users = await GlobalContext.Client.GetUsersAsync(this.Folder);
            this.Users = new ObservableCollection<BaseViewModel<UserInfo>>(users.Select(x => new BaseViewModel<UserInfo>(x)));
         }
         catch (Exception ex)
         {
            if (!this.IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(LdapAgentViewModel), nameof(this.LoadUsers));
         }
      }

      public async Task LoadAssignedLdapQueries()
      {
         try
         {
            // An agent without a key has nothing stored on the server, so the collection stays as
            // it is.
            if (this.Item.Key != null)
            {
               var ldapQueries = await GlobalContext.Client.GetLdapQueriesForLdapAgentAsync(this.Item);
               this.AssignedLdapQueries = new ObservableCollection<LdapQueryViewModel>(ldapQueries.Select(x => LdapQueryViewModel.Create(x)));

               // The keys of the loaded queries are handed to SetItemAssoications as the agent's
               // current associations.
               this.SetItemAssoications(this.AssignedLdapQueries.Select(x => x.Key));
            }
         }
         catch (Exception ex)
         {
            if (!this.IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(LdapAgentViewModel), nameof(this.LoadAssignedLdapQueries));
         }
      }

      private async Task LoadCustomForms()
      {
         try
         {
            // Without read permission on "Generic", the CustomForms collection is left unchanged.
            if (GlobalContext.HasReadPermission("Generic"))
            {
               var genericCustomForms = await GlobalContext.Client.GetGenericsAsync(this.Folder, "CustomForm");
               // Only custom forms whose editor is Editor.Person are offered, each wrapped in an
               // AssociationViewModel.
               this.CustomForms = new ObservableCollection<AssociationViewModel>(genericCustomForms.Select(x => CustomFormItemViewModel.Create(x)).Where(x => x.Editor == Editor.Person).Select(x => new AssociationViewModel(x.Item, true)));
            }
         }
         catch (Exception ex)
         {
            if (!this.IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(LdapAgentViewModel), nameof(this.LoadCustomForms));
         }
      }

      public async Task LoadAssignedCustomForms(LdapQueryViewModel ldapQuery)
      {
         try
         {
            // The guard checks the agent's key rather than the query's, and the result replaces
            // the query's AssignedCustomForms.
            if (this.Item.Key != null)
            {
               var assignedCustomForms = await GlobalContext.Client.GetConnectedObjectsAsync(ldapQuery.Item, "CustomForm");
               ldapQuery.AssignedCustomForms = new ObservableCollection<AssociationViewModel>(assignedCustomForms.Select(x => new AssociationViewModel(x, true)));
            }
         }
         catch (Exception ex)
         {
            if (!this.IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(LdapAgentViewModel), nameof(this.LoadAssignedCustomForms));
         }
      }

      public void AddLdapQuery()
      {
         // Port 389 is the standard LDAP port. Nothing is sent to the server here, because Saving
         // stores queries whose tracker has ChangeType.Create.
         this.AssignedLdapQueries.Add(LdapQueryViewModel.Create(new LdapQueryInfo() { Port = 389, Frequency = 15000 }));
      }

      public void DeleteLdapQuery(LdapQueryViewModel ldapQuery)
      {
         this.AssignedLdapQueries.Remove(ldapQuery);
      }

      public void SetPersonMapping(LdapQueryViewModel ldapQuery)
      {
         // The Caption refresh afterwards lets the "*" marker pick up any mapping edits made in
         // the dialog.
         PersonMappingViewModel.ShowDialog(this, ldapQuery);
         this.RaisePropertyChanged(() => this.Caption);
      }

      public override async Task Saving()
      {
         try
         {
            // Setting IsSubmitting first makes GetErrors report an empty name and passes the flag
            // to the tracked queries before HasErrors is checked. With any error, nothing is sent.
            this.IsSubmitting = true;
            if (!this.HasErrors)
            {
               if (!this.AssignedLdapQueries.Any(x => x.HasErrors))
               {
                  if (this.IsDirty)
                  {
                     if (this.Item.Key == null)
                     {
                        // A new agent is replaced by the server's returned copy, so the user and
                        // query links below use its new key.
                        this.Item = await GlobalContext.Client.AddLdapAgentAsync(this.Folder, this.Item);
                     }
                     else
                     {
                        await GlobalContext.Client.UpdateLdapAgentAsync(this.Item);
                     }
                  }

                  // Resolves to null when no key is chosen or the key is not in the loaded Users
                  // list, which sends the flow to the removal branch.
                  var user = this.Users.SingleOrDefault(x => x.Key == this.AssignedUserKey)?.Item;
                  if (user != null)
                  {
                     var assignedUsers = await GlobalContext.Client.GetReferencingObjectsAsync<UserInfo>(this.Item, "LdapAgent");
                     // Every other user that references the agent loses its link, and the chosen
                     // user keeps its own.
                     if (assignedUsers.Count() >= 1)
                     {
                        foreach (var item in assignedUsers)
                        {
                           if (item.Key != user.Key)
                           {
                              await GlobalContext.Client.RemoveConnectedObjectAsync(item, this.Item, "LdapAgent");
                           }
                        }
                     }

                     // The chosen user is linked only when it did not already reference the agent
                     // when the list above was fetched.
                     if (!assignedUsers.Any(x => x.Key == user.Key))
                     {
                        await GlobalContext.Client.AssignConnectedObjectAsync(user, this.Item, "LdapAgent", true);
                     }
                  }
                  else
                  {
                     // With no user chosen, any existing link is removed. If several users still
                     // reference the agent, SingleOrDefault throws and the save stops in the
                     // catch.
                     user = (await GlobalContext.Client.GetReferencingObjectsAsync<UserInfo>(this.Item, "LdapAgent")).SingleOrDefault();
                     if (user != null)
                     {
                        await GlobalContext.Client.RemoveConnectedObjectAsync(user, this.Item, "LdapAgent");
                     }
                  }

                  // ToList iterates over a snapshot of the trackers, so a create tracker can be
                  // removed once its query is stored and linked. The other trackers are cleared
                  // only at the end, after every step has succeeded.
                  foreach (var changeTracker in this.ChangeTrackers.ToList())
                  {
                     // Trackers for anything other than an LDAP query are not handled in this
                     // loop.
                     if (changeTracker.KeepObject is LdapQueryViewModel)
                     {
                        var ldapQuery = ((LdapQueryViewModel)changeTracker.KeepObject).Item;

                        // The stored query returned by the server replaces the view model's item
                        // before it is linked, so the link uses its key.
                        if (changeTracker.ChangeType == ChangeType.Create)
                        {
                           ((LdapQueryViewModel)changeTracker.KeepObject).Item = await GlobalContext.Client.AddLdapQueryAsync(this.Folder, ldapQuery);
                           await GlobalContext.Client.AddLdapQueryToAgent(this.Item, ((LdapQueryViewModel)changeTracker.KeepObject).Item);
                           this.ChangeTrackers.Remove(changeTracker);
                        }
                        else if (changeTracker.ChangeType == ChangeType.Update)
                        {
                           await GlobalContext.Client.UpdateLdapQueryAsync(ldapQuery);
                        }
                        else if (changeTracker.ChangeType == ChangeType.Delete)
                        {
                           await GlobalContext.Client.DeleteLdapQueryAsync(ldapQuery);
                        }
                     }
                  }

                  // Custom form links are applied per query. An Update removes the link to
                  // PreviousItem and then links Item, and PreviousItem is cleared after each
                  // tracker.
                  foreach (var assignedLdapQuery in this.AssignedLdapQueries)
                  {
                     foreach (var extraChangeTracker in assignedLdapQuery.ChangeTrackers.ToList())
                     {
                        if (extraChangeTracker.KeepObject is AssociationViewModel)
                        {
                           var association = (AssociationViewModel)extraChangeTracker.KeepObject;

                           if (extraChangeTracker.ChangeType == ChangeType.Create)
                           {
                              await GlobalContext.Client.AssignConnectedObjectAsync(assignedLdapQuery.Item, (GenericInfo)association.Item, "CustomForm", false);
                           }
                           else if (extraChangeTracker.ChangeType == ChangeType.Update)
                           {
                              await GlobalContext.Client.RemoveConnectedObjectAsync(assignedLdapQuery.Item, (GenericInfo)association.PreviousItem, "CustomForm");
                              await GlobalContext.Client.AssignConnectedObjectAsync(assignedLdapQuery.Item, (GenericInfo)association.Item, "CustomForm", false);
                           }
                           else if (extraChangeTracker.ChangeType == ChangeType.Delete)
                           {
                              await GlobalContext.Client.RemoveConnectedObjectAsync(assignedLdapQuery.Item, (GenericInfo)association.Item, "CustomForm");
                           }

                           association.PreviousItem = null;
                        }
                     }

                     // Each query's trackers are cleared only after all its link calls have
                     // succeeded, so a failure leaves them pending for the next save.
                     assignedLdapQuery.ChangeTrackers.Clear();
                  }

                  // The message carries the folder, item key and name so that other views can
                  // refresh this agent.
                  Messenger.Default.Send(new RefreshRequired { FolderKey = this.Folder.Key, ForType = typeof(LdapAgentInfo), ItemKey = this.Item.Key, CommonName = this.Item.CommonName });

                  // Clearing these last means that a failure earlier leaves the agent dirty and
                  // CanSave still true, though completed creates have already left ChangeTrackers.
                  this.ChangeTrackers.Clear();
                  this.IsDirty = false;
               }
            }
         }
         catch (Exception ex)
         {
            // A failure is shown to the user, and the pending trackers and dirty flag stay as they
            // were.
            DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ProjectViewModel), nameof(this.Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
         }
      }

      public override void Delete(Action action)
      {
         // The incoming action is discarded. base.Delete receives this replacement, which deletes
         // on the server, broadcasts the refresh and closes, catching its own errors because the
         // async lambda runs as a void delegate.
         action = new Action(async () =>
         {
            try
            {
               await GlobalContext.Client.DeleteLdapAgentAsync(this.Item);

               Messenger.Default.Send(new RefreshRequired { FolderKey = this.Folder.Key, ForType = typeof(LdapAgentInfo), ItemKey = this.Item.Key });

               this.Close();
            }
            catch (Exception ex)
            {
               DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ProjectViewModel), nameof(this.Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
         });

         base.Delete(action);
      }

      public override bool CanSave()
      {
         // Saving is possible when the agent, its tags, its own trackers or any query's trackers
         // have pending changes and no save or delete is running. The permission needed depends on
         // the key: create for a new agent, update for a stored one.
         if ((this.IsDirty || this.IsTagsDirty || this.ChangeTrackers.Any() || this.AssignedLdapQueries.SelectMany(x => x.ChangeTrackers).Any()) && !this.IsSaving && !this.IsDeleting)
         {
            return (this.Key == null && GlobalContext.HasCreatePermission("LdapAgent")) || (this.Key != null && GlobalContext.HasUpdatePermission("LdapAgent"));
         }

         return false;
      }

      public override bool CanSaveClose()
      {
         // Uses the same rule as CanSave.
         if ((this.IsDirty || this.IsTagsDirty || this.ChangeTrackers.Any() || this.AssignedLdapQueries.SelectMany(x => x.ChangeTrackers).Any()) && !this.IsSaving && !this.IsDeleting)
         {
            return (this.Key == null && GlobalContext.HasCreatePermission("LdapAgent")) || (this.Key != null && GlobalContext.HasUpdatePermission("LdapAgent"));
         }

         return false;
      }

      private bool isSubmitting;

      [Display(AutoGenerateField = false)]
      public bool IsSubmitting
      {
         get => this.isSubmitting;
         set
         {
            this.isSubmitting = value;
            this.RaisePropertyChanged(() => this.IsSubmitting);
            // Raising CommonName makes bound editors query GetErrors again, so the missing-name
            // error appears as soon as submission starts.
            this.RaisePropertyChanged(() => this.CommonName);

            // Only queries that have a tracker in ChangeTrackers receive the flag. Loaded queries
            // that have not been changed are not set.
            foreach (var item in this.ChangeTrackers.Select(x => x.KeepObject).OfType<LdapQueryViewModel>())
            {
               item.IsSubmitting = value;
            }
         }
      }

      public IEnumerable GetErrors(string propertyName)
      {
         // A null name asks for all errors. The name check fails only for null or empty text, so a
         // name made of spaces passes here.
         if (propertyName == null || propertyName == nameof(this.CommonName))
         {
            if (this.IsSubmitting && string.IsNullOrEmpty(this.CommonName))
            {
               return new[] { Properties.Resources.Please_enter_a_display_name };
            }
         }

         return null;
      }

      [Display(AutoGenerateField = false)]
      public bool HasErrors => this.GetErrors(null) != null;

      public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

      private void RaiseErrorsChanged(string propertyName)
      {
         ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
      }
   }
}
