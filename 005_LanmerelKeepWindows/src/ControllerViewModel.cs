/*
 * Edits one controller record, held in Item as a DorveviaControllerInfo, and turns its data into
 * properties a view can bind to. Simple fields are read and written through GetItemProperty and
 * SetItemProperty. Vendor-specific destination dispatch data (Otis, Kone, ThyssenKrupp,
 * Mitsubishi) is reached through one shared DestinationDispatchSettings value: each vendor
 * property tests that object's runtime type and falls back to a neutral default when the type does
 * not match. BACnet and auxiliary-authentication properties work the same way, using the concrete
 * controller types Ep4502Info, Lp4502Info and Ax_SscInfo. The vendor checkboxes replace the shared
 * settings object and then call UpdateSetController, while AssignedSetting sets the Show* flags
 * through UpdateVisiblity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using Lanmerel.Keep.WebApi.Model;
using System.Collections;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class ControllerViewModel : DocumentViewModel<DorveviaControllerInfo>, INotifyDataErrorInfo
    {
        private bool isSubmitting;
        /// <summary>
        /// ViewController starts true, while ViewArea and ViewBACNet start false.
        /// </summary>
        public virtual bool ViewController { get; set; } = true;
        public virtual bool ViewArea { get; set; }
        public virtual bool ViewBACNet { get; set; } = false;
        public bool BACNetHasError { get; set; } = false;
        
        private Type Type { get; set; }
        /// <summary>
        /// Recomputed on every read by passing the private Type property to GetTypeName, so it
        /// changes whenever Type is reassigned.
        /// </summary>
        public string TypeName => GetTypeName(Type);

        /// <summary>
        /// Reads and writes go through GetItemProperty and SetItemProperty with a lambda that names
        /// this property. MacAddress, TimeZone, Version, EnableLargeEncodedCardNumber, IsDisabled
        /// and DestinationDispatchSettings use the same pattern.
        /// </summary>
        public DateTime? LastUpdatedOn
        {
            get { return GetItemProperty(() => LastUpdatedOn); }
            set { SetItemProperty(() => LastUpdatedOn, value); }
        }

        /// <summary>
        /// This property is read-only. The stored value is passed through DateTime.ToLocalTime,
        /// which treats Utc and Unspecified kinds as UTC. For example, 12:00 UTC read on a machine
        /// at UTC+2 returns 14:00.
        /// </summary>
        public DateTime? LastPing
        {
            get
            {
                // A null stored value is returned as null, because ToLocalTime can only be called
                // on a value that is present.
                var localDateTime = GetItemProperty(() => LastPing);
                if (localDateTime is null)
                {
                    return null;
                }
                else
                {
                    return localDateTime.Value.ToLocalTime();
                }                
            }
        }
        /// <summary>
        /// The single shared settings object read by FloorOffset, FrontOnly, CabinConfig, IsPrimary
        /// and the four *Controller properties. Its runtime type decides which vendor those
        /// properties map to.
        /// </summary>
        public DestinationDispatchSettings DestinationDispatchSettings
        {
            get { return GetItemProperty(() => DestinationDispatchSettings); }
            set
            {              
                SetItemProperty(() => DestinationDispatchSettings, value);
            }
        }

        /// <summary>
        /// Only Otis and Mitsubishi settings carry a floor offset. Any other vendor, or null
        /// settings, reads as the string "0". The integer is exposed as text, presumably for a
        /// text-box binding.
        /// </summary>
        public string FloorOffset
        {
            get
            {
                if (DestinationDispatchSettings is OtisDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as OtisDestinationDispatchSettings).FloorOffset.ToString();
                }

                if (DestinationDispatchSettings is MitsubishiDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as MitsubishiDestinationDispatchSettings).FloorOffset.ToString();
                }

                return "0";                            
            }
            set
            {
               // Null or empty text is treated as 0, so clearing the field resets the offset
               // rather than failing to parse.
               if (string.IsNullOrEmpty(value))                
               {
                    value = "0";
               }

                // Parsing happens inside each vendor branch. int.Parse throws on text such as
                // "abc" or on values outside the int range, before anything is assigned. For
                // example, "-2" stores -2. For other vendors the text is never parsed and nothing
                // changes.
                if (DestinationDispatchSettings is OtisDestinationDispatchSettings)
                {
                   (DestinationDispatchSettings as OtisDestinationDispatchSettings).FloorOffset = int.Parse(value);
                    RaisePropertyChanged(() => FloorOffset);

                }

                if (DestinationDispatchSettings is MitsubishiDestinationDispatchSettings)
                {
                    (DestinationDispatchSettings as MitsubishiDestinationDispatchSettings).FloorOffset = int.Parse(value);
                    RaisePropertyChanged(() => FloorOffset);

                }              
            }
        }

        /// <summary>
        /// Maps to each vendor's HasFrontAndRearFloors flag, taken exactly as stored. Otis,
        /// ThyssenKrupp, Kone and Mitsubishi are all handled; null settings read as false and the
        /// setter ignores them.
        /// </summary>
        public bool FrontOnly
        {            
            get
            {
                if (DestinationDispatchSettings is OtisDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as OtisDestinationDispatchSettings).HasFrontAndRearFloors;
                }
                else if (DestinationDispatchSettings is ThyssenKruppDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as ThyssenKruppDestinationDispatchSettings).HasFrontAndRearFloors;
                }               
                else if (DestinationDispatchSettings is KoneDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as KoneDestinationDispatchSettings).HasFrontAndRearFloors;
                }
                else if (DestinationDispatchSettings is MitsubishiDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as MitsubishiDestinationDispatchSettings).HasFrontAndRearFloors;
                }

                return false;
            }
            set
            {
                if (DestinationDispatchSettings is OtisDestinationDispatchSettings)
                {
                    (DestinationDispatchSettings as OtisDestinationDispatchSettings).HasFrontAndRearFloors = value;
                    RaisePropertyChanged(() => FrontOnly);
                }
                else if (DestinationDispatchSettings is ThyssenKruppDestinationDispatchSettings)
                {
                    (DestinationDispatchSettings as ThyssenKruppDestinationDispatchSettings).HasFrontAndRearFloors = value;
                    RaisePropertyChanged(() => FrontOnly);
                }                
                else if (DestinationDispatchSettings is KoneDestinationDispatchSettings)
                {
                    (DestinationDispatchSettings as KoneDestinationDispatchSettings).HasFrontAndRearFloors = value;
                    RaisePropertyChanged(() => FrontOnly);
                }
                else if (DestinationDispatchSettings is MitsubishiDestinationDispatchSettings)
                {
                    (DestinationDispatchSettings as MitsubishiDestinationDispatchSettings).HasFrontAndRearFloors = value;
                    RaisePropertyChanged(() => FrontOnly);
                }
            }
        }

        /// <summary>
        /// The getter returns Kone's MaxElevatorCabinAccessConfigurations. For any other vendor, or
        /// no vendor, it returns 1, the same floor value that AssignedSetting enforces when a Kone
        /// object arrives with 0.
        /// </summary>
        public int CabinConfig
        {
            
            get
            {
                if (DestinationDispatchSettings is KoneDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as KoneDestinationDispatchSettings).MaxElevatorCabinAccessConfigurations;
                }
                return 1;
            }
            set
            {
                (DestinationDispatchSettings as KoneDestinationDispatchSettings).MaxElevatorCabinAccessConfigurations = value;
                RaisePropertyChanged(() => CabinConfig);
            }
        }

        /// <summary>
        /// Each vendor names this flag differently: IsOtisPrimaryController, IsPrimary for
        /// ThyssenKrupp, and IsMitsubishiPrimaryController. Kone has no such flag, so it reads
        /// false and the setter ignores it.
        /// </summary>
        public bool IsPrimary 
        {
            get
            {
                if (DestinationDispatchSettings is OtisDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as OtisDestinationDispatchSettings).IsOtisPrimaryController;
                }
                else if (DestinationDispatchSettings is ThyssenKruppDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as ThyssenKruppDestinationDispatchSettings).IsPrimary;
                }
                else if (DestinationDispatchSettings is MitsubishiDestinationDispatchSettings)
                {
                    return (DestinationDispatchSettings as MitsubishiDestinationDispatchSettings).IsMitsubishiPrimaryController;
                }          

                return false;
            }
            set
            {
                if (DestinationDispatchSettings is OtisDestinationDispatchSettings)
                {
                    (DestinationDispatchSettings as OtisDestinationDispatchSettings).IsOtisPrimaryController = value;
                    RaisePropertyChanged(() => IsPrimary);
                }
                else if (DestinationDispatchSettings is ThyssenKruppDestinationDispatchSettings)
                {
                    (DestinationDispatchSettings as ThyssenKruppDestinationDispatchSettings).IsPrimary = value;
                    RaisePropertyChanged(() => IsPrimary);
                }
                else if (DestinationDispatchSettings is MitsubishiDestinationDispatchSettings)
                {
                    (DestinationDispatchSettings as MitsubishiDestinationDispatchSettings).IsMitsubishiPrimaryController = value;
                    RaisePropertyChanged(() => IsPrimary);
                }                
            }
        }

        public string MacAddress
        {
            get { return GetItemProperty(() => MacAddress); }
            set { SetItemProperty(() => MacAddress, value); }
        }

        public string TimeZone
        {
            get { return GetItemProperty(() => TimeZone); }
            set { SetItemProperty(() => TimeZone, value); }
        }

        public string Version
        {
            get { return GetItemProperty(() => Version); }
            set { SetItemProperty(() => Version, value); }
        }

        public bool CanUpdateOem { get; set; }

        /// <summary>
        /// Backed by Item like the other GetItemProperty fields. No other property here depends on
        /// it.
        /// </summary>
        public bool EnableLargeEncodedCardNumber
        {
            get { return GetItemProperty(() => EnableLargeEncodedCardNumber); }
            set { SetItemProperty(() => EnableLargeEncodedCardNumber, value); }
        }


        public bool IsDisabled
        {
            get { return GetItemProperty(() => IsDisabled); }
            set { SetItemProperty(() => IsDisabled, value); }
        }

        /// <summary>
        /// A WPF pack URI pointing to controller.png in the Images/16 folder of the
        /// Lanmerel.Keep.Windows assembly. The interpolated string has no placeholders, so the
        /// value is constant.
        /// </summary>
        public string ControlerGlyphPath => $"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png";


        public virtual bool HasCustomForm { get; set; }
        public virtual bool IsCustomFormDirty { get; set; }
        
        /// <summary>
        /// Choosing a dispatch setting always refreshes the vendor Show* flags. It replaces
        /// DestinationDispatchSettings only when three conditions hold: settings already exist,
        /// their type differs from the chosen one, and EnableDestinationDispatch is true.
        /// </summary>
        public virtual DispatchSettings AssignedSetting
        {
            get { return GetProperty(() => AssignedSetting); }
            set
            {
                SetProperty(() => AssignedSetting, value);
                // A null Item on the chosen setting, or a null setting, makes UpdateVisiblity hide
                // all four vendor sections.
                UpdateVisiblity(value?.Item);
                if (DestinationDispatchSettings != null)
                {
                    // Types are compared rather than instances, so choosing another setting of the
                    // same vendor keeps the current object and its edited values.
                    if (DestinationDispatchSettings?.GetType() != AssignedSetting?.Item.GetType())
                    {
                        if (EnableDestinationDispatch)
                        {
                            // For example, if the current settings are Otis and a Kone setting is
                            // chosen on an Ep4502Info in a destination-dispatch folder, the chosen
                            // Kone object itself becomes DestinationDispatchSettings.
                            DestinationDispatchSettings = AssignedSetting.Item;
                            // A Kone object with 0 cabin configurations is raised to 1, matching
                            // CabinConfig's fallback. Change notification is raised by name so any
                            // CabinConfig binding picks up the new value.
                            if (DestinationDispatchSettings is KoneDestinationDispatchSettings && (DestinationDispatchSettings as KoneDestinationDispatchSettings).MaxElevatorCabinAccessConfigurations == 0)
                            {
                                (DestinationDispatchSettings as KoneDestinationDispatchSettings).MaxElevatorCabinAccessConfigurations = 1;
                                RaisePropertyChanged("CabinConfig");
                            }
                            
                        }                                            
                    }

                }
            }
        }
        /// <summary>
        /// Asked of GlobalContext for the current Folder on every read, so the result is not
        /// cached.
        /// </summary>
        public bool HasDestinationDispatch => GlobalContext.HasDestinationDispatch(Folder);
        /// <summary>
        /// Requires both an Ep4502Info or Lp4502Info item and a folder that has destination
        /// dispatch. If either is missing, AssignedSetting never swaps the settings.
        /// </summary>
        public bool EnableDestinationDispatch => ((Item is Ep4502Info) || (Item is Lp4502Info)) && HasDestinationDispatch;

        public bool HasOtis => GlobalContext.HasOtis(Folder);

        public virtual bool ShowOtis  { get; set; } = false;

        /// <summary>
        /// Reads true only while the shared settings are Otis. Setting it to true replaces whatever
        /// vendor settings were present; setting it to false clears them to null.
        /// </summary>
        public bool OtisController 
        {
            
            get
            {
                return DestinationDispatchSettings != null && DestinationDispatchSettings is OtisDestinationDispatchSettings;
            }
            set
            {
                if(value)
                {
                    // New Otis settings start with offset 0 and both flags false, so any previous
                    // vendor's values are discarded.
                    DestinationDispatchSettings = new OtisDestinationDispatchSettings { FloorOffset = 0, HasFrontAndRearFloors = false, IsOtisPrimaryController = false };
                } else
                {
                    DestinationDispatchSettings = null;
                }
                // The enable flags depend on which vendor is selected, so they are re-announced
                // after every swap.
                UpdateSetController();

            }
        }

        /// <summary>
        /// Reads Item.DestinationDispatchSettings rather than the view-model property. It is true
        /// when no vendor is set or the vendor is Otis. For example, Kone settings make this false,
        /// while null settings make all four IsEnabled* flags true.
        /// </summary>
        public virtual bool IsEnabledOtis
        {            
            get
            {
                return Item.DestinationDispatchSettings == null || Item.DestinationDispatchSettings is OtisDestinationDispatchSettings;
            }         
        }

        
        public bool HasKone => GlobalContext.HasKone(Folder);

        public virtual bool ShowKone { get; set; } = false;

        /// <summary>
        /// Works like OtisController. The Kone object is created without an initializer, so its
        /// fields keep their constructor defaults, and the 0-to-1 cabin adjustment done in
        /// AssignedSetting does not run here.
        /// </summary>
        public bool KoneController
        {
            
            get
            {                
                return DestinationDispatchSettings != null && DestinationDispatchSettings is KoneDestinationDispatchSettings;
            }
            set
            {
                if (value)
                {
                    DestinationDispatchSettings = new KoneDestinationDispatchSettings();
                }
                else
                {
                    DestinationDispatchSettings = null;
                }
                UpdateSetController();

            }
        }

        public virtual bool IsEnabledKone
        {
            get
            {
                return Item.DestinationDispatchSettings == null || Item.DestinationDispatchSettings is KoneDestinationDispatchSettings;
            }
        }


        public bool HasThyssenKrupp => GlobalContext.HasThyssenKrupp(Folder);

        public virtual bool ShowThyssenKrump { get; set; } = false;

        /// <summary>
        /// Works like OtisController. New ThyssenKrupp settings start with both flags false and
        /// have no floor offset.
        /// </summary>
        public bool ThyssenController
        {
            get
            {
                return DestinationDispatchSettings != null && DestinationDispatchSettings is ThyssenKruppDestinationDispatchSettings;
            }
            
            set
            {
                if (value)
                {
                    DestinationDispatchSettings = new ThyssenKruppDestinationDispatchSettings { HasFrontAndRearFloors = false, IsPrimary = false };
                }
                else
                {
                    DestinationDispatchSettings = null;
                }
                UpdateSetController();
            }
        }
        /// <summary>
        /// True when Item has no dispatch settings or has ThyssenKrupp settings.
        /// </summary>
        public virtual bool IsEnabledThyssenKrupp
        {
            get
            {
                return Item.DestinationDispatchSettings == null || Item.DestinationDispatchSettings is ThyssenKruppDestinationDispatchSettings;
            }
        }

        
        public bool HasMitsubishi => GlobalContext.HasMitsubishi(Folder);
        public virtual bool ShowMitsubishi { get; set; } = false;
        /// <summary>
        /// Works like OtisController. New Mitsubishi settings start with offset 0 and both flags
        /// false.
        /// </summary>
        public bool MitsubishiController
        {
            get
            {
                return DestinationDispatchSettings != null && DestinationDispatchSettings is MitsubishiDestinationDispatchSettings;
            }
            set
            {
                if (value)
                {
                    DestinationDispatchSettings = new MitsubishiDestinationDispatchSettings { FloorOffset = 0, HasFrontAndRearFloors = false, IsMitsubishiPrimaryController = false };
                }
                else
                {
                    DestinationDispatchSettings = null;
                }
                UpdateSetController();

            }
        }


        /// <summary>
        /// True when Item has no dispatch settings or has Mitsubishi settings.
        /// </summary>
        public virtual bool IsEnabledMitsubishi
        {
            get
            {
                return Item.DestinationDispatchSettings == null || Item.DestinationDispatchSettings is MitsubishiDestinationDispatchSettings;
            }
        }

        /// <summary>
        /// Clears all four flags first, then sets at most one, chosen by the runtime type of the
        /// value. Passing null leaves every vendor section hidden.
        /// </summary>
        public void UpdateVisiblity(DestinationDispatchSettings value)
        {
            ShowKone = false ;
            ShowOtis = false ;
            ShowThyssenKrump = false;
            ShowMitsubishi = false;

            if (value is OtisDestinationDispatchSettings)
            {
                ShowOtis = true;
            }

            if (value is KoneDestinationDispatchSettings)
            {
                ShowKone = true;
            }

            if (value is ThyssenKruppDestinationDispatchSettings)
            {
                ShowThyssenKrump = true;
            }

            if (value is MitsubishiDestinationDispatchSettings)
            {
                ShowMitsubishi = true;
            }

        }

        /// <summary>
        /// Raises change notification only for the four IsEnabled* properties. The *Controller
        /// properties and the vendor field properties are not re-announced here.
        /// </summary>
        public void UpdateSetController()
        {
            RaisePropertyChanged(() => IsEnabledMitsubishi);
            RaisePropertyChanged(() => IsEnabledThyssenKrupp);
            RaisePropertyChanged(() => IsEnabledKone);
            RaisePropertyChanged(() => IsEnabledOtis);
        }

        /// <summary>
        /// Only Ep4502Info and Lp4502Info carry this module. Other controller types read the type's
        /// default, and the setter leaves them unchanged but still raises change notification.
        /// </summary>
        public AuxAuxiliaryAuthenticationModule AuxAuxiliaryAuthenticationModule
        {
            get
            {
                if (Item is Ep4502Info)
                {
                    return ((Ep4502Info)Item).AuxAuxiliaryAuthenticationModule;
                }

                if (Item is Lp4502Info)
                {
                    return ((Lp4502Info)Item).AuxAuxiliaryAuthenticationModule;
                }

                return default(AuxAuxiliaryAuthenticationModule);           
            }
            set
            {
                if (Item is Ep4502Info)
                {
                    ((Ep4502Info)Item).AuxAuxiliaryAuthenticationModule = value;
                }

                if (Item is Lp4502Info)
                {
                    ((Lp4502Info)Item).AuxAuxiliaryAuthenticationModule = value;
                }

                RaisePropertyChanged(() => AuxAuxiliaryAuthenticationModule);
            }
        }

        /// <summary>
        /// Supported on Ep4502Info, Lp4502Info and Ax_SscInfo, the same three types HasBACNet
        /// checks. Other types read false and ignore writes.
        /// </summary>
        public bool EnableBacnet
        {
            get
            {
                if (Item is Ep4502Info)
                {
                    return ((Ep4502Info)Item).EnableBacnet;
                }

                if (Item is Lp4502Info)
                {
                    return ((Lp4502Info)Item).EnableBacnet;
                }

                if (Item is Ax_SscInfo)
                {
                    return ((Ax_SscInfo)Item).EnableBacnet;
                }
                
                return false;              
            }
            set
            {
                if (Item is Ep4502Info)
                {
                    ((Ep4502Info)Item).EnableBacnet = value;
                }

                if (Item is Ax_SscInfo)
                {
                    ((Ax_SscInfo)Item).EnableBacnet = value;
                }

                if (Item is Lp4502Info)
                {
                    ((Lp4502Info)Item).EnableBacnet = value;
                }

                RaisePropertyChanged(() => EnableBacnet);
            }
        }

        /// <summary>
        /// Reads 0 for controllers without BACnet. The setter writes to whichever of the three
        /// BACnet types Item is, then always raises notification.
        /// </summary>
        public int DeviceInstance
        {
            get
            {
                if (Item is Ep4502Info)
                {
                    return ((Ep4502Info)Item).DeviceInstance;
                }

                if (Item is Ax_SscInfo)
                {
                    return ((Ax_SscInfo)Item).DeviceInstance;
                }

                if (Item is Lp4502Info)
                {
                    return ((Lp4502Info)Item).DeviceInstance;
                }

                return 0;
            }
            set
            {
                if (Item is Ep4502Info)
                {
                    ((Ep4502Info)Item).DeviceInstance = value;
                }

                if (Item is Ax_SscInfo)
                {
                    ((Ax_SscInfo)Item).DeviceInstance = value;
                }

                if (Item is Lp4502Info)
                {
                    ((Lp4502Info)Item).DeviceInstance = value;
                }

                RaisePropertyChanged(() => DeviceInstance);
            }
        }

        /// <summary>
        /// Follows the same three-type pattern as DeviceInstance, and also falls back to 0.
        /// </summary>
        public int BacnetPort
        {
            get
            {
                if (Item is Ep4502Info)
                {
                    return ((Ep4502Info)Item).BacnetPort;
                }

                if (Item is Ax_SscInfo)
                {
                    return ((Ax_SscInfo)Item).BacnetPort;
                }

                if (Item is Lp4502Info)
                {
                    return ((Lp4502Info)Item).BacnetPort;
                }

                return 0;
            }
            set
            {
                if (Item is Ep4502Info)
                {
                    ((Ep4502Info)Item).BacnetPort = value;
                }
                if (Item is Ax_SscInfo)
                {
                    ((Ax_SscInfo)Item).BacnetPort = value;
                }
                if (Item is Lp4502Info)
                {
                    ((Lp4502Info)Item).BacnetPort = value;
                }

                RaisePropertyChanged(() => BacnetPort);
            }
        }

        /// <summary>
        /// Reads string.Empty rather than null for controllers without BACnet.
        /// </summary>
        public string FdAddress
        {
            get
            {
                if (Item is Ep4502Info)
                {
                    return ((Ep4502Info)Item).FdAddress;
                }

                if (Item is Ax_SscInfo)
                {
                    return ((Ax_SscInfo)Item).FdAddress;
                }

                if (Item is Lp4502Info)
                {
                    return ((Lp4502Info)Item).FdAddress;
                }

                return string.Empty;
            }
            set
            {
                if (Item is Ep4502Info)
                {
                    ((Ep4502Info)Item).FdAddress = value;
                }

                if (Item is Ax_SscInfo)
                {
                    ((Ax_SscInfo)Item).FdAddress = value;
                }

                if (Item is Lp4502Info)
                {
                    ((Lp4502Info)Item).FdAddress = value;
                }

                RaisePropertyChanged(() => FdAddress);
            }
        }

        /// <summary>
        /// Nullable, so a controller without BACnet reads null instead of a numeric default.
        /// </summary>
        public int? FdLifeTime
        {
            get
            {
                if (Item is Ep4502Info)
                {
                    return ((Ep4502Info)Item).FdLifeTime;
                }

                if (Item is Ax_SscInfo)
                {
                    return ((Ax_SscInfo)Item).FdLifeTime;
                }

                if (Item is Lp4502Info)
                {
                    return ((Lp4502Info)Item).FdLifeTime;
                }

                return null;
            }
            set
            {
                if (Item is Ep4502Info)
                {
                    ((Ep4502Info)Item).FdLifeTime = value;
                }

                if (Item is Ax_SscInfo)
                {
                    ((Ax_SscInfo)Item).FdLifeTime = value;
                }

                if (Item is Lp4502Info)
                {
                    ((Lp4502Info)Item).FdLifeTime = value;
                }

                RaisePropertyChanged(() => FdLifeTime);
            }
        }

        public virtual bool IsUpdating { get; set; }

        /// <summary>
        /// True for both Ep4502Info and Lp4502Info, so the LP model counts as Ep4502 here as well.
        /// </summary>
        public bool IsEp4502 => Item is Ep4502Info || Item is Lp4502Info;

        /// <summary>
        /// Looks for an installed package whose name exactly equals "pivCLASS-Embedded-Auth", using
        /// a case-sensitive == comparison. Controllers that are neither Ep4502Info nor Lp4502Info
        /// are answered false before any package list is read.
        /// </summary>
        public bool IsHIDInstalled
        {
            get
            {
                if (!IsEp4502)
                {
                    return false;
                }

                if (this.Item is Lp4502Info lc)
                    return lc.InstalledPackages.Any(x => x.PackageName == "pivCLASS-Embedded-Auth");

                if (this.Item is Ep4502Info ep)
                    return ep.InstalledPackages.Any(x => x.PackageName == "pivCLASS-Embedded-Auth");

                return false;
            }
        }

        /// <summary>
        /// Lists the same three types that EnableBacnet, DeviceInstance, BacnetPort, FdAddress and
        /// FdLifeTime handle.
        /// </summary>
        public bool HasBACNet
        {
            get
            {
                return Item is Ep4502Info || Item is Ax_SscInfo || Item is Lp4502Info;
            }
        }

        /// <summary>
        /// True once Item has a non-null Key.
        /// </summary>
        public virtual bool IsControllerAdded => Item.Key != null;
        private IEnumerable<CommunicationPortDefinitionItem> CommunicationPortDefinitions { get; set; }
        private IEnumerable<ActivePortItem> ActivePorts { get; set; }

        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }

        public virtual InputScannerInfo Table1 { get; set; }
        public virtual InputScannerInfo Table2 { get; set; }
        public virtual InputScannerInfo Table3 { get; set; }
        public virtual InputScannerInfo Table4 { get; set; }
        public virtual ObservableCollection<InputScannerInfo> Tables { get; set; }
        public virtual DelegateCommand DefaultCommand { get; set; }

        /// <summary>
        /// AssignedCardFormats is counted again on every read. For example, 15 formats gives false
        /// and 16 or more gives true.
        /// </summary>
        public bool IsMaximumCardFormatsReached => AssignedCardFormats.Count() >= 16;
    }

   
}
