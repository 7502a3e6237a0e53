/*
 * Implements IUIService with WinForms message boxes and two custom forms. Each "async" method
 * blocks on a modal dialog and then returns an already-completed task, so an awaiting caller
 * resumes synchronously on the UI thread. Private converters translate the toolkit's DialogIcon
 * enum into WinForms icons, and WinForms DialogResult values back into the toolkit's result enums.
 * Each converter throws NotSupportedException for values it does not map.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using LandeZo.UIService;
using ToolkitUtilities.UIServiceInterfaces;
using Cursor = ToolkitUtilities.UIServiceInterfaces.Cursor;

namespace LandeZo
{
    public class WinFormsUIService : IUIService
    {
        public Task ShowModalDialogAsync(string caption, string text, DialogIcon icon = DialogIcon.Information)
        {
            MessageBox.Show(
                text,
                caption,
                MessageBoxButtons.OK,
                ToMessageBoxIcon(icon),
                MessageBoxDefaultButton.Button1);
            // MessageBox.Show only returns after the user closes the box, so the completed task
            // signals that the dialog has been dismissed.
            return Task.CompletedTask;
        }

        public Task<YesNoDialogResult> ShowYesNoModalDialogAsync(string caption, string text, DialogIcon icon = DialogIcon.Question)
        {
            DialogResult dialogResult = MessageBox.Show(
                text,
                caption,
                MessageBoxButtons.YesNo,
                ToMessageBoxIcon(icon)
            );

            return Task.FromResult(ToYesNoDialogResult(dialogResult));
        }
        
        public Task<OKCancelDialogResult> ShowOKCancelModalDialogAsync(string caption, string text, DialogIcon icon = DialogIcon.Question)
        {
            DialogResult dialogResult = MessageBox.Show(
                text,
                caption,
                MessageBoxButtons.OKCancel,
                ToMessageBoxIcon(icon)
            );

            return Task.FromResult(ToOKCancelDialogResult(dialogResult));
        }

        public Task<CheckboxDialogResult> ShowCheckboxDialogAsync(string caption, string message, string checkboxCaption, DialogIcon icon = DialogIcon.Question)
        {
            // ToSystemIcon has no case for DialogIcon.None, so passing None here throws, unlike
            // the message-box methods.
            using (CheckboxDialog dialog = new CheckboxDialog(caption, message, checkboxCaption, ToSystemIcon(icon)))
            {
                DialogResult dialogResult = dialog.ShowDialog();
                
                // IsCheckboxChecked is read inside the using block, before the dialog is disposed.
                CheckboxDialogResult checkboxDialogResult = ToCheckboxDialogResult(dialogResult, dialog.IsCheckboxChecked);
                return Task.FromResult(checkboxDialogResult);
            }
        }

        private static MessageBoxIcon ToMessageBoxIcon(DialogIcon icon)
        {
            switch (icon)
            {
                case DialogIcon.None:
                    return MessageBoxIcon.None;
                case DialogIcon.Question:
                    return MessageBoxIcon.Question;
                case DialogIcon.Error:
                    return MessageBoxIcon.Error;
                case DialogIcon.Warning:
                    return MessageBoxIcon.Warning;
                case DialogIcon.Information:
                    return MessageBoxIcon.Information;
                default:
                    throw new NotSupportedException($"Encountered unsupported DialogIcon value {icon}");
            }
        }

        private static Bitmap ToSystemIcon(DialogIcon icon)
        {
            switch (icon)
            {
                case DialogIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                case DialogIcon.Error:
                    return SystemIcons.Error.ToBitmap();
                case DialogIcon.Warning:
                    return SystemIcons.Warning.ToBitmap();
                case DialogIcon.Information:
                    return SystemIcons.Information.ToBitmap();
                default:
                    throw new NotSupportedException($"Encountered unsupported DialogIcon value {icon}");
            }
        }
        
        private static YesNoDialogResult ToYesNoDialogResult(DialogResult result)
        {
            switch (result)
            {
                case DialogResult.Yes:
                    return YesNoDialogResult.Yes;
                case DialogResult.No:
                    return YesNoDialogResult.No;
                // A None result is reported as NoPress instead of being treated as a refusal.
                case DialogResult.None:
                    return YesNoDialogResult.NoPress;
                default:
                    throw new NotSupportedException($"Encountered unsupported DialogResult value {result}");
            }
        }

        private static OKCancelDialogResult ToOKCancelDialogResult(DialogResult result)
        {
            switch (result)
            {
                case DialogResult.OK:
                    return OKCancelDialogResult.OK;
                case DialogResult.Cancel:
                    return OKCancelDialogResult.Cancel;
                // Mirrors ToYesNoDialogResult: a None result becomes NoPress, and any other
                // unmapped value throws.
                case DialogResult.None:
                    return OKCancelDialogResult.NoPress;
                default:
                    throw new NotSupportedException($"Encountered unsupported DialogResult value {result}");
            }
        }

        private static CheckboxDialogResult ToCheckboxDialogResult(DialogResult dialogResult, bool isChecked)
        {
            // Unlike ToYesNoDialogResult, this never throws: every result other than Yes,
            // including Cancel or None, counts as No.
            YesNoDialogResult result = dialogResult == DialogResult.Yes
                ? YesNoDialogResult.Yes
                : YesNoDialogResult.No;
            
            // The checkbox state is reported independently of the button, so a No answer can still
            // carry Checked.
            CheckboxResult checkboxResult = isChecked ? CheckboxResult.Checked : CheckboxResult.Unchecked;

            return new CheckboxDialogResult(result, checkboxResult);
        }
        
        public void SetCursor(Cursor cursor)
        {
            System.Windows.Forms.Cursor newCursor;
            switch (cursor)
            {
                case Cursor.Default:
                    newCursor = System.Windows.Forms.Cursors.Default;
                    break;
                case Cursor.Wait:
                    newCursor = System.Windows.Forms.Cursors.WaitCursor;
                    break;
                // Any cursor value without its own case falls back to the default arrow rather
                // than throwing.
                default:
                    newCursor = System.Windows.Forms.Cursors.Default;
                    break;
            }

            // Setting Cursor.Current changes the cursor only until WinForms next updates it, for
            // example on mouse movement.
            System.Windows.Forms.Cursor.Current = newCursor;
        }

        public Task<(string newFilepath, string originalFilepath)> GetOfflineUpdateFilePaths()
        {
            // The form is constructed with both file names null.
            using (WorkbookOverrideForm workbookOverrideForm = new WorkbookOverrideForm(null, null))
            {
                if (workbookOverrideForm.ShowDialog() == DialogResult.OK)
                {
                    // The tuple order is the new file first and the original second, matching the
                    // declared element names.
                    return Task.FromResult((workbookOverrideForm.NewFileName, workbookOverrideForm.OriginalFileName));
                }
                // When the dialog is closed with anything but OK, both paths are null, so callers
                // must check for null before using them.
                return Task.FromResult(((string) null, (string) null));
            }
        }
    }
}
