/*
 * Runs in Revit's API context when its external event is raised, and swaps family types on the
 * current selection. It loads the family file at path, or reuses a loaded family named like the
 * file, then gives each selected family instance that family's first type. With updateAllInst set,
 * instances in the active view belonging to any replaced family get the same type. After
 * committing, it deletes the source file and clears then restores the selection to force a redraw.
 * path and updateAllInst must be set before the event is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AldeRex
{
	internal class RevitLoadFamilyEvent : IExternalEventHandler
	{
		private string m_strPath;
		private ElementId m_id;
		public string path { get => m_strPath; set => m_strPath = value;}
		public ElementId elementid { get => m_id; set => m_id = value; }
		public bool updateAllInst { get; set; }
		public void Execute(UIApplication uiapp)
		{
			UIDocument uidoc = uiapp.ActiveUIDocument;
			if (uidoc == null)
				return;
			Document doc = uidoc.Document;
			using (Transaction t = new Transaction(doc))
			{
				t.Start("LoadFamilyEvent");
				try
				{
					FamilySymbol ft = null ;
					Family family = null;

					//load the family to the project. the first family symbol of the family will be used.
                    string strFamilyName = System.IO.Path.GetFileNameWithoutExtension(m_strPath);
                    family = LoadFamily(doc, strFamilyName, m_strPath);
                    var idsFamily = family.GetFamilySymbolIds().ToList();
                    // Keyed by the family name of each replaced instance's old type, with the new
                    // type as value; a repeated family name keeps its first entry.
                    Dictionary<string, FamilySymbol> dictOfUpdatedElement = new Dictionary<string, FamilySymbol>();
                    // only replace the selection of instance on the current view
                    if (uidoc.Selection.GetElementIds().Count > 0)
					{
                        foreach (ElementId idInst in uidoc.Selection.GetElementIds())
						{
							FamilyInstance inst = doc.GetElement(idInst) as FamilyInstance;
							// only family instances take the new type
							if (inst == null)
								continue;
							List<ElementId> allIdFamilyTypes = family.GetFamilySymbolIds().ToList();
							// ElementAt(0) throws when the family has no types, which reaches the
							// catch and rolls everything back.
							ft = doc.GetElement(allIdFamilyTypes.ElementAt(0)) as FamilySymbol;
							FamilySymbol value;
							dictOfUpdatedElement.TryGetValue(inst.Symbol.FamilyName, out value);
							if (value == null)
							{
								dictOfUpdatedElement.Add(inst.Symbol.FamilyName, ft);
							}
							inst.Symbol = ft;
						}
					}
					if (updateAllInst == true)
					{

						foreach (string keyFamName in dictOfUpdatedElement.Keys)
                        {
                            // Only instances visible in the active view are collected, so
                            // instances elsewhere in the model keep their old type.
                            FilteredElementCollector collector = new FilteredElementCollector(doc, doc.ActiveView.Id);
							FilteredElementCollector instanceCollector = collector.OfClass(typeof(FamilyInstance));
							for (int i = 0; i < instanceCollector.GetElementCount(); i++)
                            {
                                FamilyInstance inst = instanceCollector.ElementAt(i) as FamilyInstance;
                                FamilySymbol value;
								dictOfUpdatedElement.TryGetValue(keyFamName, out value);
                                if (value != null)
                                {
                                    if (inst.Symbol.FamilyName.Equals(keyFamName))
                                    {
                                        inst.Symbol = value;
                                    }
                                }
                            }
						}

					}


					t.Commit();
					
					// The file is deleted only after a successful commit; if deletion throws, the
					// catch shows the message but the committed changes stay, because HasEnded is
					// already true.
					File.Delete(m_strPath);
					ICollection<ElementId> selectionIds = uidoc.Selection.GetElementIds();
                    uidoc.Selection.SetElementIds(new List<ElementId>());
					uidoc.RefreshActiveView();
					uidoc.Selection.SetElementIds(selectionIds);

				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message);
					if (!t.HasEnded())
						t.RollBack();
					
				}

			}
		}

		public string GetName()
		{
			return "RevitLoadFamilyHandler";
		}

		private Family LoadFamily(Document doc, string strFamilyName, string strPathFamily)
		{
			Family family = null;
			var collector = new FilteredElementCollector(doc).OfClass(typeof(Family));
			
			// A family matches when its name equals the file name without extension; on a match
			// the file is not loaded, so a family already in the document is not refreshed from
			// disk.
			if (collector.ToList().Where(e => e.Name.Equals(strFamilyName)).ToList().Count() ==0)
			{
                using (Transaction t = new Transaction(doc))
                {
					doc.LoadFamily(strPathFamily, new RevitFamilyOptions(), out family);
				}
			}
			else
			{
				family = collector.ToList().Where(e => e.Name.Equals(strFamilyName)).First() as Family;
			}
			
			
			return family;
		}


	}

}
