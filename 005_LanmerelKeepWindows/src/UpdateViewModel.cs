/*
 * Updates the application in place with the Squirrel UpdateManager while a modal progress window
 * is open. Initialize checks the update source, then downloads and applies any release while
 * reporting progress into UpdatePercent, and finally restarts the app. Any failure goes to
 * GlobalContext.HandleException.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Squirrel;
using System;
using System.Net.Http;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class UpdateViewModel : PanelViewModel
    {
        private UpdateView UpdateView { get; set; }

        /// <summary>
        /// Virtual so the POCO proxy notifies bindings each time the progress callback sets it.
        /// </summary>
        public virtual int UpdatePercent { get; set; }

        public static UpdateViewModel ShowDialog()
        {
            var viewModel = ViewModelSource.Create<UpdateViewModel>(() => new UpdateViewModel
            {
                UpdateView = new UpdateView()
                {
                    Owner = GlobalContext.MainView
                }
            });

            viewModel.UpdateView.DataContext = viewModel;
            viewModel.UpdateView.ShowDialog();

            return viewModel;
        }
        protected override async Task Initialize()
        {
            try
            {
                using (var mgr = new UpdateManager("https://updates.example/app"))
                {
                    await mgr.CheckForUpdate();
                    await mgr.UpdateApp(i =>
                    {
                        UpdatePercent = i;
                    });
                }

                // Runs after the manager is disposed and is reached only when the check and update
                // both finish without throwing.
                UpdateManager.RestartApp();
            }
            catch(Exception e)
            {
                GlobalContext.HandleException(e, "UpdateViewModel", "Initialize");
            }
        }
    }
}
