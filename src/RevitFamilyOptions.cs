/*
 * Answers Revit's reload prompts during Document.LoadFamily by always accepting the family,
 * overwriting parameter values and, for shared nested families, taking the version from the loaded
 * family.
 */
using Autodesk.Revit.DB;
namespace AldeRex
{
	internal class RevitFamilyOptions : IFamilyLoadOptions
	{
		public bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
		{
			overwriteParameterValues = true;
			return true;
		}

		public bool OnSharedFamilyFound(Family family, bool familyInUse, out FamilySource source, out bool overwrite)
		{
			overwrite = true;
			source = FamilySource.Family;
			return true;
		}
	}
}
