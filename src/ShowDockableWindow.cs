/*
 * Toggles the dockable pane registered at startup: it finds the pane by the same id used in
 * Ribbon, hides it if shown and otherwise shows it.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AldeRex.Forms;

namespace AldeRex
{
    /// <summary>
    /// Read-only mode fits because the command only changes pane visibility, never model data.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class ShowDockableWindow : IExternalCommand
    {
        // Algorithm in this command:
        // 1. Get the DockablePaneId which you registered before
        // 2. Show/Hide this dockable panel

        public static MainPage m_MainPage;

        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            DockablePaneId dpid = new DockablePaneId(new Guid("D7C963CE-B7CA-426A-8D51-6E8254D21157"));
            DockablePane pane = commandData.Application.GetDockablePane(dpid);

            if (!pane.IsShown())
                pane.Show();
            else
                pane.Hide();

            return Result.Succeeded;
        }
    }
}
