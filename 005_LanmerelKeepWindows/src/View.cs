using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace Lanmerel.Keep.Windows {

    /// <summary>
    /// The UI model class used to decouple the underlying views from the view model or main model.
    /// This class is used in the UI to display the views and for user interaction.
    /// When submitted, the values need to be parsed into their respective variables in the main model.
    /// This class corresponds to Keep's native view
    /// </summary>
    public class View {

        /// <summary>
        /// The amount of seconds after an event to visual verify
        /// </summary>
        [Display(Name = nameof(Resources.Post_event), ResourceType = typeof(Resources))]
        public int PostEventDefault { get; set; }

        /// <summary>
        /// The amount of seconds before an event to visual verify
        /// </summary>
        [Display(Name = nameof(Resources.Pre_event), ResourceType = typeof(Resources))]
        public int PreEventDefault { get; set; }

        /// <summary>
        /// The template mode in which the verification will appear in
        /// </summary>
        [Display(Name = nameof(Resources.Template), ResourceType = typeof(Resources))]
        public TemplateType Template { get; set; }

        /// <summary>
        /// The cameras assigned to this view
        /// </summary>
        [Display(Name = nameof(Resources.Assigned_Cameras), ResourceType = typeof(Resources))]
        public ObservableCollection<string> AssignedCameraKeys { get; set; }
    }
}
