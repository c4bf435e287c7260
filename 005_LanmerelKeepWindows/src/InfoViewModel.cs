/*
 * Wraps a server model object so that bindings can read and write its properties. Item property
 * access goes through a FastMember TypeAccessor keyed by the property name taken from the lambda,
 * so each wrapper property must have the same name as the model property it exposes. Read-only
 * helpers derive a type label, an icon, a tag list and a folder name from the item.
 */
using DevExpress.Mvvm;
using FastMember;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
  public class InfoViewModel<TInfo> : ViewModel, IInfoViewModel where TInfo : BaseInfo
  {
    private TypeAccessor Accessor { get; } = TypeAccessor.Create(typeof(TInfo));

    public InfoViewModel(TInfo item)
    {
      Item = item;
    }

    public TInfo Item { get; set; }

    protected T GetItemProperty<T>(Expression<Func<T>> expression)
    {
      return (T)Accessor[Item, BindableBase.GetPropertyName(expression)];
    }

    /// <summary>
    /// Returns false, with no write and no notification, when the value equals the current one.
    /// Otherwise it writes the value, runs onChangeAction(old, new) and raises PropertyChanged.
    /// </summary>
    protected bool SetItemProperty<T>(Expression<Func<T>> expression, T value, Action<T, T> onChangeAction = null)
    {
      var oldValue = GetItemProperty(expression);
      if (Equals(oldValue, value))
        return false;
      Accessor[Item, BindableBase.GetPropertyName(expression)] = value;
      if (onChangeAction != null)
        onChangeAction(oldValue, value);
      RaisePropertyChanged(expression);
      return true;
    }

    public bool IsUnlocked
    {
      get { return GetProperty(() => IsUnlocked); }
      set { SetProperty(() => IsUnlocked, value); }

    }

    public string Key
    {
      get { return GetItemProperty(() => Key); }
      set { 
          // PreviousKey is captured before the equality check, so assigning the same key still
          // overwrites PreviousKey with the current key.
          PreviousKey = GetItemProperty(() => Key); 
          SetItemProperty(() => Key, value, null); 
      }
    }

    public string PreviousKey { get; set; }

    public string CommonName
    {
      get { return GetItemProperty(() => CommonName); }
      set { SetItemProperty(() => CommonName, value); }
    }

    public string Tags
    {
      // Joins the tags with a comma and a space, so ["a", "b"] becomes "a, b".
      get { return string.Join(", ", Item.Tags); }
    }

    public ImageSource Image
    {
      get
      {
        return GlobalContext.GetImageForType(Item);
      }
    }

    public string Type
    {
      get
      {
        // A GenericInfo is labelled from its TypeName, with one name mapped to a fixed label.
        // Other items use the class name with every "Info" removed, so KoneCabinAccessInfo becomes
        // "KoneCabinAccess" before spacing.
        if (Item is GenericInfo genericInfo)
        {
          if (genericInfo.TypeName == "ZenitelNodeInfo")
          {
            return "Zenitel Exchange";
          }

          return GlobalContext.AddSpacesToSentence(genericInfo.TypeName, true);
        }

        if (Item is InputScannerInfo)
        {
          return Properties.Resources.EOL_Table;
        }

        return GlobalContext.AddSpacesToSentence(Item.GetType().Name.Replace("Info", string.Empty), true);
      }
    }

    public string FolderCommonName
    {
      get
      {
        // Returns null when no folder matches the key. SingleOrDefault throws if two folders share
        // the key.
        return GlobalContext.Folders.SingleOrDefault(x => x.Key == Item.InFolderKey)?.CommonName;
      }
    }
  }
}
