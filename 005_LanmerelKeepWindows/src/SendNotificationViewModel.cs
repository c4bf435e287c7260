/*
 * Drives a WPF window that sends a notification to people in one folder. Recipients are a single
 * person, an access level, people linked to a badge type, people whose custom form value matches a
 * filter, people carrying a set of tags, or everyone with a currently active card. ShowDialog
 * builds the view model through DevExpress ViewModelSource, so virtual properties raise change
 * notifications and call their On...Changed handlers. Those handlers cascade selections: contact
 * method, then ContactKey, then the custom form and its parsed properties, then a default Value.
 * Initialize trims the channels to what the folder supports, loads the lookup lists in parallel
 * and preselects any contact passed in, and a messenger subscription reloads lists when data
 * changes. Send turns validation on through IsSubmitting, resolves recipient keys with a MongoDB
 * aggregation for group methods, sends one request per channel and closes the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Implements INotifyDataErrorInfo itself: GetErrors reports problems only after IsSubmitting
    /// is set, so the form shows no errors until the first Send.
    /// </summary>
    public class SendNotificationViewModel : PanelViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting; once Send sets it, nothing in this class sets it back,
        /// so validation stays active for the rest of the dialog's life.
        /// </summary>
        bool isSubmitting;

        /// <summary>
        /// Window created by ShowDialog; Cancel closes it, and Send closes it after a successful
        /// run.
        /// </summary>
        SendNotificationView SendNotificationView { get; set; }

        public virtual ContactMethod ContactMethod { get; set; }
        /// <summary>
        /// Called by the generated proxy when ContactMethod changes. Switching back to Person
        /// restores the selected person's key; any other method clears ContactKey so a key picked
        /// under the previous method is not reused, and the resulting change runs
        /// OnContactKeyChanged.
        /// </summary>
        public void OnContactMethodChanged()
        {
            ContactKey = ContactMethod == ContactMethod.Person ? Person?.Key : null;
        }

        public virtual ContactType ContactType { get; set; }

        /// <summary>
        /// Set once in Initialize from the folder's SMS capability; it is neither virtual nor
        /// raised by hand, so it sends no change notification.
        /// </summary>
        public bool SmsEnabled { get; set; }

        /// <summary>
        /// Template keys and subject are reset because both depend on the channel; setting
        /// EmailTemplateKey to null already nulls the subject through its setter. SubjectVisible is
        /// computed from ContactType, so its change is raised by hand.
        /// </summary>
        public void OnContactTypeChanged()
        {
            EmailTemplateKey = null;
            SmsTemplateKey = null;
            NotificationSubject = null;
            RaisePropertyChanged(() => EmailTemplateKey);
            RaisePropertyChanged(() => NotificationSubject);
            RaisePropertyChanged(() => SubjectVisible);
        }

        /// <summary>
        /// Optional target passed to ShowDialog, read once in Initialize to preselect a person or
        /// an access level.
        /// </summary>
        BaseInfo Contact { get; set; }

        public virtual AssociationViewModel Person { get; set; }
        /// <summary>
        /// Keeps ContactKey equal to the chosen person's key, or null when the person is cleared;
        /// Send uses that key directly as the single recipient.
        /// </summary>
        public void OnPersonChanged()
        {
            ContactKey = Person?.Key;
        }

        public virtual string ContactKey { get; set; }
        /// <summary>
        /// Only the custom form method needs work here: the key names a form, whose XML layout is
        /// turned into the list of properties the user can filter on.
        /// </summary>
        public void OnContactKeyChanged()
        {
            if (ContactMethod == ContactMethod.CustomForm)
            {
                // SingleOrDefault yields null when ContactKey is null, which the branch below
                // handles by giving an empty property list.
                CustomForm = CustomForms.SingleOrDefault(x => x.Key == ContactKey);

                // Each Element of the layout becomes one property unless its ID starts with
                // HeaderItem; an element with no ID is kept because the null-conditional test
                // yields null, which is not true. Item children supply the choice list. Example:
                // an Element with ID ComboBox3, Label Shift and Items Day and Night gives Property
                // Shift, Items [Day, Night] and IsDateTime false.
                CustomFormProperties = ContactKey != null
                    ? new ObservableCollection<CustomFormPropertyModel>(
                        XDocument.Parse(GlobalContext.RemoveByteOrderMark(CustomForm.XmlLayout))
                            .Descendants("Element")
                            .Where(x => x.Attribute("ID")?.Value.StartsWith("HeaderItem") != true)
                            .Select(x => new CustomFormPropertyModel
                            {
                                Property = x.Attribute("Label")?.Value,
                                Id = x.Attribute("ID")?.Value,
                                Items = x.Descendants("Item").Select(y => y.Value).ToArray(),
                                IsDateTime = x.Attribute("ID")?.Value.StartsWith("DateTime") ?? false
                            }))
                    : new ObservableCollection<CustomFormPropertyModel>();

                // Preselects the first property, or null when the list is empty, which through
                // OnCustomFormPropertyChanged gives Value a default for that property's type.
                CustomFormProperty = CustomFormProperties.FirstOrDefault();
            }
        }

        /// <summary>
        /// All channel values as ints in display order; Initialize replaces this with a filtered
        /// copy and selects its first entry, so this order decides the default channel.
        /// </summary>
        public virtual ObservableCollection<int> ContactTypes { get; set; } = new ObservableCollection<int>
        {
            (int)ContactType.EmailSMS,
            (int)ContactType.Email,
            (int)ContactType.SMS,
            (int)ContactType.Mobile,
            (int)ContactType.LanmerelOne
        };

        /// <summary>
        /// Null until LoadBadgeTypes completes; each load replaces the whole collection rather than
        /// editing it.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<BadgeTypeInfo>> BadgeTypes { get; set; }

        /// <summary>
        /// Starts empty and is replaced only when the user has read permission on access levels.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<AccessLevelInfo>> AccessLevels { get; set; } = new ObservableCollection<BaseViewModel<AccessLevelInfo>>();
        /// <summary>
        /// Holds only forms whose Editor is Person, as filtered by LoadCustomForms;
        /// OnContactKeyChanged looks the selected form up here.
        /// </summary>
        public virtual ObservableCollection<CustomFormItemViewModel> CustomForms { get; set; }
        public virtual CustomFormItemViewModel CustomForm { get; set; }
        /// <summary>
        /// IsCustomFormSelected is computed from CustomForm, so its change is raised here by hand.
        /// </summary>
        public void OnCustomFormChanged()
        {
            RaisePropertyChanged(() => IsCustomFormSelected);
        }

        public virtual ObservableCollection<CustomFormPropertyModel> CustomFormProperties { get; set; } = new ObservableCollection<CustomFormPropertyModel>();

        public bool IsCustomFormSelected => CustomForm != null;
        public virtual CustomFormPropertyModel CustomFormProperty { get; set; }
        /// <summary>
        /// Resets Value to a default matching the new property's type: today's date as a
        /// current-culture string for DateTime, the first item or null for ComboBox, False for
        /// CheckBox, and null for TextBox or an unrecognised ID. Send later reads these strings
        /// with DateTime.Parse and bool.Parse, which use the same culture and spelling.
        /// </summary>
        public void OnCustomFormPropertyChanged()
        {
            Value = CustomFormPropertyType == "DateTime" ? DateTime.Today.ToString() : CustomFormPropertyType == "ComboBox" ? CustomFormProperty.Items.FirstOrDefault() : CustomFormPropertyType == "CheckBox" ? "False" : null;
            RaisePropertyChanged(() => CustomFormPropertyType);
        }

        /// <summary>
        /// Derives the editor type from the ID prefix, tested in the order TextBox, ComboBox,
        /// DateTime, CheckBox; for example ID DateTime2 gives DateTime, while a null property or an
        /// ID with none of these prefixes gives null. It has no setter, so its change is raised
        /// from OnCustomFormPropertyChanged.
        /// </summary>
        public virtual string CustomFormPropertyType =>
            (CustomFormProperty?.Id?.StartsWith("TextBox") ?? false)
            ? "TextBox" : (CustomFormProperty?.Id?.StartsWith("ComboBox") ?? false)
                ? "ComboBox" : (CustomFormProperty?.Id?.StartsWith("DateTime") ?? false)
                    ? "DateTime" : (CustomFormProperty?.Id?.StartsWith("CheckBox") ?? false)
                        ? "CheckBox" : null;

        /// <summary>
        /// Used only for DateTime properties in Send: GreaterThan maps to $gt, LessThan to $lt and
        /// any other value to $eq.
        /// </summary>
        public virtual DateFilterType DateFilterType { get; set; }

        /// <summary>
        /// Filter value kept as a string whatever the property type; Send converts it to a date, a
        /// boolean or leaves it a string.
        /// </summary>
        public virtual string Value { get; set; }

        /// <summary>
        /// Selected tags; Send requires each matched person to carry all of them. GetErrors checks
        /// this list only for null.
        /// </summary>
        public virtual List<object> Tags { get; set; }
        /// <summary>
        /// Reads the shared list on each access; the messenger handler raises its change when the
        /// tag list is refreshed.
        /// </summary>
        public virtual ObservableCollection<string> AvailableTags => GlobalContext.AvailableTags;

        /// <summary>
        /// Filled by LoadMessageTemplates: HTML templates go here and the rest to SmsTemplates,
        /// each sorted by CommonName.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<MessageTemplateInfo>> EmailTemplates { get; set; }
        public virtual ObservableCollection<BaseViewModel<MessageTemplateInfo>> SmsTemplates { get; set; }

        public virtual MessageType MessageType { get; set; }
        /// <summary>
        /// Switching between custom text and template clears both the text and the template
        /// choices, so values entered in the other mode are not carried into Send.
        /// </summary>
        public void OnMessageTypeChanged()
        {
            Message = null;
            EmailTemplateKey = null;
            SmsTemplateKey = null;
            RaisePropertyChanged(() => EmailTemplateKey);
            RaisePropertyChanged(() => IsCustomMessage);
        }

        /// <summary>
        /// Computed from MessageType; OnMessageTypeChanged raises its change.
        /// </summary>
        public bool IsCustomMessage => MessageType == MessageType.Custom;

        public virtual string Message { get; set; }

        public virtual string SmsTemplateKey { get; set; }
        /// <summary>
        /// Hand-written property whose setter also recomputes the subject. Only when the subject is
        /// shown, the message is a template and a key is chosen does the subject come from the
        /// template's SubjectLineTemplate; in every other case it is set to null, so choosing a
        /// template overwrites any subject typed before.
        /// </summary>
        public virtual string EmailTemplateKey
        {
            get => _EmailTemplateKey;
            set
            {
                _EmailTemplateKey = value;

                NotificationSubject =
                    SubjectVisible == true &&
                    MessageType == MessageType.Template &&
                    _EmailTemplateKey != null
                    ? EmailTemplates.SingleOrDefault(x => x.Key == EmailTemplateKey).Item.SubjectLineTemplate
                    : null;

                RaisePropertyChanged(() => NotificationSubject);
            }
        }
        /// <summary>
        /// Storage read and written by EmailTemplateKey.
        /// </summary>
        public virtual string _EmailTemplateKey { get; set; }

        public virtual string _NotificationSubject { get; set; }

        /// <summary>
        /// Sent as Subject with every request, whatever the channel; filled by the EmailTemplateKey
        /// setter and cleared when the channel or message type changes.
        /// </summary>
        public virtual string NotificationSubject
        {
            get => _NotificationSubject;
            set => _NotificationSubject = value;
        }

        /// <summary>
        /// True only for the Email and EmailSMS channels; it decides whether a chosen email
        /// template fills the subject.
        /// </summary>
        public virtual bool SubjectVisible => ContactType == ContactType.Email || ContactType == ContactType.EmailSMS;

        public SendNotificationViewModel()
        {
            // Reloads only the lists whose type the message names, and only for this dialog's
            // folder. Custom forms are GenericInfo items, so they also need the generic type name
            // CustomForm. The tag check sits outside the folder test, so it applies whatever
            // folder the message carries.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(AccessLevelInfo))
                        await LoadAccessLevels();

                    if (x.ForType == typeof(BadgeTypeInfo))
                        await LoadBadgeTypes();

                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "CustomForm")
                        await LoadCustomForms();

                    if (x.ForType == typeof(MessageTemplateInfo))
                        await LoadMessageTemplates();
                }

                if (x.Action == "AvailableTags")
                    RaisePropertyChanged(() => AvailableTags);
            });
        }

        /// <summary>
        /// Creating through ViewModelSource yields the DevExpress POCO subclass, which is what
        /// makes the virtual properties raise notifications and call their On...Changed methods; a
        /// plain constructor call would skip that. Folder and Contact are set before the window is
        /// shown. Show does not wait for the window to close, so the caller gets the live view
        /// model back at once.
        /// </summary>
        public static SendNotificationViewModel ShowDialog(FolderInfo folder, BaseInfo contact = null)
        {
            var dialog = ViewModelSource.Create<SendNotificationViewModel>();
            dialog.Folder = folder;
            dialog.Contact = contact;

            dialog.SendNotificationView = new SendNotificationView()
            {
                Owner = GlobalContext.MainView
            };

            dialog.SendNotificationView.DataContext = dialog;
            dialog.SendNotificationView.Show();

            return dialog;
        }

        /// <summary>
        /// Order matters: the channel list is filtered and a default chosen, then all four lookup
        /// lists load concurrently, and only after they finish is the passed contact preselected.
        /// </summary>
        protected override async Task Initialize()
        {
            // SMS and EmailSMS are offered only when the folder has SMS. LanmerelOne is offered
            // only when it is licensed for this exact folder.
            SmsEnabled = GlobalContext.HasSMS(Folder);

            // Builds the set of channels to drop. Example: a folder without SMS and without the
            // licence gives SMS, EmailSMS and the licence-gated type, leaving Email and Mobile, so
            // Email becomes the default. Email and Mobile are never in this set, so the filtered
            // list is never empty and ContactTypes[0] exists.
            var removedContactTypes =
                (
                    SmsEnabled ? new int[0] : new[] { (int)ContactType.SMS, (int)ContactType.EmailSMS })
                .Concat(
                    GlobalContext.LanmerelOne.IsLicenced && GlobalContext.LanmerelOne.Folder.Key == Folder.Key ? new int[0] : new[] { (int)ContactType.LanmerelOne });

            ContactTypes = new ObservableCollection<int>(ContactTypes.Except(removedContactTypes));
            // Setting the default runs OnContactTypeChanged, which clears the template keys and
            // the subject.
            ContactType = (ContactType)ContactTypes[0];

            // The loads run in parallel. While IsInitialized is false each load rethrows its
            // error, so one failure faults Task.WhenAll once all four finish and skips the
            // preselection below.
            await Task.WhenAll(new[] {
                LoadAccessLevels(),
                LoadBadgeTypes(),
                LoadCustomForms(),
                LoadMessageTemplates()
            });

            // ContactMethod is set before Person: OnContactMethodChanged copies the key of the
            // not-yet-set Person, and assigning Person afterwards sets ContactKey to the person's
            // key through OnPersonChanged.
            if (Contact is PersonInfo)
            {
                ContactMethod = ContactMethod.Person;
                Person = new AssociationViewModel(Contact, true);
            }
            else
            if (Contact is AccessLevelInfo)
            {
                // An access level contact goes straight into ContactKey; Send then uses that key
                // as the single recipient key.
                ContactMethod = ContactMethod.AccessLevel;
                ContactKey = Contact?.Key;
            }
        }

        /// <summary>
        /// Without read permission the request is skipped and the current list stays as it is.
        /// Errors rethrow during initialization and are otherwise passed to HandleException instead
        /// of propagating to the messenger handler.
        /// </summary>
        public async Task LoadAccessLevels()
        {
            try
            {
                if (GlobalContext.HasReadPermission("AccessLevel"))
                {
                    var accessLevels = await GlobalContext.Client.GetAccessLevelsAsync(Folder);

                    AccessLevels = new ObservableCollection<BaseViewModel<AccessLevelInfo>>(
                        accessLevels.Select(x => new BaseViewModel<AccessLevelInfo>(x)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, "SendNotificationViewModel", "LoadAccessLevels");
            }
        }

        /// <summary>
        /// Same error handling as LoadAccessLevels, but with no permission check, so it always
        /// queries the server.
        /// </summary>
        public async Task LoadBadgeTypes()
        {
            try
            {
                var badgeTypes = await GlobalContext.Client.GetBadgeTypesAsync(Folder);

                BadgeTypes = new ObservableCollection<BaseViewModel<BadgeTypeInfo>>(
                    badgeTypes.Select(x => new BaseViewModel<BadgeTypeInfo>(x)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, "SendNotificationViewModel", "LoadBadgeTypes");
            }
        }

        public async Task LoadCustomForms()
        {
            try
            {
                // Fetches generic items of type CustomForm and keeps only those whose Editor is
                // Person.
                var customForms = await GlobalContext.Client.GetGenericsAsync(Folder, "CustomForm");

                CustomForms = new ObservableCollection<CustomFormItemViewModel>(
                    customForms
                        .Select(x => CustomFormItemViewModel.Create(x))
                        .Where(x => x.Editor == Editor.Person));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, "SendNotificationViewModel", "LoadCustomForms");
            }
        }

        /// <summary>
        /// The sorted sequence is deferred, so it is enumerated once per list; IsHtml splits it
        /// into email and SMS templates.
        /// </summary>
        async Task LoadMessageTemplates()
        {
            try
            {
                var messageTemplates = (await GlobalContext.Client.GetMessageTemplatesAsync(Folder))
                    .OrderBy(x => x.CommonName);

                EmailTemplates = new ObservableCollection<BaseViewModel<MessageTemplateInfo>>(
                    messageTemplates.Where(x => x.IsHtml).Select(x => new BaseViewModel<MessageTemplateInfo>(x)));

                SmsTemplates = new ObservableCollection<BaseViewModel<MessageTemplateInfo>>(
                    messageTemplates.Where(x => !x.IsHtml).Select(x => new BaseViewModel<MessageTemplateInfo>(x)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, "SendNotificationViewModel", "LoadMessageTemplates");
            }
        }

        /// <summary>
        /// Flow: turn on validation, stop on errors, resolve recipient keys, send one request per
        /// channel, close the window. Any exception shows the text returned by HandleException in
        /// an error box and leaves the window open.
        /// </summary>
        public async Task Send()
        {
            try
            {
                // Must come first: GetErrors reports nothing until IsSubmitting is true, and its
                // setter re-raises the validated properties so the form shows their errors.
                IsSubmitting = true;

                // On errors the method returns with IsSubmitting still true, so fields keep
                // validating as the user edits them.
                if (HasErrors)
                    return;

                string[] keys = null;
                // Each group method runs a two-stage aggregation on KeepObjects: $match limited to
                // Person documents in this folder plus one method-specific condition, then
                // $project keeping only _id. This one matches people with at least one card
                // assignment active now, ActiveOn at or before the current UTC time and ExpiresOn
                // after it; $elemMatch requires both on the same assignment.
                if (ContactMethod == ContactMethod.All)
                {
                    var result = await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "$and", new BsonArray
                                        {
                                            new BsonDocument
                                            {
                                                { "InFolderId", ObjectId.Parse(Folder.Key) }
                                            },
                                            new BsonDocument
                                            {
                                                { "_t", "Person" }
                                            },
                                            new BsonDocument
                                            {
                                                {
                                                    "CardAssignments", new BsonDocument
                                                    {
                                                        {
                                                            "$elemMatch", new BsonDocument
                                                            {
                                                                {
                                                                    "ActiveOn", new BsonDocument
                                                                    {
                                                                        { "$lte", new BsonDateTime(DateTime.UtcNow) }
                                                                    }
                                                                },
                                                                {
                                                                    "ExpiresOn", new BsonDocument
                                                                    {
                                                                        { "$gt", new BsonDateTime(DateTime.UtcNow) }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    { "_id", 1 }
                                }
                            }
                        }
                    });

                    // After the projection the first field of each result is _id, so x[0] is the
                    // person's ObjectId in string form.
                    keys = result.Select(x => x[0].ToString()).ToArray();
                }
                else
                if (ContactMethod == ContactMethod.BadgeType)
                {
                    // Badge type: matches people with an object link to the selected badge type;
                    // the dotted path matches if any element of the ObjectLinks array holds that
                    // id.
                    var result = await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "$and", new BsonArray
                                        {
                                            new BsonDocument
                                            {
                                                { "InFolderId", ObjectId.Parse(Folder.Key) }
                                            },
                                            new BsonDocument
                                            {
                                                { "_t", "Person" }
                                            },
                                            new BsonDocument
                                            {
                                                {
                                                    "ObjectLinks.LinkedObjectId", ObjectId.Parse(ContactKey)
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    { "_id", 1 }
                                }
                            }
                        }
                    });

                    keys = result.Select(x => x[0].ToString()).ToArray();
                }
                else if (ContactMethod == ContactMethod.CustomForm)
                {
                    // Custom form: one Metadata entry must belong to the form's application and
                    // hold the value under Values, with the property label converted to the form's
                    // naming convention. A DateTime value becomes a comparison, for example
                    // today's default with GreaterThan gives $gt with local midnight converted to
                    // UTC; a CheckBox value becomes a boolean through bool.Parse; anything else
                    // must equal the string exactly.
                    var result = await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "$and", new BsonArray
                                        {
                                            new BsonDocument
                                            {
                                                { "InFolderId", ObjectId.Parse(Folder.Key) }
                                            },
                                            new BsonDocument
                                            {
                                                { "_t", "Person" }
                                            },
                                            new BsonDocument
                                            {
                                                {
                                                    "Metadata", new BsonDocument
                                                    {
                                                        {
                                                            "$elemMatch", new BsonDocument
                                                            {
                                                                { "Application", CustomForm.ApplicationName },
                                                                {
                                                                    $"Values.{GlobalContext.ConvertToNamingConvention(CustomFormProperty.Property, CustomForm.NamingConvention)}",
                                                                    CustomFormPropertyType == "DateTime"
                                                                        ? new BsonDocument
                                                                        {
                                                                            {
                                                                            DateFilterType == DateFilterType.GreaterThan
                                                                                ? "$gt"
                                                                                : DateFilterType == DateFilterType.LessThan ? "$lt" : "$eq",
                                                                            new BsonDateTime(DateTime.Parse(Value).ToUniversalTime())
                                                                            }
                                                                        }
                                                                        : CustomFormPropertyType == "CheckBox"
                                                                            ? new BsonBoolean(bool.Parse(Value))
                                                                            : new BsonString(Value)
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    { "_id", 1 }
                                }
                            }
                        }
                    });

                    keys = result.Select(x => x[0].ToString()).ToArray();
                }
                else if (ContactMethod == ContactMethod.Tags)
                {
                    // Tags: $all keeps only people whose Tags array contains every selected tag.
                    var result = await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "$and", new BsonArray
                                        {
                                            new BsonDocument
                                            {
                                                { "InFolderId", ObjectId.Parse(Folder.Key) }
                                            },
                                            new BsonDocument
                                            {
                                                { "_t", "Person" }
                                            },
                                            new BsonDocument
                                            {
                                                {
                                                    "Tags", new BsonDocument
                                                    {
                                                        {
                                                            "$all", new BsonArray(Tags)
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    { "_id", 1 }
                                }
                            }
                        }
                    });

                    keys = result.Select(x => x[0].ToString()).ToArray();
                }
                else
                    keys = new[] { ContactKey };

                // Person and AccessLevel fell through to the else above and use ContactKey as the
                // only recipient key. Here the channel maps to the notification types to send;
                // EmailSMS gives two, so two requests go out.
                var notificationTypes =
                    ContactType == ContactType.EmailSMS
                        ? new[] { PushNotificationTypes.Email, PushNotificationTypes.SMS }
                        : ContactType == ContactType.Email
                            ? new[] { PushNotificationTypes.Email }
                            : ContactType == ContactType.SMS
                                ? new[] { PushNotificationTypes.SMS }
                                : ContactType == ContactType.Mobile
                                    ? new[] { PushNotificationTypes.Mobile }
                                    : ContactType == ContactType.LanmerelOne
                                        ? new[] { PushNotificationTypes.LanmerelOne }
                                        : new PushNotificationTypes[] { };

                // With no recipient keys, no request is sent and the window still closes below.
                if (keys.Any())
                {
                    foreach (var type in notificationTypes)
                    {
                        // Requests go out one after another, so if the first fails the second is
                        // not sent. Email gets the message with CRLF replaced by <br> and the
                        // email template key; other types get the raw text and the SMS template
                        // key. Example: EmailSMS with text A CRLF B sends Email A<br>B, then SMS A
                        // CRLF B, both with the same subject and keys.
                        await GlobalContext.Client.PushNotificationAsync(Folder, new PushNotificationRequest
                        {
                            PushNotificationType = type,
                            Subject = NotificationSubject,
                            Message = type == PushNotificationTypes.Email ? Message?.Replace("\r\n", "<br>") : Message,
                            MessageTemplateKey = type == PushNotificationTypes.Email ? EmailTemplateKey : SmsTemplateKey,
                            RecipientKeys = keys
                        });
                    }
                }

                // Reached after sending, or when the query found nobody; closes the window.
                Cancel();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex, "SendNotificationViewModel", "Send"), Properties.Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Closes the window created in ShowDialog; Send calls it after finishing.
        /// </summary>
        public void Cancel()
        {
            SendNotificationView.Close();
        }

        /// <summary>
        /// Raising PropertyChanged for each property that GetErrors checks lets bound controls
        /// re-query their errors now that the flag has changed.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);

                RaisePropertyChanged(() => Person);
                RaisePropertyChanged(() => ContactKey);
                RaisePropertyChanged(() => Tags);
                RaisePropertyChanged(() => CustomFormProperty);
                RaisePropertyChanged(() => Value);
                RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// A null name stands for the whole object and returns the first error found in the order
        /// below; a named property returns only its own error. Every check requires IsSubmitting,
        /// so before the first Send this returns null, and it returns null rather than an empty
        /// list when nothing is wrong.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == "Person")
                if (IsSubmitting && ContactMethod == ContactMethod.Person && Person == null)
                    return new string[] { Properties.Resources.Please_select_a_person };

            // One ContactKey message per method that selects through ContactKey: access level,
            // badge type or custom form.
            if (propertyName == null || propertyName == "ContactKey")
                if (IsSubmitting && ContactMethod == ContactMethod.AccessLevel && ContactKey == null)
                    return new string[] { Properties.Resources.Please_select_an_access_level };
                else
                if (IsSubmitting && ContactMethod == ContactMethod.BadgeType && ContactKey == null)
                    return new string[] { Properties.Resources.Please_select_a_badge_type };
                else
                if (IsSubmitting && ContactMethod == ContactMethod.CustomForm && ContactKey == null)
                    return new string[] { Properties.Resources.Please_select_a_custom_form };

            if (propertyName == null || propertyName == "Tags")
                if (IsSubmitting && ContactMethod == ContactMethod.Tags && Tags == null)
                    return new string[] { Properties.Resources.Please_select_a_tag };

            // Custom form filters also need a property and a non-blank value; the DateTime and
            // CheckBox defaults from OnCustomFormPropertyChanged already pass the value check,
            // while the TextBox default of null does not.
            if (propertyName == null || propertyName == "CustomFormProperty")
                if (IsSubmitting && ContactMethod == ContactMethod.CustomForm && CustomFormProperty == null)
                    return new string[] { Properties.Resources.Please_select_a_property };

            if (propertyName == null || propertyName == "Value")
                if (IsSubmitting && ContactMethod == ContactMethod.CustomForm && string.IsNullOrWhiteSpace(Value))
                    return new string[] { Properties.Resources.Please_enter_a_value };

            // Template messages are not checked here; only custom text must be non-blank.
            if (propertyName == null || propertyName == "Message")
                if (IsSubmitting && MessageType == MessageType.Custom && string.IsNullOrWhiteSpace(Message))
                    return new string[] { Properties.Resources.Please_enter_a_message };

            return null;
        }

        /// <summary>
        /// Checks all properties at once; false whenever IsSubmitting is false.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
