using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;

namespace AldeRex
{
    internal static class Utils
    {
        /// <summary>
        /// Maps Revit category names to IFC class names from the IFC export category table: tab
        /// separated rows of category, sub-category, IFC class name and IFC type. Lines starting
        /// with '#' are comments, and a row with a sub-category doesn't map its category.
        /// </summary>
        public static Dictionary<string, string> ParseIFCTypes(Application app)
        {
            Dictionary<string, string> ifcTypes = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(app.ExportIFCCategoryTable))
            {
                string[] cells = line.Split('\t');
                if (!line.StartsWith("#") && 2 < cells.Length && cells[1].Length == 0)
                {
                    ifcTypes[cells[0]] = cells[2];
                }
            }
            return ifcTypes;
        }

        /// <summary>
        /// Opens the add-in's shared parameter file, Resources\ValdeFenParams.txt beside the
        /// assembly. It becomes the application's shared parameter file.
        /// </summary>
        public static DefinitionFile OpenSharedAppParamFile(Application app)
        {
            app.SharedParametersFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "ValdeFenParams.txt");
            return app.OpenSharedParameterFile();
        }

        public static DefinitionGroup OpenGroup(DefinitionFile file, string groupName)
        {
            return file.Groups.get_Item(groupName);
        }
    }
}
