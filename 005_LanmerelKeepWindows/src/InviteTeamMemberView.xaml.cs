/*
 * Dialog for inviting a team member; once the XAML loads, keyboard focus moves to the email
 * address field.
 */
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class InviteTeamMemberView : DialogWindow
    {
        public InviteTeamMemberView() :
            base()
        {
            InitializeComponent();
            EmailAddress.Focus();
        }
    }
}
