/*
 * Click handlers that open or export four kinds of job reports for the object this behavior is
 * attached to. Each handler first makes sure the shared Folder is loaded, then reads the job's
 * "JobDefinition" link metadata from BSON. A Show handler then sends a ShowDocumentRequest through
 * the default Messenger. An Export handler instead passes the job, folder, report logic type and
 * metadata to GlobalContext.UnLoadedExport. Any failure ends in an error message box.
 */
using System;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
  public partial class ObjectBehavior : DevExpress.Mvvm.UI.Interactivity.Behavior<System.Windows.UIElement>
  {
    /// <summary>
    /// Routed event handler for the badge type report. Because it is async void, an exception
    /// escaping it would not reach the code that raised the event, so the try block is where errors
    /// are surfaced.
    /// </summary>
    async void ShowBadgeTypeReport(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        // Folder is shared by all handlers in the class, so only the first handler run while
        // HasFolder is false pays for the fetch, and later handlers reuse the stored folder.
        if (!(HasFolder))
        {
          Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
        }
        // SingleOrDefault throws if the job has more than one "JobDefinition" link. If it has
        // none, reading MetaDataBson on the null result throws. Either way the catch reports it.
        var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<Lanmerel.Keep.JobRunner.Jobs.BadgeTypeMetadata>();
        // The document key joins the job key with the folder key, so each job in a folder gets
        // its own key. The view model is built only when the factory runs, and it loads
        // the job together with the folder resolved above.
        Messenger.Default.Send(new Keep.Windows.ShowDocumentRequest { Key = cronjob.Key + Folder.Key, ViewModelFactory = async () => await new PropertiesPanelViewModel().Load(cronjob, Folder) });
      }
      catch (Exception ex)
      {
        // GlobalContext.HandleException turns the exception into the message text, which is shown
        // with the localized Error caption and a stop icon.
        DXMessageBox.Show(GlobalContext.HandleException(ex, null, null), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
      }
    }
    /// <summary>
    /// Same folder and metadata steps as ShowBadgeTypeReport, but the result is exported instead of
    /// shown in a document.
    /// </summary>
    async void ExportBadgeTypeReport(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        if (!(HasFolder))
        {
          Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
        }
        var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<Lanmerel.Keep.JobRunner.Jobs.BadgeTypeMetadata>();
        // The report logic type tells UnLoadedExport which report to build, and reportitem carries
        // the job's BadgeTypeMetadata settings.
        await GlobalContext.UnLoadedExport(cronjob, Folder, typeof(Reports.ReportLogic.BadgeTypeReportLogic), reportitem);
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, null, null), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
      }
    }
    async void ShowAllCardsExpiringReport(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        if (!(HasFolder))
        {
          Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
        }
        var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<Lanmerel.Keep.JobRunner.Jobs.AllCardsExpiringMetadata>();
        // Unlike the badge type handler, this key starts from Guid.Empty rather than the job key,
        // so it is built only from the folder key.
        Messenger.Default.Send(new Keep.Windows.ShowDocumentRequest { Key = Guid.Empty + Folder.Key, ViewModelFactory = async () => await new PropertiesPanelViewModel().Load(cronjob, Folder) });
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, null, null), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
      }
    }
    async void ExportAllCardsExpiringReport(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        if (!(HasFolder))
        {
          Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
        }
        var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<Lanmerel.Keep.JobRunner.Jobs.AllCardsExpiringMetadata>();
        // Exports with AllCardsExpiringReportLogic and the AllCardsExpiringMetadata read just
        // above.
        await GlobalContext.UnLoadedExport(cronjob, Folder, typeof(Reports.ReportLogic.AllCardsExpiringReportLogic), reportitem);
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, null, null), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
      }
    }
    async void ShowEventHistoryReport(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        if (!(HasFolder))
        {
          Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
        }
        var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<Lanmerel.Keep.JobRunner.Jobs.EventHistoryMetadata>();
        // Builds its key the same folder-only way as ShowAllCardsExpiringReport, and the view
        // model loads the same job and folder.
        Messenger.Default.Send(new Keep.Windows.ShowDocumentRequest { Key = Guid.Empty + Folder.Key, ViewModelFactory = async () => await new PropertiesPanelViewModel().Load(cronjob, Folder) });
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, null, null), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
      }
    }
    async void ExportEventHistoryReport(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        if (!(HasFolder))
        {
          Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
        }
        var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<Lanmerel.Keep.JobRunner.Jobs.EventHistoryMetadata>();
        // Here the logic type is EventHistoryLogic and is paired with EventHistoryMetadata.
        await GlobalContext.UnLoadedExport(cronjob, Folder, typeof(Reports.ReportLogic.EventHistoryLogic), reportitem);
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, null, null), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
      }
    }
    /// <summary>
    /// Reads the same AllCardsExpiringMetadata type as ShowAllCardsExpiringReport and sends a
    /// request with the same folder-only key.
    /// </summary>
    async void ShowCardsExpiringReport(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        if (!(HasFolder))
        {
          Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
        }
        var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<Lanmerel.Keep.JobRunner.Jobs.AllCardsExpiringMetadata>();
        Messenger.Default.Send(new Keep.Windows.ShowDocumentRequest { Key = Guid.Empty + Folder.Key, ViewModelFactory = async () => await new PropertiesPanelViewModel().Load(cronjob, Folder) });
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, null, null), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
      }
    }
  }
}
