/*
 * Sets the page setup for printing the worksheet named Model. The constructor caches the workbook,
 * the Model sheet and its page setup. SetDefaultPrintView then writes, in turn, a one-page-wide
 * fit, landscape orientation, fixed margins and header text. It finishes with a print area from A1
 * to the Model's last working cell and the named column header rows as repeated title rows.
 */
using GardaNia;
using QuavaNix;
using XlInterface;

namespace ResearchUtilities.Format
{

    public class ModelWorksheetPrintViewSetter
    {
        private LanvoraWorkbook lanvoraWorkbook;
        private IWorkbook workbook;
        private IWorksheet modelWorksheet;
        /// <summary>
        /// Every step writes to this one cached page setup object.
        /// </summary>
        private IPageSetup pageSetup;

        public ModelWorksheetPrintViewSetter(LanvoraWorkbook lanvoraWorkbook)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            workbook = lanvoraWorkbook.Workbook;
            modelWorksheet = lanvoraWorkbook.Workbook.GetWorksheet("Model");
            pageSetup = lanvoraWorkbook.Workbook.GetWorksheet("Model").PageSetup;
        }

        public void SetDefaultPrintView()
        {
            FitAllColumnsOnOnePage();
            SetOrientationToLandscape();
            SetMargins();
            SetHeaders();
            SetPrintArea();
            SetPrintTitleRows();
        }

        private void FitAllColumnsOnOnePage()
        {
            // Percent scaling is switched off so the fit-to-pages values take effect; one page
            // wide keeps every column on a single page width, and zero tall sets no page limit on
            // height.
            pageSetup.IsPercentScale = false;
            pageSetup.FitToPagesTall = 0;
            pageSetup.FitToPagesWide = 1;
        }

        private void SetOrientationToLandscape()
        {
            pageSetup.Orientation = PageOrientation.Landscape;
        }

        private void SetMargins()
        {
            // Only the top and header margins are non-zero, which leaves room for the header text.
            pageSetup.TopMargin = 1;
            pageSetup.HeaderMargin = .5;
            pageSetup.BottomMargin = 0;
            pageSetup.LeftMargin = 0;
            pageSetup.RightMargin = 0;
            pageSetup.FooterMargin = 0;
        }

        private void SetHeaders()
        {
            string? header = lanvoraWorkbook.Meta.CompanyName;
            // &P is the page-number code, so the right header reads "Page" followed by the current
            // page number.
            string footer = "Page &P";
            pageSetup.SetCenterHeader(header);
            pageSetup.SetRightHeader(footer);
        }

        private void SetPrintArea()
        {
            // Bounded by the Model's last working row and its last column number.
            IRange printArea = modelWorksheet.GetRange(1, 1, lanvoraWorkbook.Model.GetLastWorkingRow().Row, lanvoraWorkbook.Model.GetLastColumnNumber(false));
            pageSetup.PrintArea = printArea.GetAddress(true, true, false, false);
        }

        private void SetPrintTitleRows()
        {
            // The rows covered by the named column header repeat at the top of each printed page.
            IRange titleRows = workbook.GetRangeByName("MO_Common_ColumnHeader");
            pageSetup.PrintTitleRows = titleRows.GetAddress(true, true, false, false);
        }
    }
}
