namespace ExchangeAnalytics
{
    using System.Windows.Forms;

    /// <summary>
    /// Sign-in dialog: the email address and its password. An empty password gives null, so that the
    /// current Windows credentials are used.
    /// </summary>
    public class LocalUserInput : NextCancelDialog
    {
        private TextBox emailBox = new TextBox { Width = 250 };
        private TextBox passwordBox = new TextBox { Width = 250, PasswordChar = '*' };

        public LocalUserInput()
        {
            this.AddControls("Sign in to Exchange", new Label { Text = "Email", AutoSize = true }, this.emailBox,
                new Label { Text = "Password (empty: Windows credentials)", AutoSize = true }, this.passwordBox);
        }

        public string Email
        {
            get { return this.emailBox.Text; }
            set { this.emailBox.Text = value; }
        }

        public string Password
        {
            get { return this.passwordBox.Text.Length == 0 ? null : this.passwordBox.Text; }
        }
    }
}
