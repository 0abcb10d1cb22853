using CefSharp;
using CefSharp.Wpf;

namespace AldeRex.PluginStuff
{
    internal class BrowserRequestHandler : IRequestHandler
    {
        /// <summary>
        /// Asks for proxy credentials in a ProxyDialog. A cancelled dialog leaves LoginCredentials
        /// null, and returning false then cancels the request.
        /// </summary>
        public bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            if (!isProxy)
                return false;
            // The browser asks on its own thread, but the dialog must open on the page's thread.
            ProxyDialog.Credentials credentials = ((ChromiumWebBrowser)chromiumWebBrowser).Dispatcher.Invoke(() =>
            {
                ProxyDialog dialog = new ProxyDialog();
                dialog.ShowDialog();
                return dialog.LoginCredentials;
            });
            if (credentials == null)
                return false;
            callback.Continue(credentials.UserName, credentials.Password);
            return true;
        }
    }
}
