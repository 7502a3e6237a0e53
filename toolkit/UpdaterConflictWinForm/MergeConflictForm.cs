/*
 * Shows a modal grid with one row per conflicting cell and turns the ticks into one choice per
 * conflict, in input order. Each row holds the row name, both printed changes and a Keep mine box.
 * ResolveConflicts rebuilds the form's controls on every call, so one form can ask more than once.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Updater.Constructs;

namespace UpdaterConflictWinForm
{
    /// <summary>
    /// Asks the user, for each cell both the user and Lanvora changed, which change to keep.
    /// </summary>
    public class MergeConflictForm : Form, IConflictResolutionGui
    {
        private readonly bool applyToAllByDefault;

        /// <param name="owner">The window the dialog belongs to, or null.</param>
        /// <param name="applyToAllByDefault">Whether the first choice is taken for all the row's conflicts by default.</param>
        public MergeConflictForm(IWin32Window owner, bool applyToAllByDefault)
        {
            // A window that is not a Form gives a null Owner, so the dialog then opens with no
            // owning Form.
            Owner = owner as Form;
            this.applyToAllByDefault = applyToAllByDefault;
            Text = "Dravovo Updater - Merge Conflicts";
        }

        public IList<MergeConflictChoice> ResolveConflicts(IList<IConflictCell> conflictCells)
        {
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            grid.Columns.Add("Row", "Row");
            grid.Columns.Add("Mine", "My change");
            grid.Columns.Add("Lanvora", "Lanvora's change");
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "KeepMine", HeaderText = "Keep mine" });
            foreach (var cell in conflictCells)
            {
                // The final true ticks Keep mine, so an untouched row keeps the user's change.
                grid.Rows.Add(cell.RowName, cell.CustomCellPrettyPrint, cell.NewCellPrettyPrint, true);
            }

            var applyToAll = new CheckBox { Text = "Use the first choice for all", Checked = applyToAllByDefault, Dock = DockStyle.Bottom };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // Clearing first stops controls from an earlier call being stacked under the new ones.
            Controls.Clear();
            Controls.Add(grid);
            Controls.Add(applyToAll);
            Controls.Add(okButton);
            AcceptButton = okButton;
            ClientSize = new Size(640, 320);
            // Blocks until the dialog closes, and the ticks are read only after that.
            ShowDialog(Owner);

            // The ticks are read in row order, which matches the order of conflictCells because
            // rows were added in that order.
            var keepMine = grid.Rows.Cast<DataGridViewRow>().Select(r => (bool)r.Cells["KeepMine"].Value).ToList();
            // When apply-to-all is checked, every conflict takes the first row's tick. For
            // example, ticks false, true, true give three UseLanvoraChange choices.
            return keepMine.Select(k => (applyToAll.Checked ? keepMine.FirstOrDefault() : k)
                    ? MergeConflictChoice.UseMyChange
                    : MergeConflictChoice.UseLanvoraChange)
                .ToList();
        }
    }
}
