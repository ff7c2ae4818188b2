/*
 * Drives one tracker from the command line. The first argument picks Queue or Callback mode, and
 * each further argument is sent as one record, then read back and printed. Last, it writes two
 * lines to a file named after the last cell ID and reports that file upward.
 */
using AuroraCellTracker.RenreMex;
using System;
using System.Diagnostics;

namespace AuroraCellTracker.Example {
    class Program {
        static void Main(string[] args) {
            // The tracker reports failures only through Trace, so this listener is what shows
            // them.
            Trace.Listeners.Add(new ConsoleTraceListener());
            ICellTracker tracker = new CellTrackerLormevo();
            tracker.Initialize(args[0] == "callback" ? eMode.Callback : eMode.Queue, AppContext.BaseDirectory);
            tracker.CheckDllStatus();
            tracker.SetIPConfig();
            // Lot ID is characters 0 to 4 and cell ID characters 5 to 9, so the record
            // "LOT01CELL1" gives lot LOT01 and cell CELL1.
            tracker.SetIdComponent(5, 5, 0, 5);
            CellInfoStr cellInfo = new CellInfoStr();
            for(int i = 1; i < args.Length; i++) {
                tracker.SendData(args[i]);
                tracker.ReceiveData();
                cellInfo = tracker.GetCellInfoStrings();
                Console.WriteLine("Lot " + cellInfo.LotId + ", cell " + cellInfo.CellId);
            }

            // "." is an existing folder, so the call below rewrites path to ./<cell ID>.txt.
            string path = ".";
            var lines = tracker.SendData("first line\r\nsecond line", ref path);
            Console.WriteLine(path + ": " + lines.Count + " lines");
            tracker.SendEcsData(cellInfo.CellId, path, "OK");
            tracker.Close();
            tracker.CheckDllStatus();
        }
    }
}
