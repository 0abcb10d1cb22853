// Stand-in for CefSharp, the embedded Chromium browser: the types and members that the add-in calls.
// It renders nothing, loads no page and calls none of the handlers it is given.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// This always returns true and ignores the settings; in CefSharp, Initialize returns false
        /// when CEF can't start, and it may run only once per process, even after Shutdown.
        /// </summary>
        public static bool Initialize(CefSettings settings) { return IsInitialized = true; }
        public static void Shutdown() { IsInitialized = false; }
    }

    public class CefSettings
    {
        public string BrowserSubprocessPath { get; set; }
        public string CachePath { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public class BindingOptions
    {
        public bool CamelCaseJavascriptNames { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs { }

    public class DownloadItem
    {
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
        public bool IsComplete { get; set; }
    }

    public interface IWebBrowser { }
    public interface IBrowser { }
    public interface IFrame { }
    public interface IContextMenuParams { }
    public interface IDownloadItemCallback { }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IAuthCallback
    {
        void Continue(string username, string password);
    }

    public interface IBeforeDownloadCallback
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IRequestHandler
    {
        bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
    }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public string Address { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public void RegisterAsyncJsObject(string name, object objectToBind, BindingOptions options) { }
        /// <summary>
        /// This only records the address. In CefSharp, Load navigates the main frame and raises
        /// LoadingStateChanged, which nothing here raises.
        /// </summary>
        public void Load(string url) { Address = url; }
        public void Back() { }
        public void Forward() { }
        public void Reload(bool ignoreCache) { }
        public void ShowDevTools() { }
        public void SetZoomLevel(double zoomLevel) { }
    }
}
