/*
 * Wraps Office's COM add-in collection and indexes each add-in by its Description text, so callers
 * can connect or disconnect one by that text. The dictionary is filled once in the constructor, so
 * add-ins that appear later are not seen. Both wrapper classes release their COM object with
 * FinalReleaseComObject from a finalizer, so the release happens only when the garbage collector
 * runs it.
 */
using Microsoft.Office.Core;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Interop
{
    public class COMAddIns
    {
        public COMAddIns(Microsoft.Office.Core.COMAddIns comAddIns)
        {
            Self = comAddIns;
            SetupComAddInsDictionary();
        }

        ~COMAddIns()
        {
            if (Self != null)
            {
                Marshal.FinalReleaseComObject(Self);
            }
        }

        public Dictionary<string, COMAddIn> ComAddInsDictionary { get; } = new Dictionary<string, COMAddIn>();

        public Microsoft.Office.Core.COMAddIns Self { get; }

        /// <summary>
        /// An unknown description does nothing and throws nothing.
        /// </summary>
        public void Connect(string description, bool connect)
        {
            if (ComAddInsDictionary.ContainsKey(description))
            {
                ComAddInsDictionary[description].Connect = connect;
            }
        }

        /// <summary>
        /// When two add-ins share a Description, only the first one enumerated is wrapped and kept;
        /// later ones are skipped.
        /// </summary>
        void SetupComAddInsDictionary()
        {
            foreach (Microsoft.Office.Core.COMAddIn comAddIn in this.Self)
            {
                if (!ComAddInsDictionary.ContainsKey(comAddIn.Description))
                {
                    ComAddInsDictionary.Add(comAddIn.Description, new COMAddIn(comAddIn));
                }
            }
        }

    }

    public class COMAddIn
    {
        public COMAddIn(Microsoft.Office.Core.COMAddIn comAddIn)
        {
            Self = comAddIn;
        }

        ~COMAddIn()
        {
            if (Self != null)
            {
                Marshal.FinalReleaseComObject(Self);
            }
        }
        public Microsoft.Office.Core.COMAddIn Self { get; }
        /// <summary>
        /// Reads and writes the live state on the add-in itself, with no cached copy.
        /// </summary>
        public bool Connect
        {
            get
            {
                return Self.Connect;
            }
            set
            {
                Self.Connect = value;
            }
        }
    }
}
