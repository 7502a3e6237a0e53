/*
 * Sets up how worksheets look on screen: zoom, groupings, gridlines, the starting cell, the first
 * visible column and which column groups stay expanded. ShowMrqColumnGroupings first hides every
 * column group detail. It then locates the fiscal years around the Mrq column and re-expands a
 * chosen number of historical years, the Mrq year and a chosen number of forecast years.
 * EnsureForecastPeriodIsVisible scrolls so that the second-to-last historical fiscal year is the
 * leftmost column, with a GoTo sequence as a fallback.
 */
using QuavaNix;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using ResearchUtilities.WorkingRangeFormulas;
using ModelModification.WorkingRangeFormulas;
using System;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.Format
{
    public class WorksheetViewSetter
    {
        public virtual void CleanWorksheetView(IWorksheet worksheet, int zoom = 100, int cellActivateRow = 1, int cellActivateColumn = 1)
        {
            worksheet.Zoom = zoom;
            // Groupings collapse before GoTo, so the jump scrolls within the collapsed layout; the
            // true argument to GoTo scrolls the target cell to the top-left.
            worksheet.CollapseAllGroupings();
            worksheet.Workbook.Application.GoTo(worksheet.GetCell(cellActivateRow, cellActivateColumn), true);
        }

        public void ClearGridlines(IWorksheet worksheet)
        {
            worksheet.HideGridlines();
        }

        public void EnsureForecastPeriodIsVisible(StandardWorksheet worksheet)
        {
            PeriodCollectionOrganizer periodOrganizer = new PeriodCollectionOrganizer(worksheet);
            // Reversing the historical years, skipping the latest and taking one gives the
            // second-to-last historical year; with fewer than two such years this is null and the
            // view is not changed.
            Period? xYearsAgoPeriod = periodOrganizer.HistoricalFyPeriods.Reverse().Skip(1).Take(1).FirstOrDefault();
            if (xYearsAgoPeriod is not null)
            {
                try
                {
                    // The row 5 cell serves only to give the period's column number.
                    worksheet.Worksheet.FirstVisibleColumnFromLeft = xYearsAgoPeriod.GetRowCell(5).Column;
                }
                catch (NotImplementedException)
                {
                    var workbook = worksheet.Worksheet.Workbook;
                    workbook.Application.GoTo(worksheet.Worksheet.GetCell(1, worksheet.GetLastColumnNumber(false)), true);
                    workbook.Application.GoTo(xYearsAgoPeriod.GetRowCell(1), true);
                    workbook.Application.GoTo(worksheet.Worksheet.GetCell(1, 1));
                }
            }
        }

        public virtual void ShowMrqColumnGroupings(QuavaNix.LanvoraWorkbook lanvoraWorkbook, int historicPeriodGroupsToShow, int forecastPeriodGroupsToShow, bool showMrqGroup = true)
        {
            foreach (StandardWorksheet worksheet in lanvoraWorkbook.LanvoraWorksheets.Where(w => w.Exists() && w is StandardWorksheet))
            {
                ShowMrqColumnGroupings(worksheet, historicPeriodGroupsToShow, forecastPeriodGroupsToShow, showMrqGroup);
            }
        }

        public virtual void ShowMrqColumnGroupings(StandardWorksheet worksheet, int historicPeriodGroupsToShow, int forecastPeriodGroupsToShow, bool showMrqGroup = true)
        {
            // Every column up to the last used cell's column has its detail hidden, so only the
            // groups expanded below stay open.
            for (int i = 1; i <= worksheet.Worksheet.GetLastCell().Column; i++)
            {
                worksheet.Worksheet.HideColumnDetail(i);
            }
            Period? mrqFyPeriod;
            mrqFyPeriod = worksheet.ColumnManager.GetPeriodByColumnNumber(worksheet.LanvoraWorkbook.Meta.MrqColumnNumber);

            Period? secondToLastFyPeriod;
            Period? mrqOrLastFyPeriod;
            Period? firstForecastFyPeriod;

            // Example: if the Mrq column is the annual FY2, then FY2 is treated as second-to-last,
            // FY3 as the Mrq year and FY4 as the first forecast. If it is a quarter of FY2, the
            // previous annual period FY1 is second-to-last, the quarter stands for FY2 and FY3 is
            // the first forecast.
            if (mrqFyPeriod.IsAnnual)
            {
                secondToLastFyPeriod = mrqFyPeriod;
                mrqOrLastFyPeriod = mrqFyPeriod.GetNextAnnualPeriod();
                firstForecastFyPeriod = mrqOrLastFyPeriod.GetNextAnnualPeriod();
            }
            else
            {
                secondToLastFyPeriod = mrqFyPeriod.GetPreviousAnnualPeriod();
                mrqOrLastFyPeriod = mrqFyPeriod;
                firstForecastFyPeriod = mrqFyPeriod.AnnualPeriod.GetNextAnnualPeriod();
            }

            if (historicPeriodGroupsToShow > 0)
            {
                Period? period = secondToLastFyPeriod;
                // Counts back from the second-to-last year, so a count of 2 expands that year and
                // the one before it.
                for (int i = historicPeriodGroupsToShow; i > 0; i--)
                {
                    ExpandYear(worksheet, period);
                    period = period.GetPreviousAnnualPeriod();
                }
            }

            // ExpandYear widens a quarter to its fiscal year, so this expands the whole Mrq year
            // either way.
            if (showMrqGroup)
            {
                ExpandYear(worksheet, mrqOrLastFyPeriod);
            }

            if (forecastPeriodGroupsToShow > 0)
            {
                Period? period = firstForecastFyPeriod;
                // Forecast years count forward from the first forecast year.
                for (int i = forecastPeriodGroupsToShow; i > 0; i--)
                {
                    ExpandYear(worksheet, period);
                    period = period.GetNextAnnualPeriod();
                }
            }
        }

        private void ExpandYear(StandardWorksheet standardWorksheet, Period period)
        {
            // A non-annual period is widened to its fiscal year, so quarter or year input expands
            // the same group.
            Period fyPeriod = period.IsAnnual ? period : period.AnnualPeriod;
            // Detail is shown for the year's own column and for the column of each period it
            // contains, each found through its row 5 cell.
            standardWorksheet.Worksheet.ShowColumnDetail(fyPeriod.GetRowCell(5).Column);
            foreach (var fpPeriod in fyPeriod.ContainedPeriods)
            {
                standardWorksheet.Worksheet.ShowColumnDetail(fpPeriod.GetRowCell(5).Column);
            }
        }

    }
}
