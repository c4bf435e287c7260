/*
 * Generic view-model base that wraps a TInfo model object and exposes its common BaseInfo members
 * as bindable properties. Each property reads and writes the member of Item with the same name
 * through a FastMember TypeAccessor, taking the name from the property lambda. PropertyChanged is
 * raised only when a write goes through. The getters return null when Item is not a BaseInfo.
 */
using DevExpress.Mvvm;
using FastMember;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    public class BaseViewModel<TInfo> : ViewModel, IInfoViewModel where TInfo : class, new()
    {
        #region Properties

        /// <summary>
        /// Example: with Key "A", setting "B" records PreviousKey "A", and a later "C" leaves it at
        /// "A". If the recorded key was null, the next set records again.
        /// </summary>
        public virtual string Key
        {
            get
            {
                if (!(Item is BaseInfo))
                    return null;

                return GetItemProperty(() => Key);
            }
            set
            {
                if (PreviousKey == null)
                {
                    PreviousKey = GetItemProperty(() => Key);
                }
                SetItemProperty(() => Key, value);
            }
        }

        public virtual string PreviousKey { get; set; }

        public virtual string CommonName
        {
            get
            {
                if (!(Item is BaseInfo))
                    return null;

                return GetItemProperty(() => CommonName);
            }
            set
            {
                SetItemProperty(() => CommonName, value);
            }
        }

        public string Href
        {
            get
            {
                if (!(Item is BaseInfo))
                    return null;

                return GetItemProperty(() => Href);
            }
            set
            {
                SetItemProperty(() => Href, value);
            }
        }

        public string InFolderHref
        {
            get
            {
                if (!(Item is BaseInfo))
                    return null;

                return GetItemProperty(() => InFolderHref);
            }
            set
            {
                SetItemProperty(() => InFolderHref, value);
            }
        }

        public virtual string InFolderKey
        {
            get
            {
                if (!(Item is BaseInfo))
                    return null;

                return GetItemProperty(() => InFolderKey);
            }
            set
            {
                SetItemProperty(() => InFolderKey, value);
            }
        }

        public List<Link> Links
        {
            get
            {
                if (!(Item is BaseInfo))
                    return null;

                return GetItemProperty(() => Links);
            }
            set
            {
                SetItemProperty(() => Links, value);
            }
        }

        public virtual TInfo Item { get; set; }

        public ImageSource Icon
        {
            get
            {
                if (!(Item is BaseInfo))
                    return null;

                return GlobalContext.GetImageForType(Item as BaseInfo);
            }
        }

        #endregion Properties

        /// <summary>
        /// Reads and writes TInfo members by name at run time. TInfo needs a member named exactly
        /// like each wrapper property used with it, of a type castable to that property's type.
        /// </summary>
        private TypeAccessor Accessor { get; } = TypeAccessor.Create(typeof(TInfo));

        #region Constructors

        public BaseViewModel() => Item = new TInfo();

        /// <summary>
        /// A null item is replaced by a new TInfo, so Item is non-null after either constructor.
        /// </summary>
        public BaseViewModel(TInfo item) => Item = item ?? new TInfo();

        #endregion Constructors

        #region Methods

        /// <summary>
        /// GetPropertyName turns () =&gt; Key into "Key", and that name indexes Item's member
        /// through Accessor.
        /// </summary>
        protected T GetItemProperty<T>(Expression<Func<T>> expression)
        {
            return (T)Accessor[Item, BindableBase.GetPropertyName(expression)];
        }

        protected bool SetItemProperty<T>(Expression<Func<T>> expression, T value, Action<T, T> onChangeAction = null)
        {
            var oldValue = GetItemProperty(expression);
            // An unchanged non-null value returns false, with no write and no notice. A null old
            // value always takes the write path, so setting null over null still raises
            // PropertyChanged.
            if (oldValue != null && oldValue.Equals(value))
                return false;

            Accessor[Item, BindableBase.GetPropertyName(expression)] = value;

            // The callback gets the old and new values after the write and before the notice.
            if (onChangeAction != null)
                onChangeAction(oldValue, value);
            RaisePropertyChanged(expression);
            return true;
        }

        #endregion Methods
    }
}
