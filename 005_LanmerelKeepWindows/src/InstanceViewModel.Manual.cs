/*
 * Drives the modal dialog for creating or editing an instance inside a folder. ShowDialog builds
 * the view model, attaches it to a new view and blocks until that window closes. Initialize works
 * out the enable and disable permissions, loads the child instances and the item at the same time,
 * then sets the policy switch from the loaded item. Saving validates through IDataErrorInfo. It
 * then either creates the instance with its administrator group, rights, message templates and an
 * always schedule, or pushes the name, policy and time zone for an existing one. Enable and
 * disable post to a management endpoint, walking child instances for an enterprise instance.
 */
#pragma warning disable 1591 // Ignore "Missing XML Comment" warning

using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq.Expressions;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpf.Core;
using Flurl.Http;
using Newtonsoft.Json;
using System.Windows.Media;
using Flurl;
using System.Threading;
using DevExpress.Mvvm.Xpf;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Commands;
using System.Reflection;
using DevExpress.XtraPrinting;
using System.Text;
using System.Threading.Tasks.Dataflow;
using System.Timers;
using DevExpress.XtraEditors;
using Lanmerel.Keep.Dorvevia.Actions;
using System.Net.NetworkInformation;
using System.Net;
using Colors = System.Windows.Media.Colors;
using Point = System.Windows.Point;


namespace Lanmerel.Keep.Windows
{
    public partial class InstanceViewModel : DocumentViewModel<InstanceInfo>, IDataErrorInfo
    {
		/// <summary>
		/// Assigned by ShowDialog. Saving, Delete, Cancel, EnableInstance and DisableInstance all
		/// close the window through it, so the model must be created through ShowDialog before any
		/// of them runs.
		/// </summary>
		private InstanceView InstanceView;
        /// <summary>
        /// Backing field, so the IsSubmitting setter can raise extra notices for the validated
        /// fields.
        /// </summary>
        private bool isSubmitting;


		/// <summary>
		/// For example, the name "North" in a folder named "Site A" gives "North in Site A". An
		/// unnamed instance uses the New_Instance resource text, and with no folder there is no
		/// suffix.
		/// </summary>
		public override string Caption => (CommonName ?? Resources.New_Instance) + (Folder != null ? " in " + Folder.CommonName : "");

        /// <summary>
        /// Seeded by ShowDialog from the instance passed in, false for a new one. It matters only
        /// on create, where it is handed to AddInstanceAsync.
        /// </summary>
        public virtual bool SharedInstance { get; set; }
        /// <summary>
        /// Set to true once validation passes and the server calls begin. Only the
        /// FailedOutcomeException handler sets it back to false.
        /// </summary>
        public virtual bool SavingStarted { get; set; }

        /// <summary>
        /// Tests the containing folder. EnableInstance and DisableInstance instead test the item
        /// itself to decide whether to walk child instances.
        /// </summary>
        public bool IsEnterpriseInstance => Folder != null && GlobalContext.IsEnterpriseInstance(Folder);

        /// <summary>
        /// Starts as the shared GlobalContext.GlobalTimeZones dictionary, not as a copy made here.
        /// </summary>
        public virtual Dictionary<string, string> TimeZones { get; set; } = GlobalContext.GlobalTimeZones;

        /// <summary>
        /// Defaults to true, so a new instance gets an administrator group unless the user unchecks
        /// it. It is read only on the create path.
        /// </summary>
        public virtual bool CreateAdministratorGroup { get; set; } = true;

        /// <summary>
        /// A null key means the item has never been saved to the server. Saving uses this to choose
        /// between create and update, and LoadChildInstances and CanEnableOrDisable use the same
        /// key test.
        /// </summary>
        public bool IsCreate => Item.Key == null;
       

        /// <summary>
        /// Protected, so instances come from ViewModelSource.Create, which builds the DevExpress
        /// POCO subclass that supplies change notices for the virtual auto-properties.
        /// </summary>
        protected InstanceViewModel(Lanmerel.Keep.WebApi.Model.InstanceInfo instance) : base(instance){}

