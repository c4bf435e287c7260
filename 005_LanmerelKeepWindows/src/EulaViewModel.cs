/*
 * Shows a license agreement in a modal window and records whether the user accepted it. ShowDialog
 * stores which of two agreement variants to use, then blocks on the window. The view's Loaded hook
 * fills in the title, the icons and the rich-edit document for that variant. Ok and Cancel set
 * Accepted and close the window, so Accepted holds the answer once ShowDialog returns.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm.POCO;
using DevExpress.XtraRichEdit;

namespace Lanmerel.Keep.Windows
{
    public class EulaViewModel : ViewModel
    {
        private EulaView EulaView { get; set; }
        /// <summary>
        /// Selects one of the two agreement variants. ShowDialog sets it before the window opens,
        /// so Loaded already sees the right value.
        /// </summary>
        private bool IsKeep { get; set; }

        /// <summary>
        /// Designer properties.
        /// </summary>
        public virtual string Title { get; set; }
        public virtual string Description { get; set; }
        public virtual System.Windows.Media.ImageSource ImageSource { get; set; }
        public virtual System.Windows.Media.ImageSource Icon { get; set; }
        public virtual bool IsChecked { get; set; }
        /// <summary>
        /// Not virtual, so the POCO proxy raises no change notification for it. It stays false
        /// unless Ok runs.
        /// </summary>
        public bool Accepted { get; set; }

        public static EulaViewModel ShowDialog(bool isKeep)
        {
            var vm = ViewModelSource.Create(() => new EulaViewModel());

            vm.IsKeep = isKeep;
            vm.EulaView = new EulaView { Owner = (Window)GlobalContext.MainView, DataContext = vm };
            vm.EulaView.ShowDialog();

            return vm;
        }

        public void Ok()
        {
            Accepted = true;
            EulaView.Close();
        }

        public void Cancel()
        {
            Accepted = false;
            EulaView.Close();
        }

        /// <summary>
        /// The view must pass in its rich-edit control. If picking the resources or loading the
        /// document fails, the error is shown in a message box and the window closes with Accepted
        /// false.
        /// </summary>
        public void Loaded(DevExpress.Xpf.RichEdit.RichEditControl richEdit)
        {
            try
            {
                Title = IsKeep ? Properties.Resources.Keep_End_User_License_Agreement : Properties.Resources.AccessXpert_End_User_License_Agreement;
                Description = IsKeep ? Properties.Resources.Keep_End_User_License_Agreement : Properties.Resources.AccessXpert_End_User_License_Agreement;
                var uri = IsKeep ? new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Data/EULA/Lanmerel_ACaaS_Hosted_Services_Agreement.mht") : new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Data/EULA/Lanmerel_Zallanex_Electric_ACaaS_Hosted_Services_Agreement.mht");
                Icon = IsKeep ? new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/keep.png")) : new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/ax.ico"));
                ImageSource = IsKeep ? new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/keep_small.png")) : new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/ax_small.png"));

                // The null-conditional operator turns a missing resource into a null stream, which
                // the check below turns into the not-found error.
                using (var stream = Application.GetResourceStream(uri)?.Stream)
                {
                    if (stream == null)
                    {
                        throw new Exception(Properties.Resources.End_User_License_Agreement_Could_Not_Be_Found);
                    }
                    // Rewinds to the start before the MHT document is loaded.
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    richEdit.LoadDocument(stream, DocumentFormat.Mht);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message, Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                Accepted = false;
                EulaView.Close();
            }
        }
    }
}
