/*
 * Modal dialog for choosing a playback day and time range. ShowDialog takes the day from the date
 * part of start, sets the result to Cancel in advance, and shows a window owned by the video
 * player view. Ok rebuilds Start and End on the chosen day.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System;
using System.Windows;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public enum PromptButtons
    {
        Ok,
        Cancel,
        Yes,
        No,
    }
    public class PlaybackSettingsViewModel : PanelViewModel
    {
        private PlaybackSettingsView PlaybackSettingsView { get; set; }
        public virtual DateTime Day { get; set; }
        public virtual DateTime Start { get; set; }
        public virtual DateTime End { get; set; }
        /// <summary>
        /// Lets the caller tell OK from Cancel once ShowDialog returns; any other way of closing
        /// leaves Cancel.
        /// </summary>
        public PromptButtons ButtonResult { get; set; }
    
        public static PlaybackSettingsViewModel ShowDialog(DateTime start, DateTime end)
        {
            var viewModel = ViewModelSource.Create<PlaybackSettingsViewModel>(() => new PlaybackSettingsViewModel());
            viewModel.Day = new DateTime(start.Year, start.Month, start.Day);
            viewModel.Start = start;
            viewModel.End = end;
            viewModel.ButtonResult = PromptButtons.Cancel;
            viewModel.PlaybackSettingsView = new PlaybackSettingsView { Owner = GlobalContext.VideoPlayer.VideoPlayerView };
            viewModel.PlaybackSettingsView.DataContext = viewModel;
            viewModel.PlaybackSettingsView.ShowDialog();
            return viewModel;
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public void Ok()
        {
            ButtonResult = PromptButtons.Ok;
            // An end time earlier than the start time means the range crosses midnight, so End
            // moves to the next day. For Start 22:00 and End 02:00 on day D, the result is D 22:00
            // to D+1 02:00; equal times give an offset of 0.
            int dayOffset = End.TimeOfDay < Start.TimeOfDay ? 1 : 0;

            // Only hour, minute and second are carried over, so sub-second parts are dropped.
            Start = new DateTime(Day.Year, Day.Month, Day.Day, Start.Hour, Start.Minute, Start.Second);
            End = new DateTime(Day.AddDays(dayOffset).Year, Day.AddDays(dayOffset).Month, Day.AddDays(dayOffset).Day, End.Hour, End.Minute, End.Second);
            PlaybackSettingsView.Close();
        }

        public void Cancel()
        {
            // Resets the result so the caller reads Cancel even after an earlier Ok.
            ButtonResult = PromptButtons.Cancel;
            PlaybackSettingsView.Close();
        }
    }
}