        public static InstanceViewModel ShowDialog(Lanmerel.Keep.WebApi.Model.FolderInfo folder, Lanmerel.Keep.WebApi.Model.InstanceInfo instance = null)
        {
            // A null instance means a new one, and it is passed to the base constructor as is.
            var viewModel = ViewModelSource.Create(() => new InstanceViewModel(instance));
            viewModel.Folder = folder;
            // The null-conditional call gives false when no instance is passed.
            viewModel.SharedInstance = instance?.IsSharedInstance() ?? false;

            viewModel.InstanceView = new InstanceView();
            viewModel.InstanceView.Owner = GlobalContext.MainView;
            viewModel.InstanceView.DataContext = viewModel;
            // Blocks until the window closes, so the returned view model already reflects the
            // outcome, such as the saved Item or SavingStarted.
            viewModel.InstanceView.ShowDialog();

            return viewModel;
        }

		protected override async Task Initialize()
        {
           // Runs before LoadItem finishes, so the permission flags are worked out from the item
           // as it was passed in, not from the freshly loaded one.
           CanEnableOrDisable();
            // Both loads run at the same time, and the policy switch is set only after both finish
            // so it reflects the loaded item. Setting it to true keeps the loaded policy, because
            // the setter reuses a non-null one.
            await Task.WhenAll(LoadChildInstances(), LoadItem());

			HasPasswordPolicy = Item.PasswordPolicy != null;
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            // Caption is built from CommonName, so it must be re-raised when the name changes.
            if (e.PropertyName == nameof(CommonName)) RaisePropertyChanged(() => Caption);
            // A change to IsDisabled re-raises Folder, so anything bound to Folder re-evaluates.
            if (e.PropertyName == nameof(IsDisabled)) RaisePropertyChanged(() => Folder);
        }

