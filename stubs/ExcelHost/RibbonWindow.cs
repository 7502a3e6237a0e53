// Part of the host example: shows the add-in's ribbon as a window, a row of buttons for each ribbon group, one
// button per ribbon control; a button raises its control's Click (a menu first raises ItemsLoading and lists its
// items). The buttons follow the controls' Label, Enabled and Visible.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace ExcelHost
{
    public class RibbonWindow : Form
    {
        private readonly Dictionary<RibbonControl, Button> buttons = new Dictionary<RibbonControl, Button>();
        private readonly IList<RibbonBase> ribbons;

        public RibbonWindow(IList<RibbonBase> ribbons)
        {
            this.ribbons = ribbons;
            Text = "Excel (host example) - " + string.Join(", ", ribbons.SelectMany(r => r.Tabs).Select(t => t.Label));
            ClientSize = new Size(1100, 420);
            var rows = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true, WrapContents = false };
            foreach (var group in ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups))
            {
                var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
                row.Controls.Add(new Label { Text = group.Label ?? group.Name, Width = 140, TextAlign = ContentAlignment.MiddleLeft });
                foreach (var control in group.Items)
                {
                    row.Controls.Add(CreateButton(control));
                }
                rows.Controls.Add(row);
            }
            Controls.Add(rows);

            var refresh = new Timer { Interval = 300 };
            refresh.Tick += (_, __) => RefreshButtons();
            refresh.Start();
            RefreshButtons();
        }

        /// <summary>Presses the control with that name (as a user's click on it; a disabled control is not pressed).</summary>
        public void Press(string controlName)
        {
            var control = AllControls().FirstOrDefault(c => c.Name == controlName)
                ?? throw new ArgumentException($"The ribbon has no control named {controlName}");
            if (!control.Enabled)
            {
                Console.WriteLine($"{controlName} is disabled: not pressed");
                return;
            }
            Click(control);
        }

        private IEnumerable<RibbonControl> AllControls()
        {
            IEnumerable<RibbonControl> WithItems(RibbonControl control) =>
                new[] { control }.Concat(control is RibbonMenu menu ? menu.Items.SelectMany(WithItems) : Enumerable.Empty<RibbonControl>());
            return ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Items).SelectMany(WithItems);
        }

        private Button CreateButton(RibbonControl control)
        {
            var button = new Button { AutoSize = true, Tag = control };
            button.Click += (_, __) => Click(control);
            buttons[control] = button;
            return button;
        }

        private void Click(RibbonControl control)
        {
            if (control is RibbonMenu menu)
            {
                menu.Open();
                var strip = new ContextMenuStrip();
                foreach (var item in menu.Items)
                {
                    var entry = strip.Items.Add(item.Label ?? item.Name);
                    entry.Enabled = item.Enabled;
                    entry.Click += (_, __) => Click(item);
                }
                if (buttons.TryGetValue(control, out var menuButton))
                {
                    strip.Show(menuButton, new Point(0, menuButton.Height));
                }
                else
                {
                    strip.Show(Cursor.Position); // a menu inside a menu
                }
                if (!(menu is RibbonSplitButton))
                {
                    return;
                }
            }
            try
            {
                control.PerformClick();
            }
            catch (Exception ex)
            {
                // as Excel does with an exception out of an add-in's ribbon callback: the host goes on
                Console.Error.WriteLine($"{control.Name}: the add-in's handler threw {ex.GetType().Name}: {ex.Message}");
            }
        }

        private void RefreshButtons()
        {
            foreach (var pair in buttons)
            {
                pair.Value.Text = pair.Key.Label ?? pair.Key.Name;
                pair.Value.Enabled = pair.Key.Enabled;
                pair.Value.Visible = pair.Key.Visible;
            }
        }
    }
}
