/*
 * Hosts a Chromium browser inside a Revit dockable pane and points it at a catalogue URL read from
 * a config file. Page script reaches Revit through the SimpleLocalServer object registered as
 * "bimPlugin". That object calls back into this page for plugin context and for a JSON search
 * query built from the categories and parameters of the current selection. Work that must run in
 * Revit's API context is deferred. Imports wait in m_pendingImport until the Idling handler picks
 * them up, and parameter writes and family loads go through ExternalEvent handlers that are filled
 * in first and then raised. The uiapp setter must run before queries or imports, because it builds
 * the IFC category map, hooks Idling and application closing, and starts the server.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AldeRex.PluginStuff;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using static AldeRex.SimpleLocalServer;

namespace AldeRex.Forms
{
    public partial class MainPage : Page, IDockablePaneProvider, IValdeFenApp
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Docking values filled in by SetInitialDockingParameters. The margins default to 1 and
        /// the position defaults to Bottom until that call.
        /// </summary>
        private Guid m_targetGuid;
        private UIApplication m_uiapp;
        private DockPosition m_position = DockPosition.Bottom;

        private int m_left = 1;

        private int m_right = 1;

        private int m_top = 1;

        private int m_bottom = 1;


        ChromiumWebBrowser m_Browser;
        private ExternalEvent m_paramEvent;
        private ExternalEvent m_loadFamilyEvent;
        /// <summary>
        /// Maps a Revit category name to the value sent as a product category. Both the query
        /// builder and the importer read it; it stays null until uiapp is set.
        /// </summary>
        private Dictionary<string, string> m_ifcTypes;

        /// <summary>
        /// Each handler object is paired with the ExternalEvent created from it. Callers set fields
        /// on the handler before Raise, because the handler only runs later in Revit's API context.
        /// </summary>
        private RevitParameterEvent m_revEvent;
        private RevitLoadFamilyEvent m_revLoadFamilyEvent;
        private SimpleLocalServer m_server;


        private string m_url;

        /// <summary>
        /// The order matters. CEF must be initialized before the browser control is created, and
        /// initBrowser creates m_server, which the origin assignment at the end writes to.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            initSettings();
            Dictionary<string, string> config = initConfig();
            initBrowser();
            setupBrowser();

            m_revEvent = new RevitParameterEvent();
            m_paramEvent = ExternalEvent.Create(m_revEvent);
            m_revLoadFamilyEvent = new RevitLoadFamilyEvent();
            m_loadFamilyEvent = ExternalEvent.Create(m_revLoadFamilyEvent);
            // If the config has no "#url" key, m_url stays null, the browser gets no address and
            // no origin is set.
            config.TryGetValue("#url", out m_url);
            m_Browser.Address = m_url;
            // Browser requests to the local server are answered only for the catalogue's origin.
            if (Uri.TryCreate(m_url, UriKind.Absolute, out Uri catalogue))
                m_server.origin = catalogue.GetLeftPart(UriPartial.Authority);

        }

        /// <summary>
        /// gets a GUID string of the assembly
        /// </summary>
        public static String getAssemblyGuidString(Assembly assembly)
        {
            // Returns an empty string when the assembly has no GuidAttribute. Otherwise it returns
            // the first attribute's value.
            object[] o = assembly.GetCustomAttributes(typeof(GuidAttribute), false);
            if (o.Length == 0) return String.Empty;
            return ((GuidAttribute)o[0]).Value;
        }

        public UIApplication uiapp
        {
            get { return m_uiapp; }
            // Setting this more than once subscribes Idling and ApplicationClosing again and calls
            // start again, so it is meant to be assigned a single time.
            set
            {
                m_uiapp = value;
                m_ifcTypes = Utils.ParseIFCTypes(m_uiapp.Application);
                m_uiapp.Idling += IdleImport;
                m_uiapp.ApplicationClosing += ShutdownCEF;
                m_server.start();
            }
        }

        /// <summary>
        /// Reads the config as alternating key and value lines. For example, a five-line file
        /// yields two pairs and the odd last line is ignored. A repeated key makes Dictionary.Add
        /// throw, and a missing file throws from ReadAllLines.
        /// </summary>
        public Dictionary<string, string> initConfig()
        {
            Dictionary<string, string> retValue = new Dictionary<string, string>();

            string[] data = File.ReadAllLines(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Resources\\ValdeFen.cfg");
         
            for (int i = 0; i < data.Length - 1; i = i + 2)
            {
                retValue.Add(data[i], data[i + 1]);
            }

            return retValue;
        }

        public void initSettings()
        {
            // Settings only take effect on the first call in the process. Because of the
            // IsInitialized check, any later page instance reuses the existing CEF setup and its
            // settings are discarded.
            CefSettings settings = new CefSettings();
            settings.BrowserSubprocessPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CefSharp.BrowserSubprocess.exe");
            // Requests to the listed local and named hosts skip the proxy, while other traffic
            // uses the auto-detected proxy.
            settings.CefCommandLineArgs.Add("proxy-bypass-list", "127.*;192.168.*;10.10.*,203.0.113.*; *localhost; google.de");
            settings.CefCommandLineArgs.Add("AutoDetectProxySettings", "1");
            settings.CefCommandLineArgs.Add("disable-gpu", "1");
            settings.CefCommandLineArgs.Add("persist_session_cookies", "1");
            // The cache and persisted session cookies live under the user's AppData, so a login
            // survives Revit restarts.
            settings.CachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "valdefen", "cache");

            settings.IgnoreCertificateErrors = false;
            // The WPF ChromiumWebBrowser renders offscreen, which needs windowless rendering
            // enabled.
            settings.WindowlessRenderingEnabled = true;
            
            if (!Cef.IsInitialized)
            {
                Cef.Initialize(settings);
            }
        }

        public void initBrowser()
        {
            m_Browser = new ChromiumWebBrowser();
            
            m_Browser.RequestHandler = new BrowserRequestHandler();
            m_Browser.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            m_Browser.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            m_Browser.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            m_Browser.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            m_Browser.ClipToBounds = true;
            m_Browser.SnapsToDevicePixels = true;
            m_Browser.UseLayoutRounding = true;

            var options = new BindingOptions();
            // With camel-casing off, page script calls the server's methods by their exact C#
            // names.
            options.CamelCaseJavascriptNames = false;
            m_server = new SimpleLocalServer(this);
            // The server is bound before the first page load, so the object already exists when
            // the catalogue's scripts run.
            m_Browser.RegisterAsyncJsObject("bimPlugin", m_server, options);
            m_Browser.LoadingStateChanged += WebBrowserOnLoadingStateChanged;

            this.BGrid.Children.Add(m_Browser);
        }

        public void setupBrowser()
        {
            this.m_Browser.ContextMenu = new System.Windows.Controls.ContextMenu();
            MenuItem devTools = new MenuItem();
            devTools.Header = "Show Developer Tools";
            devTools.Click += showDevTools;
            this.m_Browser.ContextMenu.Items.Add(devTools);
            MenuItem minBrowser = new MenuItem();
            minBrowser.Header = "Minimize Window";
            minBrowser.Click += showWindow;
            this.m_Browser.ContextMenu.Items.Add(minBrowser);
            m_Browser.MenuHandler = new BrowserMenuHandler();
            m_Browser.DownloadHandler = new BrowserDownloadHandler(this);
          

        }

        /// <summary>
        /// LoadingStateChanged fires at each start and end of a navigation. The zoom is set again
        /// each time the control is loaded, so every newly loaded page gets the same zoom.
        /// </summary>
        private void WebBrowserOnLoadingStateChanged(object sender,
       LoadingStateChangedEventArgs loadingStateChangedEventArgs)
        {
            if (m_Browser.IsLoaded)
            {
                m_Browser.SetZoomLevel(7);
                
            }
        }


        public void showDevTools(object sender, RoutedEventArgs e)
        {
            m_Browser.ShowDevTools();
        }

        /// <summary>
        /// Shrinks the page to 50 units wide. The pane itself is looked up by its fixed id, but
        /// only this page's width is changed.
        /// </summary>
        public void showWindow(object sender, RoutedEventArgs e)
        {
            Guid mainPageId = new Guid("{D7C963CE-B7CA-426A-8D51-6E8254D21157}");
            DockablePaneId dpId = new DockablePaneId(mainPageId);
            DockablePane dockPane = m_uiapp.GetDockablePane(dpId);
            this.MinWidth = 50;
            this.Width = this.MinWidth;
        }



        /// <summary>
        /// Divides the page size by the device scale from the composition target. For example, at
        /// 150% scaling (M11 = 1.5) a width of 600 gives GridMain a width of 400.
        /// </summary>
        public void sizeChanged(object sender, SizeChangedEventArgs e)
        {
            var matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            var dpiScaleX = matrix.M11;
            var dpiScaleY = matrix.M22;
            GridMain.Width = this.Width / dpiScaleX;
            GridMain.Height = this.Height / dpiScaleY;
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            // The pane always starts docked on the right. The values stored by
            // SetInitialDockingParameters are not read here.
            data.FrameworkElement = this;

            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Right;
        }
        public void SetInitialDockingParameters(int left, int right, int top, int bottom, DockPosition position, Guid targetGuid)
        {
            m_position = position;

            m_left = left;

            m_right = right;

            m_top = top;

            m_bottom = bottom;

            m_targetGuid = targetGuid;
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            m_Browser.Back();
        }

        private void forward_Click(object sender, RoutedEventArgs e)
        {
            m_Browser.Forward();
        }

        private void refresh_Click(object sender, RoutedEventArgs e)
        {
            m_Browser.Reload(true);
        }

        public void updateViewport(string url)
        {
            m_Browser.Load(url);
        }

        /// <summary>
        /// Builds the "source" block shared by plugin data and search queries. Without a
        /// UIApplication only PluginVersion and Software are filled, and Data stays null.
        /// </summary>
        private Context createContext()
        {
            Context context = new Context();
            Sourcecontent content = new Sourcecontent();
            content.PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            content.Software = "Revit";
            if (m_uiapp != null)
            {
                content.Version = m_uiapp.Application.VersionName;
                content.language = m_uiapp.Application.Language.ToString();

                Data data = new Data();
                // Only the number of selected elements is sent, not their IDs.
                // With no document open, nothing is selected.
                data.currentSelection = m_uiapp.ActiveUIDocument?.Selection.GetElementIds().Count ?? 0;

                content.Data = data;
            }
            

            context.source = content;
            return context;
        }

        public string getPluginData()
        {
            return JsonConvert.SerializeObject(createContext());
        }

        


        /// <summary>
        /// Returns a JSON search context for the current selection, or "" when there is no
        /// document, nothing is selected, or family instances from different categories are
        /// selected. For each element it gathers both its own parameters and its type parameters,
        /// and it merges values that share a parameter name into a single property filter.
        /// </summary>
        public string getQueryData()
        {
            // With no document open there is nothing to search for.
            if (m_uiapp.ActiveUIDocument == null)
                return "";

            Document doc = m_uiapp.ActiveUIDocument.Document;
            ICollection<ElementId> selectedIds = m_uiapp.ActiveUIDocument.Selection.GetElementIds();

            bool invalid_selection = checkCategories(doc, selectedIds);

            // invalid_selection is true only when checkCategories finds two family instances
            // mapped to different values.
            if (!invalid_selection && 0 < selectedIds.Count)
            {
                SearchContext searchContext = new SearchContext();
                searchContext.context = createContext();
                ProjectLocation projectLocation = doc.ActiveProjectLocation;
                string projectPositionLongitude = Convert.ToString(projectLocation.SiteLocation.Longitude);
                string projectPositionLatitude = Convert.ToString(projectLocation.SiteLocation.Latitude);
                string projectName = projectLocation.SiteLocation.PlaceName;
                searchContext.context.source.Project = new Project();
                // Can raise the parameter event as a side effect when the project has no stored id
                // yet; see addProjectUUID.
                searchContext.context.source.Project.Id = addProjectUUID();

                searchContext.context.source.Project.Name = doc.Title;
                searchContext.context.source.Project.language = searchContext.context.source.language;
                searchContext.context.source.Data.uuids = new List<string>();
                searchContext.property_filters = new List<Property_Filters>();

                // Holds one "product_categories" filter that is shared by all elements. Each
                // element's mapped category is added to it once, so three doors and a window give
                // two values.
                Basic_Filters basic_Filter = new Basic_Filters();
                searchContext.basic_filters = new List<Basic_Filters>();
                basic_Filter.name = "product_categories";

                foreach (ElementId ElID in selectedIds)
                {
                    Element element = doc.GetElement(ElID);

                    if (null != element)
                    {
                        // A category missing from m_ifcTypes gives null, and that null goes into
                        // the category list like any other value.
                        m_ifcTypes.TryGetValue(element.Category.Name, out string categoryValue);
                        List<string> categories = new List<string> { categoryValue };

                        if (basic_Filter.value == null)
                        {
                            basic_Filter.value = categories;
                        }
                        else
                        {
                            foreach (string category in categories)
                            {
                                if (!basic_Filter.value.Contains(category))
                                {
                                    basic_Filter.value.Add(category);
                                }
                            }
                        }

                        // The list check compares by reference, so the same filter object is added
                        // only on the first element.
                        if (!searchContext.basic_filters.Contains(basic_Filter))
                        {
                            searchContext.basic_filters.Add(basic_Filter);
                        }

                        searchContext.context.source.Data.uuids.Add(element.UniqueId);
                        List<Dictionary<string, object>> properties = new List<Dictionary<string, object>>();
                        // Wall parameters are extended with the wall type's parameters, and family
                        // instance parameters with the symbol's, so type-level values appear as
                        // filters too.
                        var parameters = element.GetOrderedParameters().ToList();

                        if (element is FamilyInstance familyInstance)
                        {
                            parameters.AddRange(familyInstance.Symbol.GetOrderedParameters());
                        }
                        else if (element is Wall wall)
                        {
                            parameters.AddRange(wall.WallType.GetOrderedParameters());
                        }

                        searchContext.native_filters = new List<Native_Filters>();

                        foreach (Parameter parameter in parameters)
                        {
                            // The first parameter seen under a name creates the filter. Later
                            // ones, from the same or other elements, widen it into a range or a
                            // list through editPropToMultivalue.
                            Property_Filters filter = searchFilterByName(searchContext, parameter);
                            if (filter == null)
                            {
                                filter = addSingleValue(parameter);
                                if (filter != null)
                                    searchContext.property_filters.Add(filter);
                            }
                            else
                                editPropToMultivalue(parameter, filter);

                        }


                    }
                }

                return JsonConvert.SerializeObject(searchContext);
            }
            else
            {
                string error="";
                if (invalid_selection)
                {
                    error = "Please select only one Product-Category";
                }
                else
                {
                    error = "No Items to search for are selected";
                }
                // Runs the message box on its own thread so that this call returns "" to the page
                // at once instead of blocking on a modal dialog.
                new Thread(() => { MessageBox.Show(error); }).Start();
            }
            return "";
        }

        /// <summary>
        /// Returns true as soon as two selected family instances map to different category values.
        /// Other elements are ignored. A first unmapped instance leaves compareCategory null, so
        /// the next instance sets it. A mapped value followed by an unmapped one counts as a
        /// mismatch.
        /// </summary>
        private bool checkCategories(Document doc, ICollection<ElementId> selectedIds)
        {
            bool retvalue = false;
            string compareCategory = null;
            foreach (ElementId ElID in selectedIds)
            {
                Element element = doc.GetElement(ElID);

                if (element is FamilyInstance)
                {
                    m_ifcTypes.TryGetValue(element.Category.Name, out string categoryValue);

                    if (compareCategory == null)
                    {

                        compareCategory = categoryValue;

                    }else if (!compareCategory.Equals(categoryValue))
                    {
                        retvalue = true;
                        break;
                    }
                }
            }
            return retvalue;
        }

        /// <summary>
        /// Takes the first symbol for each family name among the selected family instances, then
        /// returns the ids of every family instance in the document with one of those family names.
        /// For example, selecting one instance of family A returns all instances of A.
        /// </summary>
        private List<ElementId> searchIds(Document doc, ICollection<ElementId> selectedIds)
        {
            List<ElementId> ids = new List<ElementId>();
            Dictionary<String, FamilySymbol> dict = new Dictionary<string, FamilySymbol>();
            if (0 < uiapp.ActiveUIDocument.Selection.GetElementIds().Count)
            {
                foreach (ElementId ElID in selectedIds)
                {
                    Element element = doc.GetElement(ElID);
                    if (element is FamilyInstance familyInstance && !dict.ContainsKey(familyInstance.Symbol.FamilyName))
                    {
                        dict.Add(familyInstance.Symbol.FamilyName, familyInstance.Symbol);
                    }
                    else if (element is Wall wall)
                    {
                        WallType wallType = wall.WallType;
                    }

                }
            }


            using (Transaction transaction = new Transaction(doc))
            {
                foreach (String family in dict.Keys)
                {
                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    FilteredElementCollector instances = collector.OfClass(typeof(FamilyInstance));
                    for (int i = 0; i < instances.GetElementCount(); i++)
                    {

                        if (instances.ElementAt(i) is FamilyInstance instance && instance.Symbol.FamilyName.Equals(family))
                        {
                            ids.Add(instance.Id);

                        }
                    }
                }

            }

            return ids;
        }


        private Property_Filters searchFilterByName(SearchContext ctx, Parameter p)
        {
            Property_Filters found = null;
            String pname = p.Definition.Name;
            foreach (Property_Filters item in ctx.property_filters)
            {
                if (pname.Equals(item.name))
                {
                    found = item;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Creates a filter from one parameter, or returns null when no value results. Doubles and
        /// integers are parsed from the formatted display text, and a failed parse such as "2500
        /// mm" stores 0. Numeric parameters with a valid type therefore always produce a filter.
        /// Strings are kept only when non-empty and not starting with "&lt;".
        /// </summary>
        private Property_Filters addSingleValue(Parameter p)
        {
            Property_Filters filter = new Property_Filters();
            filter.name = p.Definition.Name;
            filter.unit = new Unit();
            // The unit name is later compared against "UT_Length" and "UT_Number" to decide
            // whether values merge into a numeric range.
            filter.unit.Name = p.Definition.UnitType.ToString();


            if (p.Definition.ParameterType != ParameterType.Invalid)
            {
                if (StorageType.Double == p.StorageType)
                {
                    double val2 = 0.0;
                    double.TryParse(p.AsValueString(), out val2);
                    filter.value = val2;
                }
                else if (StorageType.Integer == p.StorageType)
                {
                    int val2 = 0;
                    int.TryParse(p.AsValueString(), out val2);
                    filter.value = val2;
                }
                else if (p.AsString() != null && !"".Equals(p.AsString()) && !p.AsString().StartsWith("<"))
                {

                    filter.value = p.AsString();
                }

            }
            if (filter.value == null)
            {
                return null;
            }
            return filter;
        }

        /// <summary>
        /// Merges another parameter value into an existing filter. For length and number units a
        /// scalar becomes a range when the new value differs; for example 3 then 5 gives lower 3
        /// and upper 5, a later 1 lowers it to 1, and 4 leaves it unchanged. Other values become a
        /// list of strings, with the display text preferred over the raw string. Equal numeric
        /// values leave the scalar as it is.
        /// </summary>
        private void editPropToMultivalue(Parameter p, Property_Filters pf)
        {
            object listValue = pf.value;
            if (listValue != null)
            {
                if ("UT_Length".Equals(pf.unit.Name) || "UT_Number".Equals(pf.unit.Name))
                {
                    if (listValue is Dictionary<string, double>)
                    {
                        Dictionary<string, double> valueDict = (Dictionary<string, double>)listValue;
                        valueDict.TryGetValue("lower", out double lower);
                        valueDict.TryGetValue("upper", out double upper);
                        double pvalue;
                        double.TryParse(p.AsValueString(), out pvalue);
                        // Since lower is never above upper, a value below lower can't also be
                        // above upper, so checking only one bound per value is enough.
                        if (lower > pvalue)
                        {
                            valueDict["lower"] = pvalue;
                        }
                        else if (upper < pvalue)
                        {
                            valueDict["upper"] = pvalue;
                        }
                    }
                    else
                    {
                        double pvalue1;
                        double.TryParse(pf.value.ToString(), out pvalue1);
                        double pvalue2;
                        double.TryParse(p.AsValueString(), out pvalue2);

                        if (pvalue1 != pvalue2)
                        {
                            Dictionary<string, double> bounds = new Dictionary<string, double>();
                            if (pvalue1 < pvalue2)
                            {
                                bounds.Add("lower", pvalue1);
                                bounds.Add("upper", pvalue2);
                            }
                            else
                            {
                                bounds.Add("lower", pvalue2);
                                bounds.Add("upper", pvalue1);
                            }
                            pf.value = bounds;
                        }
                    }
                }
                else if (listValue is List<string>)
                {
                    ((List<string>)listValue).Add(p.AsValueString() == null ? p.AsString() : p.AsValueString());
                }
                else if (listValue != null)
                {
                    // A boxed number compared with text is never equal. For example, a stored 0.0
                    // and the text "abc" become the list ["0", "abc"].
                    if (!listValue.Equals(p.AsValueString() == null ? p.AsString() : p.AsValueString()))
                    {
                        List<string> temp = new List<string>();
                        temp.Add(listValue.ToString());
                        temp.Add(p.AsValueString() == null ? p.AsString() : p.AsValueString());
                        pf.value = temp;
                    }
                }
            }

        }
        /// <summary>
        /// The size handler is attached only after the page has loaded, when
        /// PresentationSource.FromVisual can return a source.
        /// </summary>
        private void ValdeFen_Loaded(object sender, RoutedEventArgs e)
        {
            this.SizeChanged += sizeChanged;
        }

        /// <summary>
        /// Returns the project's stored PO_UUID value when the parameter exists. Otherwise it hands
        /// a fresh GUID to the parameter event and raises it. Raise only queues the handler, so the
        /// new GUID is returned without waiting for that handler to run.
        /// </summary>
        public string addProjectUUID()
        {
            Document doc = m_uiapp.ActiveUIDocument.Document;
            Guid uuid = Guid.NewGuid();

            String guidAsString = uuid.ToString("D");
            m_revEvent.guid = guidAsString;
            
            try
            {
            
                if (doc.ProjectInformation.GetParameters("PO_UUID").Count == 0)
                {
                    m_paramEvent.Raise();

                }
                else {
                    guidAsString = doc.ProjectInformation.GetParameters("PO_UUID").First().AsString();
                }
                // Briefly brings Revit's main window to the foreground, then gives focus back to
                // the window that had it.
                var mwhWnd = GetForegroundWindow();
                SetForegroundWindow(Autodesk.Windows.ComponentManager.ApplicationWindow);
                SetForegroundWindow(mwhWnd);
            }catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return guidAsString;

        }

        /// <summary>
        /// Only stores the data. The Idling handler picks it up, because the import must run in
        /// Revit's API context. Null or empty data shows a message on a separate thread, and with
        /// no document open the call does nothing.
        /// </summary>
        public void importJsonProperties(List<ProductData> data)
        {
            if (data != null && 0 < data.Count)
            {
                UIDocument uidoc = uiapp.ActiveUIDocument;
                if (null == uidoc)
                    return;
                m_pendingImport = data;
            }
            else
            {
                new Thread(() => { MessageBox.Show("Something went wront importing the Data."); }).Start();
            }
        }
        /// <summary>
        /// Shared between the browser-side call that fills it and the Idling handler that consumes
        /// it. Null means nothing is pending.
        /// </summary>
        private List<ProductData> m_pendingImport = null;
        /// <summary>
        /// Hands the address to the browser, where the download handler registered in setupBrowser
        /// takes over. A null address is ignored.
        /// </summary>
        public void importRfa(String downloadUrl)
        {
           
            if (downloadUrl!=null)
                {
                    updateViewport(downloadUrl);
                    
                }


            }


        /// <summary>
        /// Returns the document's family with the given name, and loads it from the path in its own
        /// transaction only when none exists yet. The caller must be in Revit's API context with no
        /// other transaction open, and the loaded family can be null if the load does not succeed.
        /// </summary>
        private Family LoadFamily(Document doc, string strFamilyName, string strPathFamily)
        {
            Family family = null;
            FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Family));
            if (collector.Count(e => e.Name.Equals(strFamilyName)) == 0)
            {
                using (Transaction transaction = new Transaction(doc))

                {
                        transaction.Start("Load Family");
                        doc.LoadFamily(strPathFamily,new RevitFamilyOptions(), out family);
                        transaction.Commit();
                  
                }
                
            }
            else
            {
                family = collector.First(e => e.Name.Equals(strFamilyName)) as Family;
            }

            return family;
        }

        private void ShutdownCEF(object sender, ApplicationClosingEventArgs e)
        {
            // Runs once as Revit closes, matching the single Cef.Initialize per process.
            Cef.Shutdown();
        }

        /// <summary>
        /// Runs on every Revit idle tick, so the empty check keeps it cheap. A pending batch gets a
        /// confirmation dialog. Cancel discards the batch; otherwise the batch goes to the importer
        /// together with the dialog's checkbox state and the load-family event pair.
        /// </summary>
        private void IdleImport(object sender, IdlingEventArgs e)
        {

         
            if (m_pendingImport == null)
            {
                return;
            }

            ValdeFenImporter importer = new ValdeFenImporter(uiapp, m_ifcTypes,Selection.SINGLE);
            String errorName = null;
            if (errorName != null)
            {
                m_pendingImport = null;
                TaskDialog.Show("Error", errorName);
            }else
            {
                List<ProductData> productList = null;
                TaskDialog dialog = importer.createDialog(m_pendingImport);
                TaskDialogResult result = dialog.Show();

                if (result.Equals(TaskDialogResult.Cancel))
                {
                    this.m_pendingImport = null;
                    return;
                }
                else
                {
                    productList=m_pendingImport;
                    
                    // The pending batch is cleared before doit runs, so a later idle tick cannot
                    // process the same batch again.
                    this.m_pendingImport = null;
                    importer.doit(productList, dialog.WasVerificationChecked(), m_revLoadFamilyEvent,m_loadFamilyEvent);
                }
            }

        }

        /// <summary>
        /// The path is stored on the handler before Raise, because the handler only runs when Revit
        /// next processes external events.
        /// </summary>
        public void loadFamily(string a_path)
        {
            
            m_revLoadFamilyEvent.path = a_path;
            m_loadFamilyEvent.Raise();
        }


    }


   
}
