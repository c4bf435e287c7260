/*
 * Dialog window that, while IsProgress is set, asks the user to confirm closing and raises
 * SuspendTimeout before the prompt.
 */
using System;
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows;

public partial class DownloadProgressView : DialogWindow
{
    public event EventHandler? SuspendTimeout;
    public bool IsProgress { get; set; }
    public bool IsClosing { get; set; }

    public DownloadProgressView()
    {
        InitializeComponent();
    }

    private void ClosingDialog(object? sender, CancelEventArgs e)
    {
        // Setting IsClosing beforehand lets the window close without the prompt.
        if (IsProgress && !IsClosing)
        {
            SuspendTimeout?.Invoke(this, new EventArgs());
            // Answering No cancels the close; Yes lets it proceed.
            e.Cancel = DXMessageBox.Show(Properties.Resources.Sending_the_Osdp_commands,
                    Properties.Resources.Preperaing_to_Close, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) ==
                MessageBoxResult.No;
        }
    }
}
