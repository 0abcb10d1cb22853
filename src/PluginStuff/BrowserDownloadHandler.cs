/*
 * Sends each download to the temp folder under its suggested name without a save dialog, and when
 * an update reports it complete, passes the saved file's full path to the page's loadFamily.
 */
using System.IO;
using CefSharp;
using AldeRex.Forms;

namespace AldeRex.PluginStuff
{
    internal class BrowserDownloadHandler : IDownloadHandler
    {
        private MainPage m_page;

        public BrowserDownloadHandler(MainPage page)
        {
            m_page = page;
        }

        /// <summary>
        /// A family is saved to the temp folder without a dialog. RevitLoadFamilyEvent deletes it
        /// once loaded.
        /// </summary>
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            callback.Continue(Path.Combine(Path.GetTempPath(), downloadItem.SuggestedFileName), false);
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            // Updates also arrive while the file is still being written, so waiting for completion
            // keeps loadFamily from reading a partial file.
            if (downloadItem.IsComplete)
            {
                m_page.loadFamily(downloadItem.FullPath);
            }
        }
    }
}
