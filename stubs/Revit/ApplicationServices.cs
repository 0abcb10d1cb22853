// Stand-in for Revit's application, creation, attribute and window types, which come only with
// Revit: the members that the add-in calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType { English_USA }

    public class Application
    {
        public string VersionName { get; set; }
        public LanguageType Language { get; set; }
        public Creation.Application Create { get; } = new Creation.Application();
        public string SharedParametersFilename { get; set; }
        public string ExportIFCCategoryTable { get; set; }

        /// <summary>Null when no file stands at SharedParametersFilename.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            return System.IO.File.Exists(SharedParametersFilename) ? DefinitionFile.read(SharedParametersFilename) : null;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() { return new CategorySet(); }
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) { return new InstanceBinding(categorySet); }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped; Revit reads it to decide whether the command may change the
        /// document.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>
        /// This is always zero; Revit returns the handle of its main window.
        /// </summary>
        public static IntPtr ApplicationWindow { get { return IntPtr.Zero; } }
    }
}
