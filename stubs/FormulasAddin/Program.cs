// Starts the Dravovo Formulas stand-in (FormulasAddin.cs): FormulasAddin.exe [--port N] workbook.xlsx...
// Connects each workbook that has a CommunicationId to the toolkit (on the port, else the first of 55000-55019 that
// answers; it tries again each second until one does) and prints each message it receives, until stopped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dravovo.Formulas
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int? port = null;
            var addin = new FormulasAddin();
            addin.MessageReceived += Console.WriteLine;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[++i]);
                    continue;
                }

                var id = FormulasAddin.ReadCommunicationId(args[i]);
                if (id == null)
                {
                    Console.WriteLine($"{args[i]}: no CommunicationId, the toolkit has not linked this workbook");
                    continue;
                }

                var printed = new HashSet<string>();
                int? connectedPort = null;
                while (connectedPort == null)
                {
                    foreach (var p in port.HasValue ? new[] { port.Value } : Enumerable.Range(FormulasAddin.FirstPort, 20))
                    {
                        if (addin.ConnectAsync(id, p).Result)
                        {
                            connectedPort = p;
                            break;
                        }
                        if (printed.Add(addin.LastError))
                        {
                            Console.WriteLine(addin.LastError);
                        }
                    }
                    Thread.Sleep(connectedPort == null ? 1000 : 0);
                }
                Console.WriteLine($"{args[i]}: {id} connected to the toolkit on port {connectedPort}");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
