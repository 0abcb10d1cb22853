using CefSharp;

namespace AldeRex.PluginStuff
{
    internal class BrowserMenuHandler : IContextMenuHandler
    {
        /// <summary>
        /// The browser's own menu stays empty, so the page's ContextMenu from setupBrowser is shown.
        /// </summary>
        public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }
    }
}
