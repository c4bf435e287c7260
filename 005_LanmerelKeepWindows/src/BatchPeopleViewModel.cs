/*
 * Backs a screen that creates many people in one folder at once. Rows are added by hand or loaded
 * from a CSV file, checked, and sent to the server in chunks. On initialization, and whenever a
 * refresh message for this folder arrives, it loads the folder's access levels, badge types and
 * person-editor custom forms; these are the lookup sets used to turn CSV names into links and to
 * shape each row's custom data. Saving validates the rows, builds addresses, object links, card
 * assignments and metadata on each row's Item, and posts them 500 at a time. After each
 * replacement of BatchPeopleItems, AddCollectionChangedEventHandler is called on the new
 * collection.
 */
using DevExpress.Mvvm.POCO;
using CsvHelper;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Microsoft.Win32;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Lanmerel.Keep.Windows.Properties;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    public class BatchPeopleViewModel : DocumentViewModel<BaseInfo>
    {
        #region Fields
        /// <summary>
        /// Backing field for IsSubmitting. Its setter also pushes the value to every row present at
        /// that moment.
        /// </summary>
        private bool isSubmitting;
        #endregion

        #region Properties
        /// <summary>
        /// Must be assigned before UploadCsv or LayoutExampleCsv runs, because both read its
        /// Columns with no null check.
        /// </summary>
        public virtual GridControl DXGridData { get; set; }
        /// <summary>
        /// Evaluated during construction, so the key uses GlobalContext.CurrentFolder as it is
        /// then, not the Folder that Create assigns afterwards.
        /// </summary>
        public override string Key { get; set; } = "BatchPeopleViewModel" + GlobalContext.CurrentFolder.Key;
        /// <summary>
        /// Replaced with a new collection by UploadCsv and by each chunk in Saving, so a reference
        /// held across those calls goes stale.
        /// </summary>
        public virtual ObservableCollection<BatchPeopleItemViewModel> BatchPeopleItems { get; set; } = new ObservableCollection<BatchPeopleItemViewModel>();
        /// <summary>
        /// Filled page by page in LoadAccessLevels. ToAccessLevelList matches names against
        /// CommonName here, and BatchAssingment offers this whole set in its dialog.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();
        /// <summary>
        /// Saving matches each row's BadgeType text against CommonName here to find the badge type
        /// to link.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<BadgeTypeInfo>> BadgeTypes { get; set; } = new ObservableCollection<BaseViewModel<BadgeTypeInfo>>();
        /// <summary>
        /// Holds only forms whose Editor is Person. The keys of each row's CustomData entries are
        /// these forms' Key values.
        /// </summary>
        public virtual ObservableCollection<CustomFormItemViewModel> CustomForms { get; set; } = new ObservableCollection<CustomFormItemViewModel>();
        /// <summary>
        /// Maps each built-in grid column header to a sample value for LayoutExampleCsv. A header
        /// must match a key here exactly to be written from this map. The keys are the same header
        /// names that UploadCsv reads from a CSV record.
        /// </summary>
        private Dictionary<string, string> TemplateBuilder { get; set; } = new Dictionary<string, string>()
        {
            { "First Name", "John" },
            { "Last Name", "Smith" },
            { "Badge Type", "New Badge Type" },
            { "Access Levels", "Building 1;Building 2;Building 3" },
            { "Card Numbers", "123;1234;12345" },
            { "PIN Code", "1234" },
            { "Manager Level", "0" },
            { "Mobile Phone", "+1 (555) 555-5555" },
            { "Work Phone", "+1 (666) 666-6666" },
            { "Home Phone", "+1 (777) 777-7777" },
            { "Work Email", "work@work.com" },
            { "Home Email", "home@home.com" },
            { "Home Street", "1235 5th Street" },
            { "Home City", "Ottawa" },
            { "Home Country", "Canada" },
            { "Home Zip/Postal Code", "K9D 4D3" },
            { "Home State/Province", "Ontario" },
            { "Work Street", "1235 5th Street" },
            { "Work City", "Ottawa" },
            { "Work Country", "Canada" },
            { "Work Zip/Postal Code", "K9D 4D3" },
            { "Work State/Province", "Ontario" },
            { "Tags", "Tag1 Tag2 Tag3" }
        };
        #endregion

        #region Constructor
        /// <summary>
        /// Protected because instances are built through ViewModelSource.Create in Create. The
        /// registered handler reloads one lookup set when a refresh message names this folder and a
        /// matching type.
        /// </summary>
        protected BatchPeopleViewModel() : base(null) 
        {
            Messenger.Default.Register<RefreshRequired>(this, async x => 
            {
                // Messages for other folders are ignored. ForType holds a single type, so at most
                // one of the three reloads runs per message. The custom-form case also needs
                // GenericTypeName to be "CustomForm".
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(AccessLevelInfo))
                    {
                        await LoadAccessLevels();
                    }

                    if (x.ForType == typeof(BadgeTypeInfo))
                    {
                        await LoadBadgeTypes();
                    }

                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "CustomForm")
                    {
                        await LoadCustomForms();
                    }
                }
            });
        }
        #endregion

        #region Static
        /// <summary>
        /// Returns an already completed task; nothing here awaits. Folder is assigned after
        /// construction, IsDirty is then set to false, and the change handler is attached to the
        /// initial empty row collection.
        /// </summary>
        public static Task<BatchPeopleViewModel> Create(FolderInfo folder)
        {
            BatchPeopleViewModel batchPeopleViewModel = ViewModelSource.Create(() => new BatchPeopleViewModel
            {
                Caption = Resources.Batch_People,
                CaptionImage = DXImageHelper.GetImageSource("/Images/People/Team_16x16.png")
            });

            batchPeopleViewModel.Folder = folder;
            batchPeopleViewModel.IsDirty = false;
            batchPeopleViewModel.AddCollectionChangedEventHandler(batchPeopleViewModel.BatchPeopleItems);
            return Task.FromResult(batchPeopleViewModel);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs the three loads concurrently. Before initialization completes, the access-level and
        /// badge-type loaders rethrow their errors, so a failure in either one lands here: the
        /// error is shown and the document is closed.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(LoadAccessLevels(), LoadBadgeTypes(), LoadCustomForms());
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(BatchPeopleViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Close();
            }
        }
        /// <summary>
        /// Change notifications for the three lookup collections do not reach the base handler. All
        /// other property changes are passed through.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(AccessLevels) && e.PropertyName != nameof(BadgeTypes) && e.PropertyName != nameof(CustomForms))
            {
                base.OnPropertyChanged(sender, e);
            }
        }
        /// <summary>
        /// Requests pages of 1000 and keeps the AccessLevelInfo results. The page counter goes up
        /// after each call, and the loop repeats while a full page comes back. For example, 2500
        /// matches give pages 0, 1 and 2 (1000, 1000, 500); exactly 1000 matches cost one more
        /// request, which returns nothing and stops the loop. With no Folder or no read permission,
        /// the existing collection is left untouched.
        /// </summary>
        public async Task LoadAccessLevels()
        {
            try
            {
                if (Folder != null && GlobalContext.HasReadPermission("AccessLevel"))
                {
                    // A fresh collection is assigned before paging, so the list grows in place as
                    // pages arrive.
                    AccessLevels = new ObservableCollection<AssociationViewModel>();
                    var page = 0;
                    IEnumerable<BaseInfo> response;
                    do
                    {
                        response = await GlobalContext.Client.SearchAsync(Folder, "type:AccessLevel", page++, 1000);
                        if (response.OfType<AccessLevelInfo>().Any())
                        {
                            AccessLevels.AddRange(response.OfType<AccessLevelInfo>().Select(x => new AssociationViewModel(x, true)));
                        }
                    } while (response.Count() >= 1000);
                }

            }
            catch (Exception ex)
            {
                // While the view model is still initializing, the error is rethrown so Initialize
                // can report it and close. Afterwards it is only passed to HandleException, and
                // AccessLevels keeps whatever pages had loaded.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadAccessLevels));
            }
        }
        /// <summary>
        /// Fetches all badge types in one call and replaces the collection. It follows the same
        /// rule as LoadAccessLevels: errors are rethrown before initialization and reported
        /// afterwards.
        /// </summary>
        private async Task LoadBadgeTypes()
        {
            try
            {
                if (Folder != null && GlobalContext.HasReadPermission("BadgeType"))
                {
                    var response = await GlobalContext.Client.GetBadgeTypesAsync(Folder);
                    BadgeTypes = new ObservableCollection<BaseViewModel<BadgeTypeInfo>>(response.Select(x => new BaseViewModel<BadgeTypeInfo>(x)));
                }

            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadBadgeTypes));
            }
        }
        /// <summary>
        /// Unlike the other two loaders, this one has no Folder or permission check, and its errors
        /// are never rethrown. A custom-form failure therefore never closes the document. After
        /// replacing CustomForms, it reconciles every existing row's CustomData with the new form
        /// set.
        /// </summary>
        private async Task LoadCustomForms()
        {
            try
            {
                var customForms = new ObservableCollection<CustomFormItemViewModel>((await GlobalContext.Client.GetGenericsAsync(Folder, "CustomForm")).Select(x => CustomFormItemViewModel.Create(x)).Where(x => x.Editor == Editor.Person));

                foreach (var customForm in customForms)
                {
                    GlobalContext.SetCustomFormItemProperties(customForm);
                }

                CustomForms = customForms;

                // Rows added before a reload may hold data for forms that have changed. This loop
                // brings each row back to exactly one entry per current form.
                foreach (var batchPeopleItem in BatchPeopleItems) 
                {
                    // The entries are copied with ToList because some of them are removed from
                    // CustomData inside the loop.
                    foreach (var customDataApplication in batchPeopleItem.CustomData.ToList()) 
                    {
                        if (CustomForms.Any(x => x.Key == customDataApplication.Key)) 
                        {
                            // The candidates are gathered from the values of every entry in the
                            // row, not only this one, and are kept when this form lacks a property
                            // with that key. ToList fixes the list before any removal. Each
                            // removal takes the whole key and value pair.
                            foreach (var customDataProperty in batchPeopleItem.CustomData.SelectMany(x => (IDictionary<string, object>)x.Value).Where(x => !CustomForms.Any(y => y.Key == customDataApplication.Key && y.Properties.Any(z => z.Property == x.Key))).ToList())
                            {
                                ((IDictionary<string, object>)customDataApplication.Value).Remove(customDataProperty);
                            }
                        }
                        else 
                        {
                            ((ICollection<KeyValuePair<string, object>>)batchPeopleItem.CustomData).Remove(customDataApplication);
                        }
                    }

                    // Adds an empty ExpandoObject for each current form the row has no entry for,
                    // so the editors always have an object to write into.
                    foreach (var x in CustomForms.Where(x => !batchPeopleItem.CustomData.Any(y => y.Key == x.Key)))
                    {
                        ((IDictionary<string, object>)batchPeopleItem.CustomData).Add(x.Key, new ExpandoObject());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported and swallowed, so CustomForms may keep its previous
                // value and rows may be only partly reconciled.
                GlobalContext.HandleException(ex, nameof(ReportFilterViewModel), nameof(LoadCustomForms));
            }
        }
        /// <summary>
        /// Typed home and work addresses are created up front, and each row gets one empty
        /// custom-data object per loaded form. Adding the row fires the collection's change
        /// handler.
        /// </summary>
        public void AddPerson()
        {
            var batchPeopleItemViewModel = new BatchPeopleItemViewModel() 
            {
                HomeAddress = new MailingAddressInfo { Type = "Home" },
                WorkAddress = new MailingAddressInfo { Type = "Work" },
            };

            batchPeopleItemViewModel.CustomData.AddRange(CustomForms.Select(x => new KeyValuePair<string, object>(x.Key, new ExpandoObject())));
            BatchPeopleItems.Add(batchPeopleItemViewModel);
        }
        public void DeletePerson(BatchPeopleItemViewModel batchPeopleItem)
        {
            BatchPeopleItems.Remove(batchPeopleItem);
        }
        /// <summary>
        /// The current rows are cleared only after the user confirms a file. Parsing runs on a
        /// worker thread, and the rows it returns replace the collection. If parsing fails part
        /// way, the rows read before the error are still used.
        /// </summary>
        public async void UploadCsv()
        {
            var openFileDialog = new OpenFileDialog { Filter = $"CSV {Resources.Files} (*.csv)|*.csv|" + $"{Resources.All_Files} (*.*)|*.*" };

            if (openFileDialog.ShowDialog() == true)
            {
                BatchPeopleItems.Clear();

                #region Local
                // Runs inside Task.Run, so every touch of UI objects goes through the dispatcher:
                // Dispatcher.Invoke for the grid and DispatcherService.BeginInvoke for error
                // messages.
                ObservableCollection<BatchPeopleItemViewModel> local()
                {
                    var collection = new ObservableCollection<BatchPeopleItemViewModel>();

                    try
                    {
                        using (var reader = new StreamReader(openFileDialog.OpenFile()))
                        using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                        {
                            // The records are produced lazily, one dynamic record per data row
                            // keyed by header text. Read and conversion errors therefore surface
                            // during the foreach below and are handled by the catch blocks.
                            var records = csv.GetRecords<dynamic>();
                            var setHeader = true;

                            foreach (var record in records.OfType<IDictionary<string, object>>())
                            {
                                #region SetHeader
                                // Only the first record sets column visibility, since every record
                                // shares the header. A file with a header but no data rows changes
                                // no columns.
                                if (setHeader)
                                {
                                    // Uses a synchronous Invoke so the columns are updated before
                                    // parsing goes on. The grid belongs to the UI thread.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        foreach (var column in DXGridData.Columns)
                                        {
                                            // Columns with no header keep their visibility. Every
                                            // headed column is hidden first and then shown again
                                            // only if a CSV header equals its header text exactly.
                                            if (column.Header != null)
                                            {
                                                column.Visible = false;
                                            }
                                        }

                                        foreach (var str in record.Keys)
                                        {
                                            // SingleOrDefault throws if two columns share a header
                                            // text. That exception is caught by the general catch
                                            // below.
                                            var column = DXGridData.Columns.SingleOrDefault(x => x?.Header?.ToString()?.Equals(str) == true);

                                            if (column != null)
                                            {
                                                column.Visible = true;
                                            }
                                        }
                                    });

                                    setHeader = false;
                                }
                                #endregion

                                // A missing column yields a default pair whose Value is null, so
                                // absent fields become null instead of throwing. Access-level
                                // names are matched against AccessLevels as loaded at this moment,
                                // and names that match nothing are dropped. Card numbers split on
                                // ';' and have surrounding spaces trimmed, so "123; 456" becomes
                                // "123" and "456".
                                var accessLevels = ToAccessLevelList((string)record.SingleOrDefault(x => x.Key == "Access Levels").Value);
                                var cardNumbers = (string)record.SingleOrDefault(x => x.Key == "Card Numbers").Value;
                                var batchPeopleItem = new BatchPeopleItemViewModel
                                {
                                    FirstName = (string)record.SingleOrDefault(x => x.Key == "First Name").Value,
                                    LastName = (string)record.SingleOrDefault(x => x.Key == "Last Name").Value,
                                    BadgeType = (string)record.SingleOrDefault(x => x.Key == "Badge Type").Value,
                                    PinCode = (string)record.SingleOrDefault(x => x.Key == "PIN Code").Value,
                                    ManagerLevel = (string)record.SingleOrDefault(x => x.Key == "Manager Level").Value,
                                    MobilePhone = (string)record.SingleOrDefault(x => x.Key == "Mobile Phone").Value,
                                    WorkPhone = (string)record.SingleOrDefault(x => x.Key == "Work Phone").Value,
                                    HomePhone = (string)record.SingleOrDefault(x => x.Key == "Home Phone").Value,
                                    WorkEmail = (string)record.SingleOrDefault(x => x.Key == "Work Email").Value,
                                    HomeEmail = (string)record.SingleOrDefault(x => x.Key == "Home Email").Value,
                                    Tags = ToList((string)record.SingleOrDefault(x => x.Key == "Tags").Value),
                                    HomeAddress = new MailingAddressInfo
                                    {
                                        Street = (string)record.SingleOrDefault(x => x.Key == "Home Street").Value,
                                        City = (string)record.SingleOrDefault(x => x.Key == "Home City").Value,
                                        Country = (string)record.SingleOrDefault(x => x.Key == "Home Country").Value,
                                        PostalCode = (string)record.SingleOrDefault(x => x.Key == "Home Zip/Postal Code").Value,
                                        Province = (string)record.SingleOrDefault(x => x.Key == "Home State/Province").Value,
                                        Type = "Home"
                                    },
                                    WorkAddress = new MailingAddressInfo
                                    {
                                        Street = (string)record.SingleOrDefault(x => x.Key == "Work Street").Value,
                                        City = (string)record.SingleOrDefault(x => x.Key == "Work City").Value,
                                        Country = (string)record.SingleOrDefault(x => x.Key == "Work Country").Value,
                                        PostalCode = (string)record.SingleOrDefault(x => x.Key == "Work Zip/Postal Code").Value,
                                        Province = (string)record.SingleOrDefault(x => x.Key == "Work State/Province").Value,
                                        Type = "Work"
                                    },
                                    SelectedAccessLevels = accessLevels,
                                    CardNumbers = string.IsNullOrEmpty(cardNumbers) ? new List<object>() : cardNumbers.Split(';').Select(x => x.Trim(' ')).ToList<object>()
                                };

                                // Custom-form columns use headers in the form
                                // "Application.Property". The first segment picks the form by
                                // ApplicationName, and only the second segment is used as the
                                // property. That name is converted to the form's naming convention
                                // and kept only if some property of the form converts to the same
                                // name. Kept values are grouped by form key, turned into JSON with
                                // ToJson and read back as an ExpandoObject. Forms with no matching
                                // columns get no entry here, whereas AddPerson adds an empty entry
                                // for every form.
                                batchPeopleItem.CustomData.AddRange(
                                    record.Select(x => new { Record = x, CustomForm = CustomForms.SingleOrDefault(y => y.ApplicationName == x.Key.Split('.').First()) })
                                    .Where(x => x.Record.Key.Split('.').Skip(1).Any() && x.CustomForm != null)
                                    .Select(x => new { Record = x, Property = GlobalContext.ConvertToNamingConvention(x.Record.Key.Split('.').Skip(1).First(), x.CustomForm.NamingConvention) })
                                    .Where(x => CustomForms.Any(y => y.Key == x.Record.CustomForm.Key && y.Properties.Any(z => GlobalContext.ConvertToNamingConvention(z.Property, x.Record.CustomForm.NamingConvention) == x.Property)))
                                    .Select(x => new 
                                    {
                                        CustomFormKey = x.Record.CustomForm.Key,
                                        Property = x.Property,
                                        Value = x.Record.Record.Value
                                    })
                                    .GroupBy(x => x.CustomFormKey)
                                    .Select(x => new KeyValuePair<string, object>(x.Key, BsonSerializer.Deserialize<ExpandoObject>(x.ToDictionary(y => y.Property, y => y.Value).ToJson()))));

                                // A row is added to the collection only once it is fully built, so
                                // a failure part way through a record drops that record.
                                collection.Add(batchPeopleItem);
                            }
                        }
                    }
                    catch (CsvHelper.MissingFieldException)
                    {
                        // BeginInvoke queues the message without waiting, and nothing is shown if
                        // DispatcherService is null. The collection is still returned with the
                        // rows read before the error.
                        DispatcherService?.BeginInvoke(() =>
                        {
                            DXMessageBox.Show(Resources.Missing_field_header_from_CSV_please_check_your_data_and_try_again, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        });
                    }
                    catch (CsvHelper.TypeConversion.TypeConverterException)
                    {
                        DispatcherService?.BeginInvoke(() =>
                        {
                            DXMessageBox.Show(Resources.Unable_to_read_CSV_please_check_your_data_and_try_again, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        });
                    }
                    catch (Exception ex)
                    {
                        DispatcherService?.BeginInvoke(() =>
                        {
                            DXMessageBox.Show(ex.Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        });
                    }

                    return collection;
                }
                #endregion

                // Awaiting brings the code back to the calling context before the collection is
                // replaced and the handler attached. IsDirty becomes true even when no rows were
                // parsed.
                BatchPeopleItems = await Task.Run(local);
                AddCollectionChangedEventHandler(BatchPeopleItems);
                IsDirty = true;
            }
        }
        /// <summary>
        /// Writes a template with the fixed built-in header and one sample row. For each of the
        /// four property types (TextBox, ComboBox, DateTime, CheckBox) it also adds a column for
        /// the first form property of that type, in "Application.Property" form with a sample
        /// value. The extra columns always come in that order.
        /// </summary>
        public void ExampleCsv() 
        {
            try
            {
                var saveFileDialog = new SaveFileDialog { DefaultExt = "csv", Filter = $"CSV {Resources.Files} (*.csv)|*.csv|" + $"{Resources.All_Files} (*.*)|*.*" };

                if (saveFileDialog.ShowDialog() == true)
                {
                    using (var output = saveFileDialog.OpenFile())
                    using (var writer = new StreamWriter(output))
                    {
                        // Each custom part is either empty or starts with a comma, so it can be
                        // appended straight onto the fixed header or sample row.
                        var customTextBox = CustomForms.Any(x => x.Properties.Any(y => y.Type == "TextBox")) ? "," + CustomForms.First(x => x.Properties.Any(y => y.Type == "TextBox")).ApplicationName + "." + CustomForms.First(x => x.Properties.Any(y => y.Type == "TextBox")).Properties.First(x => x.Type == "TextBox").Property : "";
                        var customTextBoxValue = !string.IsNullOrEmpty(customTextBox) ? ",Custom Value" : "";
                        // A ComboBox column is offered only when some ComboBox property has items.
                        // Its name and first item are then taken from the first form that has any
                        // ComboBox property.
                        var customComboBox = CustomForms.Any(x => x.Properties.Any(y => y.Type == "ComboBox" && y.Items.Any())) ? "," + CustomForms.First(x => x.Properties.Any(y => y.Type == "ComboBox")).ApplicationName + "." + CustomForms.First(x => x.Properties.Any(y => y.Type == "ComboBox")).Properties.First(x => x.Type == "ComboBox").Property : "";
                        var customCombBoxDropDown = !string.IsNullOrEmpty(customComboBox) ? "," + CustomForms.First(x => x.Properties.Any(y => y.Type == "ComboBox")).Properties.First(x => x.Type == "ComboBox").Items.First() : "";
                        var customDateTime = CustomForms.Any(x => x.Properties.Any(y => y.Type == "DateTime")) ? "," + CustomForms.First(x => x.Properties.Any(y => y.Type == "DateTime")).ApplicationName + "." + CustomForms.First(x => x.Properties.Any(y => y.Type == "DateTime")).Properties.First(x => x.Type == "DateTime").Property : "";
                        // The date is formatted with the current culture, as DateTime's default
                        // ToString does.
                        var customDateTimeValue = !string.IsNullOrEmpty(customDateTime) ? $",{DateTime.Now}" : "";
                        var customCheckBox = CustomForms.Any(x => x.Properties.Any(y => y.Type == "CheckBox")) ? "," + CustomForms.First(x => x.Properties.Any(y => y.Type == "CheckBox")).ApplicationName + "." + CustomForms.First(x => x.Properties.Any(y => y.Type == "CheckBox")).Properties.First(x => x.Type == "CheckBox").Property : "";
                        var customCheckBoxValue = !string.IsNullOrEmpty(customCheckBox) ? $",{true}" : "";

                        // No fields are quoted. The multi-value samples use ';' for access levels
                        // and card numbers and spaces for tags, which are the separators UploadCsv
                        // and ToList split on.
                        writer.Write($"First Name,Last Name,Badge Type,Access Levels,Card Numbers,PIN Code,Manager Level,Mobile Phone,Work Phone,Home Phone,Work Email,Home Email,Home Street,Home City,Home Country,Home Zip/Postal Code,Home State/Province,Work Street,Work City,Work Country,Work Zip/Postal Code,Work State/Province,Tags{customTextBox}{customComboBox}{customDateTime}{customCheckBox}");
                        writer.Write($"\r\nJohn,Smith,New Badge Type,Building 1;Building 2;Building 3,123;1234;12345,1234,0,+1 (555) 555-5555,+1 (666) 666-6666,+1 (777) 777-7777,work@work.com,home@home.com,1235 5th Street,Ottawa,Canada,K9D 4D3,Ontario,1235 5th Street,Ottawa,Canada,K9D 4D3,Ontario,Tag1 Tag2 Tag3{customTextBoxValue}{customCombBoxDropDown}{customDateTimeValue}{customCheckBoxValue}");
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// Builds a template from the grid's current layout: visible, headed columns in on-screen
        /// order. Built-in headers take their sample from TemplateBuilder and custom-form headers
        /// from GetCustomData. Other columns are skipped. The file is written only after the user
        /// picks a path.
        /// </summary>
        public void LayoutExampleCsv() 
        {
            try
            {
                var headerBuilder = new StringBuilder();
                var templateBuilder = new StringBuilder();
                var columns = DXGridData.Columns.Where(x => x.Visible).Where(y => y.Header != null).OrderBy(z => z.ActualVisibleIndex).ToList();
                // Set when the current column wrote a value, so that a comma follows only written
                // columns. For example, visible columns First Name, an unknown column and Last
                // Name produce "First Name,Last Name": the unknown column writes nothing and adds
                // no comma.
                var lastCommaCheck = false;

                for (int x = 0; x < columns.Count; x++) 
                {
                    if (TemplateBuilder.ContainsKey(columns[x].Header.ToString()))
                    {
                        headerBuilder.Append(columns[x].Header.ToString() ?? "");
                        templateBuilder.Append(TemplateBuilder[columns[x].Header.ToString()] ?? "");
                        lastCommaCheck = true;
                    }
                    else
                    {
                        // Headers not in TemplateBuilder are treated as "Application.Property"
                        // names. A null result means the column is left out.
                        var customData = GetCustomData(columns[x].Header.ToString());

                        if (customData != null)
                        {
                            headerBuilder.Append(customData.Item1);
                            templateBuilder.Append(customData.Item2);
                            lastCommaCheck = true;
                        }
                    }

                    if (x + 1 < columns.Count && lastCommaCheck)
                    {
                        headerBuilder.Append(",");
                        templateBuilder.Append(",");
                        lastCommaCheck = false;
                    }
                }

                // The content is built before the dialog opens, so an error while building appears
                // before the user is asked for a path.
                var saveFileDialog = new SaveFileDialog { DefaultExt = "csv", Filter = $"CSV {Resources.Files} (*.csv)|*.csv|" + $"{Resources.All_Files} (*.*)|*.*" };

                if (saveFileDialog.ShowDialog() == true)
                {
                    using (var output = saveFileDialog.OpenFile()) 
                    using (var writer = new StreamWriter(output))
                    {
                        writer.Write($"{headerBuilder}");
                        writer.Write($"\r\n{templateBuilder}");
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// Splits the header on '.' and looks up the form by exact ApplicationName and the property
        /// by its exact stored name. Unlike UploadCsv, no naming-convention conversion is applied.
        /// It returns the header with a sample value for the property's type, or null when nothing
        /// matches or the type is not one of the four handled. A ComboBox with no items gets the
        /// sample "None".
        /// </summary>
        public Tuple<string, string> GetCustomData(string grid)
        {
            var customForm = grid.Split('.');
            var customFormProperty = CustomForms.Where(x => x.ApplicationName.Equals(customForm[0])).FirstOrDefault()?.Properties.Where(x => x.Property.Equals(customForm[1])).FirstOrDefault();

            if (customFormProperty != null)
            {
                switch (customFormProperty.Type)
                {
                    case "TextBox":
                        {
                            return new Tuple<string, string>(grid, "Custom Value");
                        }
                    case "ComboBox":
                        {
                            return new Tuple<string, string>(grid, customFormProperty.Items.FirstOrDefault() ?? "None");
                        }
                    case "DateTime":
                        {
                            return new Tuple<string, string>(grid, DateTime.Now.ToString());
                        }
                    case "CheckBox":
                        {
                            return new Tuple<string, string>(grid, $"{true}");
                        }
                }
            }

            return null;
        }
        /// <summary>
        /// Splits on single spaces, so "Tag1 Tag2" gives two items, and a double space yields an
        /// empty item between them. Null or empty input gives an empty list. Items are typed object
        /// to fit the row's Tags list.
        /// </summary>
        private static List<object> ToList(string str) 
        {
            if (!string.IsNullOrEmpty(str))
            {
                var strList = str.Split(' ').ToList<object>();

                return strList.ToList();
            }

            return new List<object>();
        }
        /// <summary>
        /// Names split on ';' and are trimmed of spaces, then each is matched exactly against
        /// CommonName. SingleOrDefault throws if two access levels share a name. Each match is
        /// wrapped in a new AssociationViewModel over the same Item, and unknown names are skipped.
        /// </summary>
        public List<AssociationViewModel> ToAccessLevelList(string str) 
        {
            var strs = string.IsNullOrEmpty(str) ? new List<string>() : str.Split(';').Select(x => x.Trim(' ')).ToList();
            var associationViewModels = new List<AssociationViewModel>();

            foreach (var name in strs)
            {
                var accessLevel = AccessLevels.SingleOrDefault(x => x.CommonName == name);

                if (accessLevel != null)
                {
                    associationViewModels.Add(new AssociationViewModel(accessLevel.Item, true));
                }
            }

            return associationViewModels;
        }
        /// <summary>
        /// Opens the assignment dialog with all access levels and the row's current selection, then
        /// updates the row's list in place: selected keys not yet present are added, and deselected
        /// keys that are present are removed. The count property is then set and its change raised
        /// by hand.
        /// </summary>
        public virtual void BatchAssingment(BatchPeopleItemViewModel item)
        {
            var associationViewModels = item.SelectedAccessLevels;
            var batchAssignmentViewModel = BatchAssignmentViewModel.ShowDialog(AccessLevels, associationViewModels);

            foreach (var batchAssignmentItem in batchAssignmentViewModel.BatchAssignmentItems)
            {
                if (batchAssignmentItem.IsSelected && !associationViewModels.OfType<AssociationViewModel>().Any(x => x.Key == batchAssignmentItem.Key))
                {
                    // Built with a null item, then given the key and the Item of the matching
                    // AccessLevels entry. Single throws if that key is not in AccessLevels.
                    associationViewModels.Add(new AssociationViewModel(null, true)
                    {
                        Key = batchAssignmentItem.Key,
                        Item = AccessLevels.OfType<AssociationViewModel>().Single(x => x.Key == batchAssignmentItem.Key).Item
                    });
                }

                if (!batchAssignmentItem.IsSelected && associationViewModels.OfType<AssociationViewModel>().Any(x => x.Key == batchAssignmentItem.Key))
                {
                    associationViewModels.Remove(associationViewModels.OfType<AssociationViewModel>().Single(x => x.Key == batchAssignmentItem.Key));
                }
            }

            item.SelectedAccessLevelsCount = associationViewModels.Count;
            item.RaisePropertyChanged(nameof(item.SelectedAccessLevelsCount));
        }
        /// <summary>
        /// Compares card numbers by their string form across all rows, within a single row as well,
        /// and ignores empty values. For example, rows with ["123","456"] and ["123"] form a group
        /// "123" of two, so the message is shown and true is returned.
        /// </summary>
        public bool HasDuplicateCardNumbers()
        {
            var duplicates = BatchPeopleItems.SelectMany(x => x.CardNumbers)
                    .Where(x => !string.IsNullOrEmpty(x.ToString()))
                    .GroupBy(x => x.ToString())
                    .Any(x => x.Count() > 1) ? new HashSet<object>(BatchPeopleItems.SelectMany(x => x.CardNumbers).Where(x => !string.IsNullOrEmpty(x.ToString())).GroupBy(x => x.ToString()).Where(x => x.Count() > 1).Select(x => x.Key)) : new HashSet<object>();

            if (duplicates.Any())
            {
                DXMessageBox.Show(Resources.Duplicate_card_numbers_in_batch, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Fetches the folder's instance settings from the server on every call. When duplicate
        /// PINs are allowed it returns false without looking at the rows. Otherwise non-empty PINs
        /// that repeat within this batch cause the message and true.
        /// </summary>
        public async Task<bool> HasDuplicatePinCodes()
        {
            var instance = await GlobalContext.GetInstanceForFolder(Folder);
            var instanceSettings = await GlobalContext.Client.GetSettingsForInstance(instance);
            
            if (!instanceSettings.AllowDuplicatePins)
            {
                var duplicates = BatchPeopleItems.Where(x => !string.IsNullOrEmpty(x.PinCode)).GroupBy(x => x.PinCode)
                    .Any(x => x.Count() > 1) ? new HashSet<string>(BatchPeopleItems.Where(x => !string.IsNullOrEmpty(x.PinCode)).GroupBy(x => x.PinCode).Where(x => x.Count() > 1).Select(x => x.Key)) : new HashSet<string>();

                if (duplicates.Any())
                {
                    DXMessageBox.Show(Resources.Duplicate_PIN_codes_in_batch, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// AutoGenerateField=false keeps this member out of generated UI, following
        /// DataAnnotations.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public override async Task Saving()
        {
            // Set first so each row also shows the submitting state during the server calls that
            // follow.
            IsSubmitting = true;

            try
            {
                // Awaited before the condition, so the PIN check (and its message) runs even when
                // rows have errors. Because of short-circuit evaluation, the card-number check
                // runs only when no row has errors.
                var hasDuplicatePinCodes = await HasDuplicatePinCodes();

                if (!BatchPeopleItems.Any(x => x.HasErrors) && HasDuplicateCardNumbers() == false && hasDuplicatePinCodes == false)
                {
                    foreach (var batchPeopleItem in BatchPeopleItems)
                    {
                        // Only non-empty emails, phones and addresses become entries, so blank
                        // grid cells add nothing to Item.Addresses.
                        var addresses = new List<AddressInfo>();

                        if (!string.IsNullOrEmpty(batchPeopleItem.WorkEmail))
                        {
                            addresses.Add(new EmailAddressInfo { MailTo = batchPeopleItem.WorkEmail, Type = "Work" });
                        }

                        if (!string.IsNullOrEmpty(batchPeopleItem.HomeEmail))
                        {
                            addresses.Add(new EmailAddressInfo { MailTo = batchPeopleItem.HomeEmail, Type = "Home" });
                        }

                        if (!string.IsNullOrEmpty(batchPeopleItem.MobilePhone))
                        {
                            addresses.Add(new PhoneInfo { Number = batchPeopleItem.MobilePhone, Type = "Mobile" });
                        }

                        if (!string.IsNullOrEmpty(batchPeopleItem.WorkPhone))
                        {
                            addresses.Add(new PhoneInfo { Number = batchPeopleItem.WorkPhone, Type = "Work" });
                        }

                        if (!string.IsNullOrEmpty(batchPeopleItem.HomePhone))
                        {
                            addresses.Add(new PhoneInfo { Number = batchPeopleItem.HomePhone, Type = "Home" });
                        }

                        if (AddressIsNotEmpty(batchPeopleItem.HomeAddress))
                        {
                            addresses.Add(batchPeopleItem.HomeAddress);
                        }

                        if (AddressIsNotEmpty(batchPeopleItem.WorkAddress))
                        {
                            addresses.Add(batchPeopleItem.WorkAddress);
                        }

                        batchPeopleItem.Item.Addresses = addresses.ToArray();

                        // Matched by display name. The first badge type with that CommonName wins,
                        // and no match means no badge link and the default expiry.
                        var badgeType = BadgeTypes.FirstOrDefault(x => x.CommonName == batchPeopleItem.BadgeType);
                        var links = new List<ObjectLinkItem>();

                        foreach (var accessLevel in batchPeopleItem.SelectedAccessLevels)
                        {
                            links.Add(accessLevel.Item.AsObjectLink("AccessLevel"));
                        }

                        if (badgeType != null)
                        {
                            links.Add(badgeType.Item.AsObjectLink("BadgeType"));
                            // Adds the badge type's own access-level links when they are not
                            // already linked and exist in AccessLevels. For example, a row that
                            // selected A, with a badge type linking A and B, ends with A, the
                            // badge type, then B.
                            links.AddRange(badgeType.Item.ObjectLinks.Where(x => x.Relation == "AccessLevel" && links.All(y => y.LinkedObjectKey != x.LinkedObjectKey) && AccessLevels.Any(a => a.Key == x.LinkedObjectKey)));
                        }

                        batchPeopleItem.Item.ObjectLinks = links.ToArray();

                        var cardNumbers = new List<CardAssignmentInfo>();

                        if (batchPeopleItem.CardNumbers.Any())
                        {
                            foreach (var cardNumber in batchPeopleItem.CardNumbers)
                            {
                                // Expiry starts at one year from now, time of day included. A
                                // sliding span counts from midnight today instead, and falls back
                                // to DateTime.MaxValue if the addition overflows. The absolute
                                // date applies only when there is no sliding span. For example, a
                                // 30-day span gives today's date plus 30 days at 00:00.
                                var activeOn = DateTime.Now;
                                var expiresOn = activeOn.AddYears(1);

                                if (badgeType != null && badgeType.Item.SlidingExpirySpan != null)
                                {
                                    try
                                    {
                                        expiresOn = DateTime.Today.Add(badgeType.Item.SlidingExpirySpan.Value);
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        expiresOn = DateTime.MaxValue;
                                    }
                                }
                                else if (badgeType != null && badgeType.Item.AbsoluteExpiryDate != null)
                                {
                                    expiresOn = badgeType.Item.AbsoluteExpiryDate.Value;
                                }

                                // long.Parse requires every card number to be numeric. A
                                // non-numeric value throws, and the outer catch reports it through
                                // DisplayError. ManagerLevel goes through Convert.ToInt32, so null
                                // becomes 0.
                                cardNumbers.Add(new CardAssignmentInfo()
                                {
                                    DisplayCardNumber = cardNumber.ToString(),
                                    EncodedCardNumber = long.Parse(cardNumber.ToString()),
                                    PinCode = batchPeopleItem.PinCode,
                                    ActiveOn = DateTime.Today,
                                    ExpiresOn = expiresOn,
                                    ManagerLevel = Convert.ToInt32(batchPeopleItem.ManagerLevel)
                                });
                            }
                        }

                        batchPeopleItem.Item.CardAssignments = cardNumbers.ToArray();
                        // Only forms that hold at least one value become metadata, so the empty
                        // objects created by AddPerson and LoadCustomForms are not sent.
                        batchPeopleItem.Item.Metadata = batchPeopleItem.CustomData.Where(x => ((ExpandoObject)x.Value).Any()).Select(ToMetadataItem).ToArray();
                    }

                    // Posts the first 500 rows, then replaces the collection with the rest and
                    // reattaches the handler. For example, 1200 rows take three calls: 500, 500,
                    // 200. If a call fails, the rows already sent are gone from the collection and
                    // the catch below works on the rows that remain.
                    while (BatchPeopleItems.Any())
                    {
                        await GlobalContext.Client.AddPeopleBatchAsync(Folder, BatchPeopleItems.Take(500).Select(x => x.Item).ToArray());
                        BatchPeopleItems = new ObservableCollection<BatchPeopleItemViewModel>(BatchPeopleItems.Skip(500));
                        AddCollectionChangedEventHandler(BatchPeopleItems);
                    }

                    // After every chunk has been sent, tracking and the dirty flag are reset.
                    // Views of this folder's people are then told to refresh.
                    BatchPeopleItems.Clear();
                    ChangeTrackers.Clear();
                    IsDirty = false;
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(PersonInfo) });
                }
                else
                {
                    // Raising these notifications again makes the grid re-query each field of the
                    // failing rows, so their validation errors are shown.
                    foreach (var batchPeopleItem in BatchPeopleItems.Where(x => x.HasErrors))
                    {
                        batchPeopleItem.RaisePropertyChanged("FirstName");
                        batchPeopleItem.RaisePropertyChanged("LastName");
                        batchPeopleItem.RaisePropertyChanged("CardNumbers");
                        batchPeopleItem.RaisePropertyChanged("PinCode");
                        batchPeopleItem.RaisePropertyChanged("ManagerLevel");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure whose response body is valid JSON is read as Error, Message and
                // Duplicates. The two recognised errors mark the offending rows and return at
                // once, without the generic error display.
                if (ex is FailedOutcomeException && GlobalContext.IsValidJson(((FailedOutcomeException)ex).ResponseString))
                {
                    var response = JsonConvert.DeserializeAnonymousType(((FailedOutcomeException)ex).ResponseString, new { Error = "", Message = "", Duplicates = new string[] { } });

                    if (response.Error == "CardIsAlreadyAssigned" && response?.Duplicates.Any() == true)
                    {
                        // Rows are flagged by comparing each non-empty card number's string form
                        // with the duplicates the server returned.
                        foreach (var batchPeopleItem in BatchPeopleItems.Where(x => x.CardNumbers.Any(y => !string.IsNullOrEmpty(y.ToString()) && response.Duplicates.Contains(y.ToString()))))
                        {
                            batchPeopleItem.IsDuplicateCardNumber = true;
                        }

                        return;
                    }

                    if(response.Error == "DuplicatePinCode" && response?.Duplicates.Any() == true)
                    {
                        foreach (var batchPeopleItem in BatchPeopleItems.Where(x => !string.IsNullOrEmpty(x.PinCode) && response.Duplicates.Contains(x.PinCode)))
                        {
                            batchPeopleItem.IsDuplicatePinCode = true;
                        }

                        return;
                    }
                }

                // Any other failure, or a recognised error with no duplicates listed, is shown
                // through DisplayError.
                GlobalContext.DisplayError(nameof(BatchAssignmentViewModel), nameof(Saving), ex);
            }

            // Reached after a successful save, after failed validation, and after errors shown
            // through DisplayError.
            IsSubmitting = false;
        }
        /// <summary>
        /// Looks up the form by key to get its ApplicationName and stores the custom values as JSON
        /// with MongoDB's ToJson extension.
        /// </summary>
        private MetadataItem ToMetadataItem(KeyValuePair<string, object> x) => new MetadataItem { Application = CustomForms.Single(y => y.Key == x.Key).ApplicationName, Values = x.Value.ToJson() };
        /// <summary>
        /// True when any of the five text fields has a value. A null address counts as empty. Type
        /// is not checked, so an address that has only its Type set, like the new rows from
        /// AddPerson, is empty.
        /// </summary>
        public bool AddressIsNotEmpty(MailingAddressInfo addressInfo) => !(string.IsNullOrEmpty(addressInfo?.Street) && string.IsNullOrEmpty(addressInfo?.City) && string.IsNullOrEmpty(addressInfo?.Province) && string.IsNullOrEmpty(addressInfo?.Country) && string.IsNullOrEmpty(addressInfo?.PostalCode));
        #endregion

        #region Properties
        /// <summary>
        /// The setter copies the value to the rows in the collection at that moment. Rows added
        /// later keep their own value.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            { 
                isSubmitting = value;

                foreach (var batchPeopleItem in BatchPeopleItems)
                {
                    batchPeopleItem.IsSubmitting = value;
                }

                RaisePropertyChanged(() => IsSubmitting); 
            }
        }
        #endregion
    }
}
