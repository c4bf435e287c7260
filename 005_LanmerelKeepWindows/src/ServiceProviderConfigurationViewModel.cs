/*
 * Wraps a SamlSpInfo for editing a service provider's settings, with checks in GetErrors that stay
 * silent until IsSubmitting is true. Name, description, consumer URL and certificate object go
 * through the base class's item accessors. The password, public key and certificate text are read
 * and written directly on the LocalCertificate object. HasErrors runs every check by passing a
 * null property name.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public class ServiceProviderConfigurationViewModel : BaseViewModel<SamlSpInfo>, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting; assigning it directly raises no notifications.
        /// </summary>
        public bool isSubmitting = false;
        public virtual string Name
        {
            get { return GetItemProperty(() => Name); }
            set { SetItemProperty(() => Name, value); RaisePropertyChanged(() => Name); }
        }

        public virtual string Description
        {
            get { return GetItemProperty(() => Description); }
            set { SetItemProperty(() => Description, value); RaisePropertyChanged(() => Description); }
        }

        public virtual string AssertionConsumerServiceUrl
        {
            get { return GetItemProperty(() => AssertionConsumerServiceUrl); }
            set { SetItemProperty(() => AssertionConsumerServiceUrl, value); RaisePropertyChanged(() => AssertionConsumerServiceUrl); }
        }

        public virtual Certificate LocalCertificate
        {
            get { return GetItemProperty(() => LocalCertificate); }
            set { SetItemProperty(() => LocalCertificate, value); RaisePropertyChanged(() => LocalCertificate); }
        }

        /// <summary>
        /// This property and the next two dereference LocalCertificate, so they throw
        /// NullReferenceException if it is null.
        /// </summary>
        public virtual string Password
        {
            get { return LocalCertificate.Password; }
            set { LocalCertificate.Password = value; RaisePropertyChanged(() => LocalCertificate.Password); }
        }

        public virtual string PublicKey
        {
            get { return LocalCertificate.PublicKey; }
            set { LocalCertificate.PublicKey = value; RaisePropertyChanged(() => LocalCertificate.PublicKey); }
        }

        public virtual string CertificateBase64Encoded
        {
            get { return LocalCertificate.CertificateBase64Encoded; }
            set { LocalCertificate.CertificateBase64Encoded = value; RaisePropertyChanged(() => LocalCertificate.CertificateBase64Encoded); }
        }

        /// <summary>
        /// True only when the password, certificate text and public key are all null or empty; any
        /// one value makes it false. It also needs a non-null LocalCertificate.
        /// </summary>
        public bool IsNullCert { get { return String.IsNullOrEmpty(LocalCertificate.Password) && String.IsNullOrEmpty(LocalCertificate.CertificateBase64Encoded) && String.IsNullOrEmpty(LocalCertificate.PublicKey); } }


        public ServiceProviderConfigurationViewModel(SamlSpInfo spInfo)
            : base(spInfo)
        {
        }

        /// <summary>
        /// Toggles validation and re-raises PropertyChanged for the two required fields, Name and
        /// AssertionConsumerServiceUrl.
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
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => AssertionConsumerServiceUrl);
            }
        }

        /// <summary>
        /// Always false while IsSubmitting is false, since every rule requires it.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        /// <summary>
        /// Returns the first failing message as a one-element array, or null when nothing fails; a
        /// null property name checks the name, consumer URL and certificate in that order.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(Name))
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(Name))
                {
                    return new[] { Properties.Resources.Please_enter_a_name };
                }
            }
            if (propertyName == null || propertyName == nameof(AssertionConsumerServiceUrl))
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(AssertionConsumerServiceUrl))
                {
                    return new[] { Properties.Resources.Service_Url_Cannot_be_empty };
                }
            }
            if (propertyName == null || propertyName == nameof(CertificateBase64Encoded))
            {
                // The certificate is optional: blank text passes, and only non-blank text must
                // satisfy GlobalContext.CheckBase64String.
                if (IsSubmitting && !string.IsNullOrWhiteSpace(CertificateBase64Encoded) && !GlobalContext.CheckBase64String(CertificateBase64Encoded))
                {
                    return new[] { Properties.Resources.The_value_entered_must_be_in_the_base64_format };
                }
            }
            return null;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
