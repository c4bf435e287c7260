/*
 * Wraps a SamlIdpInfo so an identity provider's settings can be edited and validated. Each
 * bindable property reads and writes through the base class's item accessors and raises
 * PropertyChanged after every set. Validation stays silent until IsSubmitting is true. After that,
 * GetErrors checks the name, the sign-on URL, the certificate and the group settings. HasErrors
 * reuses GetErrors with a null name to run all of these checks at once.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
    public class IdentityProviderConfigurationViewModel : BaseViewModel<SamlIdpInfo>, INotifyPropertyChanged, INotifyDataErrorInfo
    {

        /// <summary>
        /// Backing field for IsSubmitting; assigning it directly skips the change notifications
        /// that the property setter raises.
        /// </summary>
        public bool isSubmitting = false;

        /// <summary>
        /// Each property below pairs a base-class write with a PropertyChanged raise for the same
        /// name, so a bound editor sees every assignment, including ones made from code.
        /// </summary>
        public virtual string PartnerName
        {
            get { return GetItemProperty(() => PartnerName); }
            set { SetItemProperty(() => PartnerName, value); RaisePropertyChanged(() => PartnerName); }
        }

        public virtual string Description
        {
            get { return GetItemProperty(() => Description); }
            set { SetItemProperty(() => Description, value); RaisePropertyChanged(() => Description); }
        }

        public virtual bool SignAuthnRequest
        {
            get { return GetItemProperty(() => SignAuthnRequest); }
            set { SetItemProperty(() => SignAuthnRequest, value); RaisePropertyChanged(() => SignAuthnRequest); }
        }

        public virtual string SingleSignOnServiceUrl
        {
            get { return GetItemProperty(() => SingleSignOnServiceUrl); }
            set { SetItemProperty(() => SingleSignOnServiceUrl, value); RaisePropertyChanged(() => SingleSignOnServiceUrl); }
        }

        public virtual string CertificateBase64Encoded
        {
            get { return GetItemProperty(() => CertificateBase64Encoded); }
            set { SetItemProperty(() => CertificateBase64Encoded, value); RaisePropertyChanged(() => CertificateBase64Encoded); }
        }

        public virtual string[] DefaultUserGroupIds
        {
            get { return GetItemProperty(() => DefaultUserGroupIds); }
            set { SetItemProperty(() => DefaultUserGroupIds, value); RaisePropertyChanged(() => DefaultUserGroupIds); }
        }

        public virtual string[] GroupAttributeNames
        {
            get { return GetItemProperty(() => GroupAttributeNames); }
            set { SetItemProperty(() => GroupAttributeNames, value); RaisePropertyChanged(() => GroupAttributeNames); }
        }

        public virtual Dictionary<string, string[]> GroupMappings
        {
            get { return GetItemProperty(() => GroupMappings); }
            set { SetItemProperty(() => GroupMappings, value); RaisePropertyChanged(() => GroupMappings); }
        }


        public IdentityProviderConfigurationViewModel(SamlIdpInfo idpInfo)
            : base(idpInfo)
        {
        }

        /// <summary>
        /// Setting this turns validation on or off and re-raises PropertyChanged for the three text
        /// fields checked in GetErrors, so bindings on them refresh under the new mode.
        /// </summary>
        public virtual bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => PartnerName);
                RaisePropertyChanged(() => SingleSignOnServiceUrl);
                RaisePropertyChanged(() => CertificateBase64Encoded);
            }
        }

        /// <summary>
        /// Returns a one-element array holding the first failing rule's message, or null when
        /// nothing fails. A property name limits the checks to that property; null runs every block
        /// in order: name, sign-on URL, certificate, group attribute names, then group mappings.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(PartnerName))
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(PartnerName))
                {
                    return new[] { Properties.Resources.Please_enter_a_name };
                }
            }
            if (propertyName == null || propertyName == nameof(SingleSignOnServiceUrl))
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(SingleSignOnServiceUrl))
                {
                    return new[] { Properties.Resources.Please_provide_a_valid_single_sign_on_service_URL };
                }
            }
            if (propertyName == null || propertyName == nameof(CertificateBase64Encoded))
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(CertificateBase64Encoded))
                {
                    return new[] { Properties.Resources.Please_provide_a_valid_single_sign_on_service_URL };
                }
                // Non-blank certificate text must also pass GlobalContext.CheckBase64String.
                if (IsSubmitting && !string.IsNullOrWhiteSpace(CertificateBase64Encoded) && !GlobalContext.CheckBase64String(CertificateBase64Encoded))
                {
                    return new[] { Properties.Resources.The_value_entered_must_be_in_the_base64_format };
                }
            }
            if (propertyName == null || propertyName == nameof(GroupAttributeNames))
            {
                if (IsSubmitting)
                {
                    // With the null-conditional, a null array compares unequal to zero, so only a
                    // non-null empty array plus at least one mapping gives this message; for
                    // example, Length 0 with Count 2 fails, while null names pass.
                    if (GroupAttributeNames?.Length == 0)
                    {
                        if (GroupMappings?.Count > 0)
                        {
                            return new[] { Properties.Resources.Please_enter_Group_Attribute_Names };
                        }
                    }
                }
            }
            if (propertyName == null || propertyName == nameof(GroupMappings))
            {
                if (IsSubmitting)
                {
                    // Mappings are required only once at least one attribute name exists; null
                    // names make this comparison false and skip every mapping check.
                    if (GroupAttributeNames?.Length > 0)
                    {
                        if (GroupMappings == null || GroupMappings.Count == 0)
                        {
                            return new[] { Properties.Resources.Please_enter_Group_Mappings };
                        }
                        if (GroupMappings.Keys.Any(k => string.IsNullOrWhiteSpace(k)))
                        {
                            return new[] { Properties.Resources.Please_enter_non_empty_Group_Mappings_key };
                        }
                        // Each mapped value must be a non-null, non-empty array with no blank
                        // group id; for instance, { "admins": ["g1", " "] } fails on the blank
                        // entry.
                        if (GroupMappings.Values.Any(array => array == null || array.Length == 0 || array.Any(groupId => string.IsNullOrWhiteSpace(groupId))))
                        {
                            return new[] { Properties.Resources.Please_select_valid_mapping_values };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Every rule needs IsSubmitting, so this is always false while IsSubmitting is false;
        /// otherwise it is true when any rule fails.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
