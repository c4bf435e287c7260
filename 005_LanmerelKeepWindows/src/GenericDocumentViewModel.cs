/*
 * Holds a document's typed Model as JSON in the item's Values string. Reading GenericModel
 * deserializes Values once and caches the result, or uses a new Model when Values is empty. Named
 * property writes go into the cached model and are serialized straight back into Values. When the
 * document leaves the initialized state, the cache is dropped and rebuilt from Values on the next
 * read.
 */
using DevExpress.Mvvm;
using FastMember;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
	public abstract class GenericDocumentViewModel<TInfo, Model> : DocumentViewModel<TInfo>
		where TInfo : GenericInfo, new()
		where Model : new()
	{
		public Model GenericModel
		{
			get
			{
				if (GetProperty(() => GenericModel) == null)
				{
					SetProperty(() => GenericModel, !string.IsNullOrEmpty(Values) ? JsonConvert.DeserializeObject<Model>(Values) : new Model());
				}

				return GetProperty(() => GenericModel);
			}
			set => SetProperty(() => GenericModel, value);
		}

		public string Values
		{
			get => GetItemProperty(() => Values);
			set => SetItemProperty(() => Values, value);
		}

		protected virtual TypeAccessor GenericAccessor { get; } = TypeAccessor.Create(typeof(Model));

		protected GenericDocumentViewModel(TInfo item) : base(item)
		{
		}

		protected T GetGenericProperty<T>(Expression<Func<T>> expression)
		{
			return (T)GenericAccessor[GenericModel, GetPropertyName(expression)];
		}

		protected bool SetGenericProperty<T>(Expression<Func<T>> expression, T value, Action<T, T> onChangeAction = null)
		{
			var currentValue = GetGenericProperty(expression);
			// Equal non-null values return false without serializing, so the callback and
			// notification are skipped.
			if (currentValue != null && currentValue.Equals(value))
			{
				return false;
			}

			GenericAccessor[GenericModel, GetPropertyName(expression)] = value;
			Values = JsonConvert.SerializeObject(GenericModel);

			// The callback receives the previous value before listeners are notified.
			onChangeAction?.Invoke(currentValue, value);

			RaisePropertyChanged(expression);

			return true;
		}

		public override void OnIsInitializedChanged()
		{
			base.OnIsInitializedChanged();

			if (IsInitialized == false)
			{
				// For a reference-type Model this sets null, so the getter deserializes Values
				// afresh on next access.
				GenericModel = default(Model);
			}
		}
	}
}
