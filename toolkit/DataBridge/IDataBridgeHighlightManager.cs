/*
 * Highlighting contract used by the web host client: it clears every highlight before a run,
 * highlights a selection from period information, or highlights by identifier and value.
 */
#region

using System.Collections.Generic;
using FunctionsMapper.Constructs;

#endregion

namespace DataBridge
{
    public interface IDataBridgeHighlightManager
    {
        void CleanAllHighlights();

        void HighlightCurrentSelection(string worksheetName, List<PeriodInformation> periodsInformation, string periodHeaderRow, string descriptionColumn);

        void HighlightRowColumn(string worksheetName, string identifier, string value);
    }
}
