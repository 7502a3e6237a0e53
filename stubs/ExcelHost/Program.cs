// The host example: a stand-in for Excel as the add-in's host. It creates the stand-in Excel application, starts
// the add-in as the VSTO runtime does (ThisAddIn, its Startup, the ribbon through Globals.Factory and the ribbon's
// Load), opens the workbook files given on the command line, and shows the ribbon as a window with one button per
// ribbon control, which raises that control's Click. For scripted runs:
//   ExcelHost.exe [workbook.xlsx ...] [--press controlName | --wait seconds]... [--exit-after seconds]
// presses the named controls, in order (waiting where asked), once the window is shown, and closes the host after the
// given seconds.
// The host ends when the add-in quits Excel (Application.Quit).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using RalmeVel;

namespace ExcelHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var files = new List<string>();
            var presses = new List<string>();
            int? exitAfterSeconds = null;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--press":
                    case "--wait":
                        presses.Add(args[i] + " " + args[++i]);
                        break;
                    case "--exit-after":
                        exitAfterSeconds = int.Parse(args[++i]);
                        break;
                    default:
                        files.Add(args[i]);
                        break;
                }
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            // as Excel does with an exception out of an add-in's (async) handler: the host goes on
            System.Windows.Forms.Application.ThreadException += (_, e) => Console.Error.WriteLine($"The add-in threw {e.Exception.GetType().Name}: {e.Exception.Message}");
            var excel = new ApplicationClass();
            var addIn = new ThisAddIn(new ApplicationFactoryClass(), new HostServices(excel));
            addIn.RunStartup();
            var ribbons = addIn.GetRibbons().OfType<RibbonBase>().ToList();
            foreach (var ribbon in ribbons)
            {
                ribbon.OnLoad();
            }

            foreach (var file in files)
            {
                excel.Workbooks.Open(System.IO.Path.GetFullPath(file));
            }

            using (var window = new RibbonWindow(ribbons))
            {
                window.Shown += async (_, __) =>
                {
                    foreach (var step in presses.Select(p => p.Split(' ')))
                    {
                        if (step[0] == "--wait")
                        {
                            await System.Threading.Tasks.Task.Delay(int.Parse(step[1]) * 1000);
                            continue;
                        }
                        Console.WriteLine($"Pressing {step[1]}");
                        window.Press(step[1]);
                    }
                };
                var quitWatch = new Timer { Interval = 500 };
                quitWatch.Tick += (_, __) => { if (excel.HasQuit) window.Close(); };
                quitWatch.Start();
                if (exitAfterSeconds.HasValue)
                {
                    var timer = new Timer { Interval = exitAfterSeconds.Value * 1000 };
                    timer.Tick += (_, __) => window.Close();
                    timer.Start();
                }
                System.Windows.Forms.Application.Run(window);
            }

            addIn.RunShutdown();
            return 0;
        }

        /// <summary>The host items the add-in asks its host for: Excel's Application.</summary>
        private class HostServices : IServiceProvider
        {
            private readonly ApplicationClass excel;

            public HostServices(ApplicationClass excel)
            {
                this.excel = excel;
            }

            public object GetService(Type serviceType) =>
                serviceType == typeof(Microsoft.Office.Interop.Excel.Application) ? excel : null;
        }
    }
}
