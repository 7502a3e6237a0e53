// Stands in for the VSTO ribbon (Microsoft.Office.Tools.Ribbon): RibbonBase, the factory and the ribbon controls
// with their properties and events. Nothing is drawn: a host lists Tabs/Groups/Items and presses a control
// with PerformClick(); OnLoad() raises the ribbon's Load.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control)
        {
            Control = control;
        }

        public RibbonControl Control { get; }
    }

    public class RibbonUIEventArgs : EventArgs
    {
        public RibbonUIEventArgs(RibbonBase ribbon)
        {
            Ribbon = ribbon;
        }

        public RibbonBase Ribbon { get; }
    }

    public interface IRibbonExtension
    {
        string Name { get; }
        string RibbonType { get; }
    }

    public class RibbonComponentCollection<T> : Collection<T>
    {
    }

    public abstract class RibbonComponent : Component
    {
        public string Name { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// The three layout methods have empty bodies in this stub, unlike VSTO, where they
        /// suspend, resume and run the layout logic of the control.
        /// </summary>
        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public abstract class RibbonBase : RibbonComponent, IRibbonExtension
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        public RibbonFactory Factory { get; }
        public string RibbonType { get; set; }
        public object Context { get; set; }
        public RibbonComponentCollection<RibbonTab> Tabs { get; } = new RibbonComponentCollection<RibbonTab>();

        public event RibbonUIEventHandler Load;

        /// <summary>Raises Load, as Office does once the ribbon is shown.</summary>
        public void OnLoad() => Load?.Invoke(this, new RibbonUIEventArgs(this));
    }

    public class RibbonTab : RibbonComponent
    {
        public string Label { get; set; }
        public string ControlId { get; set; }
        public bool Visible { get; set; } = true;
        public RibbonComponentCollection<RibbonGroup> Groups { get; } = new RibbonComponentCollection<RibbonGroup>();
    }

    public class RibbonGroup : RibbonComponent
    {
        public string Label { get; set; }
        public bool Visible { get; set; } = true;
        public RibbonComponentCollection<RibbonControl> Items { get; } = new RibbonComponentCollection<RibbonControl>();
    }

    public abstract class RibbonControl : RibbonComponent
    {
        public string Label { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public string KeyTip { get; set; }
        public Image Image { get; set; }
        public string OfficeImageId { get; set; }
        public bool ShowImage { get; set; }
        public bool ShowLabel { get; set; } = true;
        public string Description { get; set; }
        public Microsoft.Office.Core.RibbonControlSize ControlSize { get; set; }

        public event RibbonControlEventHandler Click;

        /// <summary>Raises Click, as Office does when the user presses the control.</summary>
        public virtual void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs(this));
    }

    public class RibbonButton : RibbonControl
    {
    }

    public class RibbonToggleButton : RibbonControl
    {
        public bool Checked { get; set; }

        public override void PerformClick()
        {
            // Checked flips before the Click handlers run, so they read the new state, as in
            // Office, where Checked already holds the user's choice when Click fires.
            Checked = !Checked;
            base.PerformClick();
        }
    }

    public class RibbonCheckBox : RibbonToggleButton
    {
    }

    public class RibbonLabel : RibbonControl
    {
    }

    public class RibbonSeparator : RibbonControl
    {
    }

    public class RibbonEditBox : RibbonControl
    {
        public string Text { get; set; }
        public event RibbonControlEventHandler TextChanged;

        public void SetText(string text)
        {
            Text = text;
            TextChanged?.Invoke(this, new RibbonControlEventArgs(this));
        }
    }

    public class RibbonDropDownItem : RibbonComponent
    {
        public string Label { get; set; }
        public Image Image { get; set; }
    }

    public class RibbonDropDown : RibbonControl
    {
        public RibbonComponentCollection<RibbonDropDownItem> Items { get; } = new RibbonComponentCollection<RibbonDropDownItem>();
        public RibbonDropDownItem SelectedItem { get; set; }
        public event RibbonControlEventHandler SelectionChanged;

        public void Select(RibbonDropDownItem item)
        {
            SelectedItem = item;
            SelectionChanged?.Invoke(this, new RibbonControlEventArgs(this));
        }
    }

    /// <summary>A control holding other controls; a dynamic one raises ItemsLoading before it opens.</summary>
    public class RibbonMenu : RibbonControl
    {
        public bool Dynamic { get; set; }
        public RibbonComponentCollection<RibbonControl> Items { get; } = new RibbonComponentCollection<RibbonControl>();
        public event RibbonControlEventHandler ItemsLoading;

        /// <summary>
        /// Open raises ItemsLoading whatever Dynamic holds, while Office raises it only for a menu
        /// whose Dynamic is true.
        /// </summary>
        public void Open() => ItemsLoading?.Invoke(this, new RibbonControlEventArgs(this));
    }

    public class RibbonSplitButton : RibbonMenu
    {
    }

    public class RibbonGallery : RibbonMenu
    {
        public RibbonComponentCollection<RibbonButton> Buttons { get; } = new RibbonComponentCollection<RibbonButton>();
        public RibbonDropDownItem SelectedItem { get; set; }
    }

    public interface RibbonFactory
    {
        RibbonTab CreateRibbonTab();
        RibbonGroup CreateRibbonGroup();
        RibbonButton CreateRibbonButton();
        RibbonToggleButton CreateRibbonToggleButton();
        RibbonCheckBox CreateRibbonCheckBox();
        RibbonLabel CreateRibbonLabel();
        RibbonSeparator CreateRibbonSeparator();
        RibbonEditBox CreateRibbonEditBox();
        RibbonDropDown CreateRibbonDropDown();
        RibbonDropDownItem CreateRibbonDropDownItem();
        RibbonMenu CreateRibbonMenu();
        RibbonSplitButton CreateRibbonSplitButton();
        RibbonGallery CreateRibbonGallery();
    }

    public class RibbonFactoryClass : RibbonFactory
    {
        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
        public RibbonToggleButton CreateRibbonToggleButton() => new RibbonToggleButton();
        public RibbonCheckBox CreateRibbonCheckBox() => new RibbonCheckBox();
        public RibbonLabel CreateRibbonLabel() => new RibbonLabel();
        public RibbonSeparator CreateRibbonSeparator() => new RibbonSeparator();
        public RibbonEditBox CreateRibbonEditBox() => new RibbonEditBox();
        public RibbonDropDown CreateRibbonDropDown() => new RibbonDropDown();
        public RibbonDropDownItem CreateRibbonDropDownItem() => new RibbonDropDownItem();
        public RibbonMenu CreateRibbonMenu() => new RibbonMenu();
        public RibbonSplitButton CreateRibbonSplitButton() => new RibbonSplitButton();
        public RibbonGallery CreateRibbonGallery() => new RibbonGallery();
    }
}
