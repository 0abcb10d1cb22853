/*
 * Runs at Revit startup to add a push button that invokes ShowDockableWindow, and to register a
 * dockable pane hosting a single MainPage. The page is created before any document is open, so it
 * gets its UIApplication later. The first view activation hands over the event sender, and later
 * activations leave the page's uiapp unchanged.
 */
using Autodesk.Revit.UI;
using AldeRex.Forms;
using System;
using System.Windows.Media.Imaging;

namespace AldeRex
{
    public class Ribbon : IExternalApplication
    {
        // Define a reference to the MainPage instance
        public MainPage m_MyMainPage;

        public Result OnStartup(UIControlledApplication application)
        {

            // Reuses an existing panel of that name, so the button is added to it instead of
            // creating a duplicate panel.
            RibbonPanel ribbonPanel = application.GetRibbonPanels().Find(p => p.Name == "ValdeFen");
            if (ribbonPanel == null)
            {
                ribbonPanel = application.CreateRibbonPanel("ValdeFen");
            }
            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The class-name string must match ShowDockableWindow's full name, since Revit loads
            // the command by reflection from this assembly path.
            PushButtonData showDockableWindow =new PushButtonData("Show DockableWindow", "ValdeFen", assemblyPath, "AldeRex.ShowDockableWindow");
            showDockableWindow.LargeImage = GetImage(AldeRex.Properties.Resources.ValdeFen2.GetHbitmap());
            showDockableWindow.Image = GetImage(AldeRex.Properties.Resources.ValdeFenSmall2.GetHbitmap());
            ribbonPanel.AddItem(showDockableWindow);


            DockablePaneProviderData data = new DockablePaneProviderData();
            MainPage mainPage = new MainPage();
            m_MyMainPage = mainPage;
            data.FrameworkElement = mainPage;
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Bottom;
            // This id must equal the one in ShowDockableWindow, which looks the pane up by it.
            DockablePaneId dpid = new DockablePaneId(new Guid("D7C963CE-B7CA-426A-8D51-6E8254D21157"));
            application.RegisterDockablePane(dpid,"ValdeFen", mainPage);

            application.ViewActivated += Application_ViewActivated;
            return Result.Succeeded;
        }

        private void Application_ViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
        {
            if(m_MyMainPage.uiapp == null)
            {
                Autodesk.Revit.UI.UIApplication UiApp = sender as Autodesk.Revit.UI.UIApplication;
                m_MyMainPage.uiapp = UiApp;
            }
        }

        public Result OnShutdown(UIControlledApplication a)
        {
            return Result.Succeeded;
        }

        // Get the image

        private BitmapSource GetImage(IntPtr bm)
        {
            // Copies the GDI bitmap handle into a WPF BitmapSource, the image type ribbon buttons
            // take.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                bm, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
