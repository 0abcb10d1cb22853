/*
 * Modal WPF dialog that collects a proxy user name and password. OK copies both text boxes into a
 * new Credentials object and closes with DialogResult true; Cancel closes with false. Callers read
 * LoginCredentials after the dialog closes.
 */
using System.Windows;

namespace AldeRex
{
    public partial class ProxyDialog : Window
    {
        public class Credentials
        {
            private string username;
            private string password;

            public string UserName
            {
                get { return (username); }
                set { username = value; }
            }
            public string Password
            {
                get { return (password); }
                set { password = value; }
            }
        }

        /// <summary>
        /// Stays null unless OK was clicked, so callers must check for null after Cancel.
        /// </summary>
        private ProxyDialog.Credentials m_Credentials = null;

        public ProxyDialog()
        {
            InitializeComponent();
        }

        public void okButtonClick(object sender, RoutedEventArgs e)
        {
            ProxyDialog.Credentials credentials = new ProxyDialog.Credentials();
            credentials.UserName = userNameBox.Text;
            credentials.Password = passwordBox.Password;

            this.m_Credentials = credentials;
            this.DialogResult = true;
            this.Close();
        }

        public void cancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Returns the same object stored by the last OK click.
        /// </summary>
        public ProxyDialog.Credentials LoginCredentials
        {
            get { return this.m_Credentials; }
        }
    }
}
