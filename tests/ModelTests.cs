/*
 * Tests the plugin's model handling against a fresh document with one window family instance,
 * which the constructor builds anew for each test. Two tests first run the PreProcessModel
 * command, then check which parameters the window has or what values it holds. Another writes a
 * temporary IFC category table and checks the category-to-class mapping parsed from it. The
 * importer test selects the window and imports a product deserialized from JSON.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AldeRex.PluginStuff;
using Newtonsoft.Json;
using Xunit;
using static AldeRex.SimpleLocalServer;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace AldeRex.Tests
{
    public class ModelTests
    {
        private readonly Document m_doc = new Document("Project1");
        private readonly UIApplication m_uiapp;
        private readonly FamilyInstance m_window;

        public ModelTests()
        {
            m_uiapp = new UIApplication(new Application(), new UIDocument(m_doc));
            m_window = new FamilyInstance(m_doc, BuiltInCategory.OST_Windows, new FamilySymbol(m_doc, new Family(m_doc, "Window"), "Window"));
        }

        private void preProcessModel()
        {
            string message = null;
            // The command receives an empty element set and a null message, and every later check
            // depends on it returning Succeeded.
            Assert.Equal(Result.Succeeded, new PreProcessModel().Execute(new ExternalCommandData(m_uiapp), ref message, new ElementSet()));
        }

        [Fact]
        public void PreProcessModelBindsTheWindowParameters()
        {
            preProcessModel();
            // The expected order of the bound parameter names is part of the assertion.
            Assert.Equal(new[] { "ThermalTransmittance", "GlazingAreaFraction", "FireRating", "AcousticRating" },
                m_window.GetOrderedParameters().Select(p => p.Definition.Name));
        }

        [Fact]
        public void ParseIFCTypesMapsCategoriesWithoutSubCategory()
        {
            m_uiapp.Application.ExportIFCCategoryTable = Path.GetTempFileName();
            File.WriteAllLines(m_uiapp.Application.ExportIFCCategoryTable, new[] {
                "# Windows\t\tIfcCovering\t", "Windows\t\tIfcWindow\t", "Walls\tCommon Edges\tIfcWall\t", "Doors\t\tIfcDoor\tDOOR" });
            // Only two entries are expected: the row starting with '#' and the row with a
            // sub-category are left out, and the Doors row's fourth column is not part of the
            // value.
            Assert.Equal(new Dictionary<string, string> { { "Windows", "IfcWindow" }, { "Doors", "IfcDoor" } },
                Utils.ParseIFCTypes(m_uiapp.Application));
        }

        [Fact]
        public void DoitWritesThePropertiesIntoTheSelection()
        {
            preProcessModel();
            m_uiapp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { m_window.Id });
            // Newtonsoft accepts the single quotes and unquoted names here; Colour is not among
            // the bound parameters.
            ProductData product = JsonConvert.DeserializeObject<ProductData>(@"{ Name: 'Window 1', Content: { HasPropertySets: { CONTAINS: [ { HasProperties: { CONTAINS: [
                { Name: 'FireRating', NominalValue: 'EI30' }, { Name: 'ThermalTransmittance', NominalValue: 1.3 },
                { Name: 'AcousticRating' }, { Name: 'Colour', NominalValue: 'white' } ] } } ] } } }");
            RevitLoadFamilyEvent revLoadFamilyEvent = new RevitLoadFamilyEvent();

            new ValdeFenImporter(m_uiapp, null, Selection.SINGLE).doit(new List<ProductData> { product }, true, revLoadFamilyEvent, null);

            Assert.Equal("EI30", m_window.GetParameters("FireRating")[0].AsString());
            // The expected text comes from 1.3.ToString(), so it follows the current culture's
            // decimal separator.
            Assert.Equal(1.3.ToString(), m_window.GetParameters("ThermalTransmittance")[0].AsValueString());
            // AcousticRating has no NominalValue in the JSON, so its string value is expected to
            // stay null.
            Assert.Null(m_window.GetParameters("AcousticRating")[0].AsString());
            Assert.True(revLoadFamilyEvent.updateAllInst);
        }
    }
}
