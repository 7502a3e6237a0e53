/*
 * Gives each Excel window its own task pane, created on first request and cached by window handle
 * so later requests for the same window reuse it. Pane width is scaled by the screen DPI.
 */
using System.Collections.Generic;
using Microsoft.Office.Tools;

namespace RalmeVel
{
    public class TaskPaneManager
    {
        private const string TaskPaneTitle = "Dravovo";

        /// <summary>
        /// Keyed by Application.Hwnd; entries are never removed here.
        /// </summary>
        private static readonly Dictionary<int, CustomTaskPane> _createdPanes = new Dictionary<int, CustomTaskPane>();

        public static CustomTaskPane GetPeriodInserterTaskPaneForCurrentHwnd()
        {
            var hwnd = Globals.ThisAddIn.Application.Hwnd;
            if (!_createdPanes.ContainsKey(hwnd))
            {
                _createdPanes[hwnd] = CreatePeriodInserterTaskPane();
            }

            return _createdPanes[hwnd];
        }

        private static CustomTaskPane CreatePeriodInserterTaskPane()
        {
            var userControlHost = new PeriodInserterUserControlHost();
            var taskPane = Globals.ThisAddIn.CustomTaskPanes.Add(userControlHost, TaskPaneTitle);
            taskPane.Width = GetTaskPaneWidth(taskPane);
            return taskPane;
        }

        private static int GetTaskPaneWidth(CustomTaskPane taskPane)
        {
            var taskPaneWidthFactor = 0.6; // percentage of dpi-scaled width that the default width can be multiplied by
            // Example: an AutoScaleDimensions width of 7 at 96 DPI gives 7 × 96 × 0.6 = 403.2,
            // which is truncated to 403.
            return (int)(taskPane.Control.AutoScaleDimensions.Width * taskPane.Control.CreateGraphics().DpiX * taskPaneWidthFactor);
        }
    }

}
