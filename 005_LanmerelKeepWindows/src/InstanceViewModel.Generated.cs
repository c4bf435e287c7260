/*
 * Exposes an instance's editable fields to the window by reading and writing through the wrapped
 * item. It also flattens the optional password policy into separate bindable properties.
 * HasPasswordPolicy is the switch: turning it on creates an empty policy if none exists, and
 * turning it off drops the policy. Each replacement of the policy raises change notices for every
 * flattened field, so bound controls re-read the new values. The flattened getters fall back to
 * defaults while no policy exists, and their setters write straight into the current policy
 * object.
 */
#pragma warning disable 1591 // Ignore "Missing XML Comment" warning

using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq.Expressions;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;
using System.Collections;

namespace Lanmerel.Keep.Windows
{
    public partial class InstanceViewModel
    {
        /// <summary>
        /// Filled by LoadChildInstances, and only for a saved instance. For a new instance it stays
        /// null, which the enable and disable paths test before enumerating it.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Lanmerel.Keep.WebApi.Model.InstanceInfo> ChildInstances 
        { 
            get;
            set;
        }

        /// <summary>
        /// Set to true only by CanEnableOrDisable, and nothing in this class sets it back to false.
        /// Being a virtual auto-property on a view model built through ViewModelSource, its change
        /// notice comes from the generated subclass.
        /// </summary>
        public virtual bool CanDisable 
        { 
            get;
            set;
        }

        /// <summary>
        /// Follows the same rule as CanDisable, with the opposite disabled state;
        /// CanEnableOrDisable never sets both in one call.
        /// </summary>
        public virtual bool CanEnable 
        { 
            get;
            set;
        }


        /// <summary>
        /// Stored as its own view-model property rather than derived from PasswordPolicy, so the
        /// checkbox state and the policy object are kept in step only by this setter.
        /// </summary>
        public virtual bool HasPasswordPolicy
        {
            get => GetProperty(() => HasPasswordPolicy);
            set
            {
                // Automatically create or remove a password policy as needed
                SetProperty(() => HasPasswordPolicy, value);
                // The flag is stored before the policy changes. Turning the switch on keeps an
                // existing policy, but turning it off and on again yields a fresh policy with
                // default values, because the old one was set to null.
                PasswordPolicy = value ? (PasswordPolicy ?? new Lanmerel.Keep.WebApi.Model.PasswordPolicy()) : null;
            }
        }
		
		
        /// <summary>
        /// Read and written through the item-property helpers, so the policy travels with the
        /// wrapped item; for an existing instance Saving sends it with
        /// SetInstancePasswordPolicyAsync.
        /// </summary>
        public virtual Lanmerel.Keep.WebApi.Model.PasswordPolicy PasswordPolicy
        {
            get => GetItemProperty(() => PasswordPolicy);
            set
            {
                SetItemProperty(() => PasswordPolicy, value);

                // Notify any properties that bind to our internal PasswordPolicy object
                RaisePropertyChanged(() => PasswordPolicy);
                // These fields read through PasswordPolicy, so without these notices bound
                // controls would keep showing values from a replaced or removed policy.
                RaisePropertyChanged(() => ForcePasswordChangeSpan);
                RaisePropertyChanged(() => PasswordHistoryTimeToKeep);
                RaisePropertyChanged(() => LockoutDuration);
                RaisePropertyChanged(() => PasswordComplexity);
                RaisePropertyChanged(() => MinimumPasswordLength);
                RaisePropertyChanged(() => MaximumFailedAttempts);
            }
        }


        public virtual Lanmerel.Keep.WebApi.Model.PasswordComplexity PasswordComplexity 
        { 
            // With no policy, complexity reads as Less, while the two counts below read as 0, so
            // the form shows neutral values instead of failing.
            get => PasswordPolicy?.PasswordComplexity ?? Lanmerel.Keep.WebApi.Model.PasswordComplexity.Less;
            set
            {
                PasswordPolicy.PasswordComplexity = value;
                RaisePropertyChanged(() => PasswordComplexity);
            }
        }

        public virtual int MinimumPasswordLength 
        { 
            get => PasswordPolicy?.MinimumPasswordLength ?? 0;
            set
            {
                PasswordPolicy.MinimumPasswordLength = value;
                RaisePropertyChanged(() => MinimumPasswordLength);
            }
        }

        public virtual int MaximumFailedAttempts 
        { 
            get => PasswordPolicy?.MaximumFailedAttempts ?? 0;
            set
            {
                PasswordPolicy.MaximumFailedAttempts = value;
                RaisePropertyChanged(() => MaximumFailedAttempts);
            }
        }

        public virtual System.TimeSpan? ForcePasswordChangeSpan 
        { 
            // Nullable, so with no policy, or a policy that leaves it unset, the form shows an
            // empty value.
            get => PasswordPolicy?.ForcePasswordChangeSpan;
            set
            {
                PasswordPolicy.ForcePasswordChangeSpan = value;
                RaisePropertyChanged(() => ForcePasswordChangeSpan);
            }
        }

        public virtual System.TimeSpan? LockoutDuration 
        { 
            get => PasswordPolicy?.LockoutDuration;
            set
            {
                PasswordPolicy.LockoutDuration = value;
                RaisePropertyChanged(() => LockoutDuration);
            }
        }

        /// <summary>
        /// Unlike the two nullable spans, this one is not nullable, so it falls back to
        /// TimeSpan.Zero when there is no policy.
        /// </summary>
        public virtual System.TimeSpan PasswordHistoryTimeToKeep 
        { 
            get => PasswordPolicy?.PasswordHistoryTimeToKeep ?? default(System.TimeSpan);
            set
            {
                PasswordPolicy.PasswordHistoryTimeToKeep = value;
                RaisePropertyChanged(() => PasswordHistoryTimeToKeep);
            }
        }

        public string FullyQualifiedDomainName
        {
            get => GetItemProperty(() => FullyQualifiedDomainName);
            set => SetItemProperty(() => FullyQualifiedDomainName, value);
        }

        public bool IsDisabled
        {
            get => GetItemProperty(() => IsDisabled);
            set => SetItemProperty(() => IsDisabled, value);
        }

        public string TimeZone
        {
            get => GetItemProperty(() => TimeZone);
            // Blank or whitespace-only input is stored as null. For example "  " clears the zone
            // instead of saving spaces, and Saving then sends null for an existing instance.
            set => SetItemProperty(() => TimeZone, !string.IsNullOrWhiteSpace(value) ? value : null);
        }

        /// <summary>
        /// Read-only and computed on each read from the item's stored creation time, converted to
        /// local time.
        /// </summary>
        public System.DateTime? CreatedOn
        {
            get
            {
                System.DateTime? createdOn = Item.CreatedOn();
                // When the item has no creation time, as with an instance not yet saved, the
                // current local time is shown instead.
                return createdOn.HasValue ? createdOn.Value.ToLocalTime() : System.DateTime.Now;
            }
        }

    }
}

#pragma warning restore 1591
