using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Bars;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The part of ObjectBehavior the other pieces share: the object it acts on, the folder that object is in, and the
    /// popup menu of commands for that object.
    /// </summary>
    public partial class ObjectBehavior : Behavior<UIElement>
    {
        public object Object { get; set; }

        public FolderInfo Folder { get; set; }

        public object Parameter { get; set; }

        public bool SpecialSupported { get; set; }

        public bool HasFolder => Folder != null;

        public ObjectBehavior CurrentObject => this;

        public PopupMenu PopupMenu { get; } = new PopupMenu();

        /// <summary>
        /// Fills PopupMenu with the commands this behavior has for the type of Object.
        /// </summary>
        public void LoadObjectBehavior()
        {
            PopupMenu.Items.Clear();

            switch (Object)
            {
                case DorveviaReaderInfo reader:
                    AddItem(Resources.Pulse, () => Pulse_DorveviaReaderInfo(reader));
                    AddItem(Resources.Unlock, () => Unlock_DorveviaReaderInfo(reader));
                    AddItem(Resources.Lock_Down, () => LockDown_DorveviaReaderInfo(reader));
                    AddItem(Resources.Reset, () => Reset_DorveviaReaderInfo(reader));
                    AddItem(Resources.Mask_Door_Forced_Open, () => Mask_Door_Forced_Open_DorveviaReaderInfo(reader));
                    AddItem(Resources.Mask_Door_Held_Open, () => Mask_Door_Held_Open_DorveviaReaderInfo(reader));
                    AddItem(Resources.Unmask_Door_Forced_Open, () => UnMask_Door_Forced_Open_DorveviaReaderInfo(reader));
                    AddItem(Resources.Unmask_Door_Held_Open, () => UnMask_Door_Held_Open_DorveviaReaderInfo(reader));
                    break;
                case iStarReaderInfo reader:
                    AddItem(Resources.Pulse, () => Pulse_iStarReader(reader));
                    AddItem(Resources.Unlock, () => Unlock_iStarReader(reader));
                    AddItem(Resources.Lock_Down, () => LockDown_iStarReader(reader));
                    AddItem(Resources.Reset, () => Reset_iStarReader(reader));
                    break;
                case IsonasRCInfo reader:
                    AddItem(Resources.Pulse, () => Pulse_IsonasRCInfo(reader));
                    break;
            }
        }

        private void AddItem(string content, Func<Task> command)
        {
            var item = new BarButtonItem { Content = content };
            item.ItemClick += async (sender, e) => await command();
            PopupMenu.Items.Add(item);
        }
    }
}
