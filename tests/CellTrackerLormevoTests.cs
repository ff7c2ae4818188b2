/*
 * Exercises CellTrackerLormevo against the library in the test output folder, judging results by
 * Trace text and stored cell IDs. Every test gets its own tracker with lot at 0/5 and cell at 5/5,
 * and starts with an empty trace. Each test closes the library afterwards. The static constructor
 * first records what a failed load from the temp folder traces.
 */
using AuroraCellTracker.RenreMex;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AuroraCellTracker.Tests {
    // One class: the stand-in DLL is one per process, so these tests run one at a time
    public class CellTrackerLormevoTests : IDisposable {
        /// <summary>
        /// Shared by all tests, and each constructor clears it, so a test sees only its own lines.
        /// </summary>
        static readonly StringWriter trace = new StringWriter();
        static readonly string missingDllTrace;
        readonly ICellTracker tracker = new CellTrackerLormevo();

        // Runs before any test loads the DLL
        static CellTrackerLormevoTests() {
            Trace.Listeners.Add(new TextWriterTraceListener(trace));
            // The temp folder is expected to lack the library, so Initialize traces a load error.
            // That text is saved before any test clears the writer.
            new CellTrackerLormevo().Initialize(eMode.Queue, Path.GetTempPath());
            missingDllTrace = trace.ToString();
        }

        public CellTrackerLormevoTests() {
            trace.GetStringBuilder().Clear();
            tracker.SetIdComponent(5, 5, 0, 5);
        }

        public void Dispose() {
            tracker.Close();
        }

        void AssertCell(string lotId, string cellId) {
            Assert.Equal(lotId, tracker.GetCellInfoStrings().LotId);
            Assert.Equal(cellId, tracker.GetCellInfoStrings().CellId);
        }

        [Fact]
        public void QueueReceivesEveryRecord() {
            tracker.Initialize(eMode.Queue, AppContext.BaseDirectory);
            tracker.SendData("LOT01CELL1");
            tracker.SendData("LOT02CELL2");
            tracker.ReceiveData();
            AssertCell("LOT02", "CELL2");

            tracker.SendData("LOT03");
            // "LOT03" is too short for the cell range, so an error is traced and the IDs from
            // LOT02CELL2 survive.
            tracker.ReceiveData();
            Assert.Contains("in SetCellInfo", trace.ToString());
            AssertCell("LOT02", "CELL2");
        }

        [Fact]
        public void CallbackReceivesOnSend() {
            tracker.Initialize(eMode.Callback, AppContext.BaseDirectory);
            tracker.SendData("LOT04CELL4");
            // No ReceiveData here, because in Callback mode the record must reach OnReceive before
            // SendData returns.
            AssertCell("LOT04", "CELL4");
        }

        [Fact]
        public void UpperSystemGetsLines() {
            tracker.Initialize(eMode.Queue, AppContext.BaseDirectory);
            tracker.SendData("TO UPPER", true);
            tracker.SendEcsData("CELL5", "CELL5.txt", "OK");
            // Only the last two lines of the upper-system file are compared, so lines left by
            // earlier runs don't matter.
            Assert.Equal(new[] { "TO UPPER", "CELL5,CELL5.txt,OK" }, File.ReadAllLines("Lormevo_upper.txt")[^2..]);
        }

        [Fact]
        public void SendDataWritesLinesToFile() {
            tracker.SetCellInfo("LOT06", "CELL6");
            string folder = Directory.CreateTempSubdirectory().FullName;
            string path = folder;
            Assert.Equal(new[] { "a", "b", "c" }, tracker.SendData("a\r\nb\nc", ref path));
            // The folder came back through ref as <folder>/<cell ID>.txt.
            Assert.Equal(Path.Combine(folder, "CELL6.txt"), path);
            Assert.Equal(new[] { "a", "b", "c" }, File.ReadAllLines(path));

            string file = path;
            // path now names a file, so it is used as it is and its contents are replaced.
            tracker.SendData("d", ref path);
            Assert.Equal(file, path);
            Assert.Equal(new[] { "d" }, File.ReadAllLines(path));
        }

        [Fact]
        public void StatusFollowsOpenAndClose() {
            Assert.Contains("in Initialize", missingDllTrace);
            tracker.Initialize(eMode.Queue, AppContext.BaseDirectory);
            tracker.CheckDllStatus();
            tracker.SetIPConfig();
            Assert.DoesNotContain("in SetIPConfig", trace.ToString());
            Assert.Contains("Lormevo Connected", trace.ToString());

            // After Close, the status check, LV_Send and LV_SetIP all report failure through
            // trace.
            tracker.Close();
            tracker.CheckDllStatus();
            tracker.SendData("LOT07CELL7");
            tracker.SetIPConfig();
            Assert.Contains("Lormevo Disconnected", trace.ToString());
            Assert.Contains("Error[LV_Send failed] in SendData", trace.ToString());
            Assert.Contains("Error[LV_SetIP failed] in SetIPConfig", trace.ToString());
        }
    }
}
