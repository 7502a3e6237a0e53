// Stands in for Office's command bars (Microsoft.Office.Core.CommandBars, CommandBar, CommandBarControl(s),
// CommandBarButton, CommandBarPopup): the context menus an add-in adds controls to. Nothing is drawn; a host
// presses a button with Execute().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface CommandBars : IEnumerable
    {
        CommandBar this[object Index] { get; }
    }

    public interface CommandBar
    {
        string Name { get; }
        CommandBarControls Controls { get; }
        CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null);
    }

    public interface CommandBarControls : IEnumerable
    {
        int Count { get; }
        CommandBarControl this[object Index] { get; }
        CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null);
    }

    public interface CommandBarControl
    {
        string Caption { get; set; }
        string Tag { get; set; }
        string Parameter { get; set; }
        string TooltipText { get; set; }
        bool BeginGroup { get; set; }
        bool Visible { get; set; }
        bool Enabled { get; set; }
        void Delete(object Temporary = null);
    }

    public interface CommandBarButton : CommandBarControl
    {
        int FaceId { get; set; }
        event _CommandBarButtonEvents_ClickEventHandler Click;
        void Execute();
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }

    public class CommandBarsClass : CommandBars
    {
        private readonly Dictionary<string, CommandBarClass> _bars = new Dictionary<string, CommandBarClass>();

        /// <summary>
        /// Any name, known or not, gives a bar, which is created empty on first use; Office raises
        /// an error for a bar name it does not have.
        /// </summary>
        public CommandBar this[object Index]
        {
            get
            {
                var name = Index.ToString();
                if (!_bars.TryGetValue(name, out var bar))
                {
                    _bars[name] = bar = new CommandBarClass(name);
                }
                return bar;
            }
        }

        public IEnumerator GetEnumerator() => _bars.Values.GetEnumerator();
    }

    public class CommandBarClass : CommandBar
    {
        public CommandBarClass(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public CommandBarControls Controls { get; } = new CommandBarControlsClass();

        /// <summary>
        /// Type, Id and Visible are ignored in this stub, so only Tag narrows the search; Office
        /// matches on all of them.
        /// </summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            return Find((CommandBarControlsClass)Controls, Tag as string, Recursive is bool recursive && recursive);
        }

        private static CommandBarControl Find(CommandBarControlsClass controls, string tag, bool recursive)
        {
            foreach (var control in controls.Items)
            {
                if (tag == null || control.Tag == tag)
                {
                    return control;
                }
                if (recursive && control is CommandBarPopup popup && Find((CommandBarControlsClass)popup.Controls, tag, true) is { } found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class CommandBarControlsClass : CommandBarControls
    {
        internal List<CommandBarControlClass> Items { get; } = new List<CommandBarControlClass>();

        public int Count => Items.Count;

        public CommandBarControl this[object Index] =>
            Index is int i ? Items[i - 1] : Items.FirstOrDefault(c => c.Caption == Index.ToString());

        /// <summary>
        /// Id and Temporary are ignored, and any Type other than a popup makes a button; Office
        /// also builds built-in controls by Id and other control types such as edit boxes.
        /// </summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            CommandBarControlClass control = Type is MsoControlType.msoControlPopup
                ? new CommandBarPopupClass(this)
                : new CommandBarButtonClass(this);
            control.Parameter = Parameter as string;
            if (Before is int before && before >= 1 && before <= Items.Count)
            {
                Items.Insert(before - 1, control);
            }
            else
            {
                Items.Add(control);
            }
            return control;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public abstract class CommandBarControlClass : CommandBarControl
    {
        private readonly CommandBarControlsClass _owner;

        protected CommandBarControlClass(CommandBarControlsClass owner)
        {
            _owner = owner;
        }

        public string Caption { get; set; }
        public string Tag { get; set; }
        public string Parameter { get; set; }
        public string TooltipText { get; set; }
        public bool BeginGroup { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;

        public void Delete(object Temporary = null) => _owner.Items.Remove(this);
    }

    public class CommandBarButtonClass : CommandBarControlClass, CommandBarButton
    {
        public CommandBarButtonClass(CommandBarControlsClass owner) : base(owner)
        {
        }

        public int FaceId { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public void Execute()
        {
            var cancel = false;
            Click?.Invoke(this, ref cancel);
        }
    }

    public class CommandBarPopupClass : CommandBarControlClass, CommandBarPopup
    {
        public CommandBarPopupClass(CommandBarControlsClass owner) : base(owner)
        {
        }

        public CommandBarControls Controls { get; } = new CommandBarControlsClass();
    }
}