		public override async Task Saving()
        {
            // Only FailedOutcomeException is caught here. Other exceptions thrown while saving
            // propagate to the caller.
            try
            {
          // Go ahead and check the password policy now
          if ((PasswordPolicy?.MaximumFailedAttempts ?? 1) == 0 &&
              DXMessageBox.Show(Resources.You_are_about_to_save_a_password_policy_with_an_allowed_failed_login_of_zero_do_you_wish_to_proceed,
                  Resources.Password_Policy, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
          {
            // Cancelling the zero-attempts warning returns before IsSubmitting is set, so no
            // validation messages appear. A missing policy counts as 1 and skips the prompt, while
            // a policy with 0 allowed attempts prompts.
            return;
          }

          // Turning this on makes the indexer start reporting an empty name or login, and
          // re-raises those properties so the form shows the errors.
          IsSubmitting = true;

          // When invalid, nothing is sent and the dialog stays open with the errors shown.
          // IsSubmitting stays on, so later edits are checked straight away.
          if (IsValid)
          {
            // Marks that server work has begun. If a FailedOutcomeException occurs, the handler
            // clears it again.
            SavingStarted = true;

            // On create, AddInstanceAsync replaces Item with the server's result. Every later call
            // in this branch uses that saved item and its new key.
            if (IsCreate)
            {
              // Create a new instance
              Item = await GlobalContext.Client.AddInstanceAsync(Folder, Item, SharedInstance);

              // Only the group and its rights depend on this flag. The message templates and the
              // always schedule are added for every new instance.
              if (CreateAdministratorGroup)
              {
                // Make a default administrator group for it
                var group = await GlobalContext.Client.AddGroupAsync(Item, new GroupInfo()
                                                                                  {
                                                                                    CommonName = Resources.Administrators + " (" + CommonName + ")",
                                                                                    Description = Resources.Default_administrators_group_used_in + " " + CommonName
                                                                                  });

                // Give some basic security stuff: every operation for every KeepAPI operation
                var applications = await GlobalContext.Client.GetAppsAsync(Folder);
                // The app list comes from the folder, not the new instance. This grant on KeepApi
                // covers every system and action and is always made. Each grant after it is made
                // only when the list contains an app with the matching ApiKey, and it allows just
                // Publish on EventType.
                await GlobalContext.Client.AddOperationRightsAsync(Item, "KeepApi",
                                                                   @group.Key,
                                                                   new OperationRightInfo
                                                                     {
                                                                       Enabled = true,
                                                                       GrantType = GrantTypes.Grant,
                                                                       System = "*",
                                                                       Actions = new[] {"*"}
                                                                     });
                // Give some basic security stuff: Dorvevia command event publishing
                if (applications.Any(x => x.ApiKey == "DorveviaCommands"))
                  await GlobalContext.Client.AddOperationRightsAsync(Item, "DorveviaCommands",
                                                                       @group.Key,
                                                                       new OperationRightInfo
                                                                         {
                                                                           Enabled = true,
                                                                           GrantType = GrantTypes.Grant,
                                                                           System = "EventType",
                                                                           Actions = new[] { "Publish" }
                                                                         });

                // Give some basic security stuff: Bosch command event publishing
                if (applications.Any(x => x.ApiKey == "BoschCommands"))
                  await GlobalContext.Client.AddOperationRightsAsync(Item, "BoschCommands",
                                                                       @group.Key,
                                                                       new OperationRightInfo
                                                                         {
                                                                           Enabled = true,
                                                                           GrantType = GrantTypes.Grant,
                                                                           System = "EventType",
                                                                           Actions = new[] { "Publish" }
                                                                         });

                // Give some basic security stuff: LDAP server event publishing
                if (applications.Any(x => x.ApiKey == "LdapService"))
                  await GlobalContext.Client.AddOperationRightsAsync(Item, "LdapService",
                                                                       @group.Key,
                                                                       new OperationRightInfo
                                                                         {
                                                                           Enabled = true,
                                                                           GrantType = GrantTypes.Grant,
                                                                           System = "EventType",
                                                                           Actions = new[] { "Publish" }
                                                                         });

                // Give some basic security stuff: Engage command event publishing
                if (applications.Any(x => x.ApiKey == "EngageServiceCommands"))
                  await GlobalContext.Client.AddOperationRightsAsync(Item, "EngageServiceCommands",
                                                                       @group.Key,
                                                                       new OperationRightInfo
                                                                         {
                                                                           Enabled = true,
                                                                           GrantType = GrantTypes.Grant,
                                                                           System = "EventType",
                                                                           Actions = new[] { "Publish" }
                                                                         });


                // Give some basic security stuff: AC command event publishing
                if (applications.Any(x => x.ApiKey == "com.lanmerel.ac.commands"))
                  await GlobalContext.Client.AddOperationRightsAsync(Item, "com.lanmerel.ac.commands",
                                                                       @group.Key,
                                                                       new OperationRightInfo
                                                                         {
                                                                           Enabled = true,
                                                                           GrantType = GrantTypes.Grant,
                                                                           System = "EventType",
                                                                           Actions = new[] { "Publish" }
                                                                         });
              }

              // Add basic message templates
              await AddMessageTemplates();

              // Add an always schedule
              await GlobalContext.Client.AddScheduleAsync(Item, new ScheduleInfo
                                                                  {
                                                                    CommonName = Resources.Always,
                                                                    IsAlways = true,
                                                                    IsReadOnly = true
                                                                  });
            }
            else
            {
              // Otherwise just set the display name (and other features that can only be set after saving)
              await GlobalContext.Client.SetCommonName(Item, Item.CommonName);
            		
              // Set the password policy
              await GlobalContext.Client.SetInstancePasswordPolicyAsync(Item, PasswordPolicy);

              // Set the time zone
              await GlobalContext.Client.SetInstanceTimeZoneAsync(Item, TimeZone);
            }

            // Notify others of the change
            Messenger.Default.Send(new RefreshRequired { FolderKey = Folder?.Key, ForType = typeof(InstanceInfo), ItemKey = Item.Key, CommonName = Item.CommonName});

            // Close the form
            InstanceView.Close();
          }
                }

                catch (FailedOutcomeException ex)
                {
                    // Cleared so the user can correct the input and save again from the same
                    // dialog.
                    SavingStarted = false;
                    // Only a JSON response body is inspected for a known error code. Any other
                    // body goes straight to the generic DisplayError.
                    if (GlobalContext.IsValidJson(ex.ResponseString))
                    {
                        // The anonymous object exists only to give DeserializeAnonymousType the
                        // shape to fill; just the Error field is read.
                        var errorResponse = new {Error = ""};
                        errorResponse = JsonConvert.DeserializeAnonymousType(ex.ResponseString, errorResponse);

                        // Each recognised code shows its own message and returns. Any other code
                        // falls through to DisplayError below.
                        if (errorResponse.Error == "CannotInsertDuplicateName")
                        {
                            DXMessageBox.Show(Resources.This_login_name_is_already_in_use_Please_select_another_login_name, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        if (errorResponse.Error == "InstanceTypeLicenseViolation")
                        {
                            DXMessageBox.Show(Resources.Unable_to_create_instance_because_the_parent_instance_type_is_not_licensed_for_this_operation, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        if (errorResponse.Error == "LicenseLimitViolation")
                        {
                            DXMessageBox.Show(Resources.Unable_to_add_shared_instance_The_license_limit_has_been_reached_Please_increase_shared_instance_licenses_to_add_another_shared_instance, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        if (errorResponse.Error == "InvalidInstanceName")
                        {
                            DXMessageBox.Show(Resources.Instance_contains_invalid_special_characters, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // Reached for a body that is not JSON or carries an unrecognised error code.
                    GlobalContext.DisplayError("InstanceViewModel", "Save", ex);
                }
        }

        

        /// <summary>
        /// Both Initialize and EnableInstance read the result of this method. DisableInstance calls
        /// it again when the list is still null.
        /// </summary>
        public async Task LoadChildInstances()
        {
            try
            {
                // An unsaved instance has no children, so ChildInstances is left as it was.
                if (Item != null && Item.Key != null)
                {
                  // Searches under the item with a filter on the Folder type.
                  var instances = await GlobalContext.Client.SearchAsync(Item, "{'_t':'Folder'}", 0, 1000, true, true);

                  // OfType and Select are lazy, so ChildInstances is a query over the search
                  // results that is evaluated again on each enumeration.
                  ChildInstances = instances.OfType<InstanceInfo>().Select(x => x);
                }
            }
            catch (Exception e)
            {
                // Before initialization the error is rethrown, so Initialize fails with it.
                // Afterwards it is only logged, and ChildInstances keeps its previous value,
                // possibly null.
                if (!IsInitialized) throw e;
                GlobalContext.HandleException(e, "InstanceViewModel", "LoadChildInstances");
            }
        }

        /// <summary>
        /// Builds two email flows in the new instance, one for the welcome message and one for the
        /// password reset. Each flow creates a template, stores its HTML, creates an alarm
        /// definition, links an event type, creates a notification action, attaches the template
        /// and links the action. The steps must run in this order because each uses an object
        /// returned by an earlier call. A failure stops the remaining steps and leaves the objects
        /// already created in place. The error is shown but not rethrown, so Saving still goes on
        /// to add the schedule.
        /// </summary>
        public async Task AddMessageTemplates()
        {
          try
          {
            // Create the new user welcome message template
            var newUserMessageTemplate = await GlobalContext.Client.AddMessageTemplateAsync(Item, new MessageTemplateInfo { CommonName = "Welcome to " + (GlobalContext.IsAccessXpert ? "AccessXpert" : "Lanmerel"), IsHtml = true});

            // Add its content
            var content = GlobalContext.IsAccessXpert
                            ? GlobalContext.UriToString(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Data/MessageTemplates/AX_MessageTemplate.html", UriKind.Absolute))
                            : GlobalContext.GetEnvironment == "PRODCA"
                                ? GlobalContext.UriToString(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Data/MessageTemplates/CA_MessageTemplate.html", UriKind.Absolute))
                                : GlobalContext.UriToString(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Data/MessageTemplates/US_MessageTemplate.html", UriKind.Absolute));

            // The HTML is sent as UTF-8 bytes in the Image field of an ImageInfo with the "Email
            // Template" category, attached to the template just created.
            await GlobalContext.Client.AddImageToObjectAsync(newUserMessageTemplate,
                                                             new ImageInfo
                                                               {
                                                                 CommonName = newUserMessageTemplate.CommonName,
                                                                 Category = "Email Template",
                                                                 Image = Encoding.UTF8.GetBytes(content)
                                                               }, false);

            // Create our alarm definition
            var newUserAlarmDefinition = await GlobalContext.Client.AddAlarmDefinitionAsync(Item, new AlarmDefinitionInfo { CommonName = "Send Welcome to New User"});

            // Link it to the right event
            await GlobalContext.Client.AddEventTypeToAlarmDefinitionAsync(newUserAlarmDefinition, await GlobalContext.Client.GetEventTypeForAppByMonikerAsync(GlobalContext.KeepApiApp, new MonikerItem { Namespace = "KeepApiEvents", Nickname = "SetUserForPerson" }));

            // Create the list of things it should, well, do :-)
            var newUserNotificationAction = await GlobalContext.Client.AddAlarmActionAsync(Item, new NotificationActionInfo
                                                                                                   {
                                                                                                     CommonName = "Send Welcome Email to User",
                                                                                                     RecipientFromEvent = true,
                                                                                                     SendEmail = true,
                                                                                                     IsEnabled = true,
                                                                                                     Logged = true
                                                                                                   });

            // Define which template to use
            await GlobalContext.Client.AddMessageTemplateToNotificationAsync((NotificationActionInfo)newUserNotificationAction, newUserMessageTemplate);

            // Link the notification action to it
            await GlobalContext.Client.AddAlarmActionToAlarmDefinitionAsync(newUserAlarmDefinition, newUserNotificationAction);

            // Do the same for the set password message/action
            var resetPasswordMessageTemplate = await GlobalContext.Client.AddMessageTemplateAsync(Item, new MessageTemplateInfo { CommonName = "Reset Password", IsHtml = true });

            // Add its content
            // Use the AccessXpert OR Keep template
            var content2 = GlobalContext.IsAccessXpert
                             ? GlobalContext.UriToString(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Data/MessageTemplates/AX_ResetPasswordTemplate.html"))
                             : GlobalContext.UriToString(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Data/MessageTemplates/US_ResetPasswordTemplate.html"));

            // The reset template has only two variants, chosen by IsAccessXpert, whereas the
            // welcome template also switches on the environment name.
            await GlobalContext.Client.AddImageToObjectAsync(resetPasswordMessageTemplate,
                                                             new ImageInfo
                                                             {
                                                               CommonName = resetPasswordMessageTemplate.CommonName,
                                                               Category = "Email Template",
                                                               Image = Encoding.UTF8.GetBytes(content2)
                                                             }, false);

            // Create the alarm definition
            var resetPasswordAlarmDefinition = await GlobalContext.Client.AddAlarmDefinitionAsync(Item, new AlarmDefinitionInfo { CommonName = "Send Notice of Password Reset" });

            // Link to the password change event
            var changePwEvent = await GlobalContext.Client.GetEventTypeForAppByMonikerAsync(GlobalContext.KeepApiApp, new MonikerItem { Namespace = "KeepApiEvents", Nickname = "SetPasswordForUser" });
            // The event type is looked up in the KeepApi app by namespace and nickname. The alarm
            // then fires when that event occurs.
            await GlobalContext.Client.AddEventTypeToAlarmDefinitionAsync(resetPasswordAlarmDefinition, changePwEvent);

            // Configure it
            var resetPasswordNotificationAction = await GlobalContext.Client.AddAlarmActionAsync(Item, new NotificationActionInfo
                                                                                                         {
                                                                                                           CommonName = "Send Password Reset Email to User",
                                                                                                           RecipientFromEvent = true,
                                                                                                           SendEmail = true,
                                                                                                           IsEnabled = true,
                                                                                                           Logged = true
                                                                                                         });

            // The cast assumes that AddAlarmActionAsync returned the notification action type it
            // was given.
            await GlobalContext.Client.AddMessageTemplateToNotificationAsync((NotificationActionInfo)resetPasswordNotificationAction, resetPasswordMessageTemplate);

            // Hook it up
            await GlobalContext.Client.AddAlarmActionToAlarmDefinitionAsync(resetPasswordAlarmDefinition, resetPasswordNotificationAction);
          }
          catch (Exception ex)
          {
            // Adding default message templates can cause failure if some built-in ones have been removed - handle this gracefully
            DXMessageBox.Show(GlobalContext.HandleException(ex, "InstanceViewModel", "AddMessageTemplates"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }

        /// <summary>
        /// The edit window closes first, and then the delete dialog is shown for the same folder
        /// and item. Being async void, any exception from that dialog is not returned to the
        /// caller.
        /// </summary>
        public override async void Delete(System.Action action)
        {
            InstanceView.Close();

            await DeleteInstanceViewModel.ShowDialog(Folder, Item);
        }

        public void Cancel()
        {
            // Closes the window without any server call.
            InstanceView.Close();
        }

        public async void EnableInstance()
        {
            // Acts only on a saved instance that the item marks as disabled; otherwise the call
            // does nothing.
            if (Item.IsDisabled && Item.Key != null)
            {
                try
                {
                    // The timeout is set on the shared client's settings, so the three-minute
                    // limit also applies to later requests made through that client.
                    GlobalContext.Client.FlurlClient.Settings.Timeout = TimeSpan.FromMinutes(3);
                    // The same endpoint both enables and disables an instance; the IsDisabled flag
                    // in the body chooses the direction.
                    Url url = GlobalContext.Client.BaseAddress.AppendPathSegment("/api/management/disableinstance");

                    var jsonobj = new { InstanceKey = Item.Key, IsDisabled = false, UpdateReason = "Instance Enabled"};

                    // For an enterprise instance, disabled children are enabled first and the
                    // parent last. For example, with three children of which two are disabled, two
                    // child requests are sent and then one for the parent. If ChildInstances is
                    // null or empty, only the parent is sent.
                    if (GlobalContext.IsEnterpriseInstance(Item))
                    {

                        // If enterprise, re-enable all tenant instances first
                        if (ChildInstances != null && ChildInstances.Any())
                        {
                            foreach (var instance in ChildInstances)
                            {
                                if (instance.IsDisabled)
                                {
                                    var instanceobj = new { InstanceKey = instance.Key, IsDisabled = false, UpdateReason = "Instance Enabled" };

                                    // Each request carries the client's current access token. A
                                    // failure on one child stops the loop, leaving earlier
                                    // children enabled while the parent is still disabled.
                                    await url.WithHeader("Authorization", "Bearer " + GlobalContext.Client.TokenResponse.access_token)
                                        .WithHeader("Content-Type", "application/json")
                                        .WithHeader("Accept-Type", "application/json")
                                        .PostJsonAsync(instanceobj);
                                }
                            }
                        }

                        //lastly re-enable enterprise instance
                        await url.WithHeader("Authorization", "Bearer " + GlobalContext.Client.TokenResponse.access_token)
                            .WithHeader("Content-Type","application/json")
                            .WithHeader("Accept-Type", "application/json")
                            .PostJsonAsync(jsonobj);
                    }
                    else
                    {
                        await url.WithHeader("Authorization", "Bearer " + GlobalContext.Client.TokenResponse.access_token)
                            .WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept-Type", "application/json")
                            .PostJsonAsync(jsonobj);
                    }

                    // Runs only after every request succeeded. The broadcast carries only the
                    // action name, with no folder or item key.
                    InstanceView.Close();
                    Messenger.Default.Send(new RefreshRequired { Action = "EnableDisable" });
                }
                catch (Exception ex)
                {
                    // The error is logged and a generic message is shown, and the window stays
                    // open.
                    GlobalContext.HandleException(ex, "InstanceViewModel", "EnableInstance");
                    DXMessageBox.Show(string.Format(Resources.You_cannot_perform_this_action_Please_contact_Support), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        public async void DisableInstance()
        {
            // Only a Yes answer proceeds; No, Cancel or closing the box does nothing. Commas are
            // removed from the name shown in the prompt.
            if (DXMessageBox.Show(Resources.You_are_about_to_disable_instance + " " + Item.CommonName.Replace(",", "") + ". " + Resources.do_you_wish_to_continue, Resources.Warning, MessageBoxButton.YesNoCancel, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // Skips an instance that is already disabled or was never saved.
                if (!Item.IsDisabled && Item.Key != null)
                {
                    try
                    { 
                        GlobalContext.Client.FlurlClient.Settings.Timeout = TimeSpan.FromMinutes(3);
                        Url url = GlobalContext.Client.BaseAddress.AppendPathSegment("/api/management/disableinstance");
                        var jsonobj = new { InstanceKey = Item.Key, IsDisabled = true, UpdateReason = "Instance Disabled"};

                        // The order is the reverse of enabling: the parent is disabled first, then
                        // each child that is still enabled.
                        if (GlobalContext.IsEnterpriseInstance(Item))
                        {
                            // The child list must be known before anything is disabled.
                            if (ChildInstances == null) await LoadChildInstances();
                            // After initialization, a failed load is swallowed and leaves the list
                            // null. This throw then goes to the catch below before any request is
                            // sent.
                            if (ChildInstances == null) throw new InvalidOperationException("Child instances could not be loaded.");

                            await url.WithHeader("Authorization", "Bearer " + GlobalContext.Client.TokenResponse.access_token)
                                .WithHeader("Content-Type", "application/json")
                                .WithHeader("Accept-Type", "application/json")
                                .PostJsonAsync(jsonobj);

                            // The list was loaded above, before the parent was disabled.
                            foreach (var instance in ChildInstances)
                            {
                                // Children that are already disabled are skipped. A failure
                                // partway through leaves the parent and only the earlier children
                                // disabled.
                                if (!instance.IsDisabled)
                                {
                                    var instanceobj = new { InstanceKey = instance.Key, IsDisabled = true, UpdateReason = "Instance Disabled"};

                                    await url.WithHeader("Authorization", "Bearer " + GlobalContext.Client.TokenResponse.access_token)
                                        .WithHeader("Content-Type", "application/json")
                                        .WithHeader("Accept-Type", "application/json")
                                        .PostJsonAsync(instanceobj);
                                }
                            }
                        }
                        else
                        {
                            await url.WithHeader("Authorization", "Bearer " + GlobalContext.Client.TokenResponse.access_token)
                                .WithHeader("Content-Type", "application/json")
                                .WithHeader("Accept-Type", "application/json")
                                .PostJsonAsync(jsonobj);
                        }

                        // Runs only after every request succeeded, just as when enabling.
                        InstanceView.Close();
                        Messenger.Default.Send(new RefreshRequired { Action = "EnableDisable" });
                    }
                    catch (Exception ex)
                    {
                        GlobalContext.HandleException(ex, "InstanceViewModel", "DisableInstance");
                        DXMessageBox.Show(string.Format(Resources.You_cannot_perform_this_action_Please_contact_Support), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Validation depends on this flag. Until it is true, the indexer reports no errors, so a
        /// new form does not open already showing error messages.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);

                // Any change here means don't display an error message
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => FullyQualifiedDomainName);
            }
        }

        /// <summary>
        /// Passing null to the indexer runs every check and returns the first message found, the
        /// display-name check before the login checks.
        /// </summary>
        public string Error => this[null];

        public string this[string propertyName]
        {
            get
            {
                // For example, while submitting with both fields empty, only the display-name
                // message comes back through Error, although each field's own binding still gets
                // its own message.
                if (propertyName == null || propertyName == nameof(CommonName))
                {
                    if (IsSubmitting && string.IsNullOrEmpty(CommonName)) return Resources.Please_enter_a_display_name;
                }

                if (propertyName == null || propertyName == nameof(FullyQualifiedDomainName))
                {
                    if (IsSubmitting && string.IsNullOrEmpty(FullyQualifiedDomainName)) return Resources.Please_enter_a_login_name;

                    // Reached only with a non-empty login name, because an empty one returns
                    // above. For example, "a b" fails while "ab" passes.
                    if (IsSubmitting && FullyQualifiedDomainName.Contains(" ")) return Resources.Login_name_must_not_contain_spaces;
                }

                return null;
            }
        }

        /// <summary>
        /// Before IsSubmitting is set, every check passes, so this is true.
        /// </summary>
        public bool IsValid => string.IsNullOrEmpty(Error);
		
		
        public override bool CanDelete(System.Action action)
        {
            // Adds one rule to the base check: the root instance can never be deleted.
            return base.CanDelete(action) && Item.Key != GlobalContext.RootInstance.Key;
        }

        /// <summary>
        /// Only ever sets the flags to true. The two tests are the same except for the disabled
        /// state, so at most one flag is set per call, and nothing is set for an unsaved item.
        /// </summary>
        public void CanEnableOrDisable()
        {
            if (Item != null && Item.Key != null)
            {
              // Check if this instance has a VAR license
              var vrlLicense = GlobalContext.GetLicense(Item)?.RequestingComponents.Where(x => x.PrivateProductCode == "VARInstance").FirstOrDefault();

              UserInfo user = GlobalContext.CurrentUser;
              InstanceInfo rootInstance = GlobalContext.RootInstance;
              // The current user's own instance key, taken from their InInstance link.
              // SingleOrDefault throws if there is more than one such link.
              string userParent = user.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey;
              // True only when the root instance has no parent folder and the current user belongs
              // directly to it.
              bool isSuperUserRoot = rootInstance.InFolderKey == null && rootInstance.Key == userParent;
              bool isShared = Item.IsSharedInstance();
              // if isDisabled && has parent instance && is super user at root instance && not shared && no var license, can enable
              if (Item.IsDisabled && Item.InFolderKey != null && isSuperUserRoot && !isShared && vrlLicense == null)
              {
                CanEnable = true;
              }

              // if !isDisabled && has parent instance && is super user at root instance && not shared && no var license, can disable
              if (!Item.IsDisabled && Item.InFolderKey != null && isSuperUserRoot && !isShared && vrlLicense == null)
              {
                CanDisable = true;
              }
            }
        }
    }
}
#pragma warning restore 1591
