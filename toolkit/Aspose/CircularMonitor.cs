/*
 * A calculation monitor that gathers the cells reported in circular references while the workbook
 * calculates. The list can be read afterwards through Circulars.
 */
namespace Aspose
{
    using Cells;

    public class CircularMonitor : AbstractCalculationMonitor
	{
		#region Private Fields

		System.Collections.ArrayList circularsValue = new System.Collections.ArrayList();

		#endregion Private Fields
		public System.Collections.ArrayList Circulars { get { return circularsValue; } }
		/// <summary>
		/// Each reported cell is wrapped in Cell and appended. The list is never cleared, so it
		/// accumulates across calls and calculations.
		/// </summary>
		public override bool OnCircular(System.Collections.IEnumerator circularCellsData)
		{
			while (circularCellsData.MoveNext())
			{
				Cell cell = new Cell(((CalculationCell)circularCellsData.Current).Cell);
				circularsValue.Add(cell);
			}
			return true;
		}        
	}
}
