/*
 * Binds every shared parameter in the shared-parameter file's "PO_WINDOWS" group to the Windows
 * category as instance parameters, all inside one manual transaction. Each definition is inserted
 * first. If Insert returns false, it is re-inserted, which replaces an existing binding. The first
 * definition that fails both stops the loop and rolls back every binding made so far.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

namespace AldeRex
{
	[Transaction(TransactionMode.Manual)]
	public class PreProcessModel : IExternalCommand
	{
		
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;
			Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
			DefinitionFile sharedParameterFile = Utils.OpenSharedAppParamFile(app);
			CategorySet myCategories = app.Create.NewCategorySet();
			DefinitionGroup myGroup = Utils.OpenGroup(sharedParameterFile, "PO_WINDOWS");
			Category cat = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Windows);

			myCategories.Insert(cat);

			// Stays false when the group has no definitions, so an empty group rolls back and the
			// command reports Failed.
			bool res = false;
			using (Transaction t = new Transaction(doc))
			{
			t.Start("Adding Parameter Bindung for ValdeFen Service");
			foreach (Definition def in myGroup.Definitions)
			{
				InstanceBinding binding = app.Create.NewInstanceBinding(myCategories);
				if (doc.ParameterBindings.Insert(def, binding))
				{
					res = true;
				}
				else if (doc.ParameterBindings.ReInsert(def, binding))
				{
					res = true;
				}
				else
				{
					res = false;
					break;
				}
			}
			if (res)
			{
				t.Commit();
				
			}
			else
			{
				t.RollBack();
			}
			}



			return res ? Result.Succeeded : Result.Failed;
		}
	}
}
