using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using static AldeRex.SimpleLocalServer;

namespace AldeRex.PluginStuff
{
    /// <summary>
    /// Writes the properties of the products that the catalogue hands over into the model.
    /// </summary>
    internal class ValdeFenImporter
    {
        private UIApplication m_uiapp;
        private Dictionary<string, string> m_ifcTypes;
        private Selection m_selection;

        public ValdeFenImporter(UIApplication uiapp, Dictionary<string, string> ifcTypes, Selection selection)
        {
            m_uiapp = uiapp;
            m_ifcTypes = ifcTypes;
            m_selection = selection;
        }

        public TaskDialog createDialog(List<ProductData> products)
        {
            TaskDialog dialog = new TaskDialog("ValdeFen");
            dialog.MainInstruction = "Import " + String.Join(", ", products.Select(p => p.Name));
            dialog.MainContent = m_uiapp.ActiveUIDocument.Selection.GetElementIds().Count + " selected elements will be updated.";
            dialog.CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel;
            dialog.VerificationText = "Update all instances of the family in the view";
            return dialog;
        }

        /// <summary>
        /// Each property's NominalValue goes into the selected elements' parameter of the same name.
        /// A property without a value or without such a parameter is passed over. The family that
        /// the download handler loads next replaces all instances in the view when updateAllInst
        /// is set; loadFamilyEvent is raised by MainPage.loadFamily, not here.
        /// </summary>
        public void doit(List<ProductData> products, bool updateAllInst, RevitLoadFamilyEvent revLoadFamilyEvent, ExternalEvent loadFamilyEvent)
        {
            Document doc = m_uiapp.ActiveUIDocument.Document;
            ICollection<ElementId> selectedIds = m_uiapp.ActiveUIDocument.Selection.GetElementIds();
            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("Importing ValdeFen properties");
                foreach (ProductData product in products)
                {
                    foreach (PropertySet propertySet in product.Content.HasPropertySets.CONTAINS)
                    {
                        foreach (Property property in propertySet.HasProperties.CONTAINS.Where(p => p.NominalValue != null))
                        {
                            foreach (ElementId id in selectedIds)
                            {
                                foreach (Parameter parameter in doc.GetElement(id).GetParameters(property.Name))
                                {
                                    setValue(parameter, property.NominalValue);
                                }
                            }
                        }
                    }
                }
                transaction.Commit();
            }
            revLoadFamilyEvent.updateAllInst = updateAllInst;
        }

        private void setValue(Parameter parameter, object value)
        {
            if (StorageType.String == parameter.StorageType)
                parameter.Set(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (StorageType.Double == parameter.StorageType)
                parameter.Set(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            else if (StorageType.Integer == parameter.StorageType)
                parameter.Set(Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }
    }
}
