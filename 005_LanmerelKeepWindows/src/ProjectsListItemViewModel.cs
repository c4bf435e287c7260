/*
 * Wraps a generic project record as a list row. Manager names are read from the item's object
 * links, and the other fields read and write through the base class's generic property helpers,
 * each given an expression naming its own property. WorkInterval joins the four shift flags into
 * one display string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
  public class ProjectsListItemViewModel : GenericInfoViewModel<GenericInfo, ProjectModel>
  {
    public string Manager
    {
      get
      {
        // Null when no link has this relation; SingleOrDefault throws if there is more than one.
        return Item.ObjectLinks.SingleOrDefault(x => x.Relation == "Manager")?.CommonName;
      }
    }

    public string AlternateManager
    {
      get
      {
        return Item.ObjectLinks.SingleOrDefault(x => x.Relation == "AlternateManager")?.CommonName;
      }
    }

    public string PurchaseOrder
    {
      get
      {
        return GetGenericProperty(() => PurchaseOrder);
      }
      set
      {
        SetGenericProperty(() => PurchaseOrder, value);
      }
    }

    public string Location
    {
      get
      {
        return GetGenericProperty(() => Location);
      }
      set
      {
        SetGenericProperty(() => Location, value);
      }
    }

    public DateTime StartDate
    {
      get
      {
        return GetGenericProperty(() => StartDate);
      }
      set
      {
        SetGenericProperty(() => StartDate, value);
      }
    }

    public DateTime EndDate
    {
      get
      {
        return GetGenericProperty(() => EndDate);
      }
      set
      {
        SetGenericProperty(() => EndDate, value);
      }
    }

    public string WorkInterval
    {
      get
      {
        // Each set flag gives its localized label and clear flags give null, which is filtered
        // out. Morning and Weekends give "Morning, Weekends", and no flags give an empty string.
        IEnumerable<string> workIntervals = new string[] 
        {
          Morning ? Properties.Resources.Morning : null,
          Afternoon ? Properties.Resources.Afternoon : null,
          Evening ? Properties.Resources.Evening : null,
          Weekends ? Properties.Resources.Weekends : null,
        }.Where(x => x != null);

        return string.Join(", ", workIntervals);
      }
    }

    public bool Morning
    {
      get
      {
        return GetGenericProperty(() => Morning);
      }
      set
      {
        SetGenericProperty(() => Morning, value);
      }
    }

    public bool Afternoon
    {
      get
      {
        return GetGenericProperty(() => Afternoon);
      }
      set
      {
        SetGenericProperty(() => Afternoon, value);
      }
    }

    public bool Evening
    {
      get
      {
        return GetGenericProperty(() => Evening);
      }
      set
      {
        SetGenericProperty(() => Evening, value);
      }
    }

    public bool Weekends
    {
      get
      {
        return GetGenericProperty(() => Weekends);
      }
      set
      {
        SetGenericProperty(() => Weekends, value);
      }
    }


    public ProjectsListItemViewModel(GenericInfo item) : base(item)
	  {
	  }
  }
}
