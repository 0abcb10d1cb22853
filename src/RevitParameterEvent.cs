/*
 * Runs when its external event is raised: binds the shared-parameter group "PO_UUID" to the
 * Project Information category, then writes the guid property into the project's PO_UUID
 * parameter. The binding uses a first transaction with the same insert-then-reinsert rule as the
 * window command, committing only if every definition binds. The value is written in a second
 * transaction. Errors in any step are shown in a message box instead of propagating to Revit.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Windows;

namespace AldeRex
{
    internal class RevitParameterEvent : IExternalEventHandler
    {
        private Category m_cat;
        private string m_strGuid;
        private ElementId m_id;
		public Category category { get => m_cat; set => m_cat = value; }
        public string guid { get => m_strGuid; set => m_strGuid = value; }
        public ElementId elementid { get=> m_id; set => m_id = value; }
        public void Execute(UIApplication uiapp)
		{
            try
            {
                UIDocument uidoc = uiapp.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                if (uidoc == null)
                    return;
                Document doc = uidoc.Document;
                using (Transaction t = new Transaction(doc))
                {
                    t.Start("MyEvent");
                    // When no shared-parameter file is returned, nothing is bound and no value is
                    // written.
                    DefinitionFile sharedParameterFile = Utils.OpenSharedAppParamFile(app);
                    if (sharedParameterFile != null)
                    {
                        CategorySet myCategories = app.Create.NewCategorySet();

                        DefinitionGroup myGroup = Utils.OpenGroup(sharedParameterFile, "PO_UUID");
                        Category cat = doc.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation);

                        myCategories.Insert(cat);
                        // Stays false for an empty group, which rolls the binding transaction
                        // back.
                        bool res = false;

                        try
                        {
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
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
                            t.RollBack();
                        }

                        // Runs whether the binding was committed or rolled back; the first
                        // transaction has ended by here, as Revit allows only one open transaction
                        // per document. First throws if the project has no PO_UUID parameter, and
                        // the outer catch reports it.
                        using (Transaction t2 = new Transaction(doc))
                        {
                        t2.Start("Adding Project's UUID for ValdeFen");

                        Parameter paramguid = doc.ProjectInformation.GetParameters("PO_UUID").First();
                        // Parameter.Set with a string applies only to a text-storage parameter and
                        // returns false instead of throwing otherwise.
                        paramguid.Set(m_strGuid);
                        t2.Commit();
                        }

                    }
                    else
                    {
                        t.Dispose();
                    }


                }
            }
            catch(Exception e)
            {
                // Catches failures from opening the file and from either transaction; leaving the
                // using block disposes any transaction still open, which rolls it back.
                MessageBox.Show("Exception :"+e.Message);
            }
			
		}

		public string GetName()
		{
			return "RevitParameterEvent";
		}
	}
}
