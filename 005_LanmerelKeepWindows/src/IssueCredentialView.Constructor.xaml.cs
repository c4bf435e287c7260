/*
 * Constructs the issue-credential window by loading its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class IssueCredentialView
    {
        public IssueCredentialView()
        {
            InitializeComponent();
        }
    }
}
