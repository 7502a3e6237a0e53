/*
 * Holds the four workbooks an update works with: custom, original, new and result. The result
 * workbook is always derived by cloning the new workbook unless one is passed in, and it can be
 * rebuilt on demand.
 */
using System;
using QuavaNix;

namespace Updater.Constructs.UpdaterWorkbooks
{
    public class UpdaterWorkbookContainer
    {
        public CustomUpdaterWorkbook CustomWorkbook { get; set; }
        public OriginalUpdaterWorkbook OriginalWorkbook { get; private set; }
        public NewUpdaterWorkbook NewWorkbook { get; private set; }
        public ResultUpdaterWorkbook ResultWorkbook { get; private set; }

        public UpdaterWorkbookContainer(
            CustomUpdaterWorkbook customWorkbook,
            OriginalUpdaterWorkbook originalWorkbook,
            NewUpdaterWorkbook newWorkbook,
            ResultUpdaterWorkbook resultWorkbook = null)
        {
            if (customWorkbook == null) throw new ArgumentNullException("customWorkbook");
            if (originalWorkbook == null) throw new ArgumentNullException("originalWorkbook");
            if (newWorkbook == null) throw new ArgumentNullException("newWorkbook");

            CustomWorkbook = customWorkbook;
            OriginalWorkbook = originalWorkbook;
            NewWorkbook = newWorkbook;
            // When no result workbook is given, it starts as a clone of the new workbook.
            ResultWorkbook = resultWorkbook ?? new ResultUpdaterWorkbook(newWorkbook.Clone());
        }

        public UpdaterWorkbookContainer(
            LanvoraWorkbook customWorkbook,
            LanvoraWorkbook originalWorkbook,
            LanvoraWorkbook newWorkbook)
            : this(new CustomUpdaterWorkbook(customWorkbook),
                new OriginalUpdaterWorkbook(originalWorkbook),
                new NewUpdaterWorkbook(newWorkbook))
        {
        }

        /// <summary>
        /// Discards any changes made to the result by cloning the new workbook again.
        /// </summary>
        public void ResetResultWorkbook()
        {
            ResultWorkbook = new ResultUpdaterWorkbook(NewWorkbook.Clone());
        }

        /// <summary>
        /// Shares the same custom, original and new instances. The copy gets its own fresh result
        /// workbook, not the current one.
        /// </summary>
        public UpdaterWorkbookContainer ShallowClone()
        {
            return new UpdaterWorkbookContainer(CustomWorkbook, OriginalWorkbook, NewWorkbook);
        }
    }
}
