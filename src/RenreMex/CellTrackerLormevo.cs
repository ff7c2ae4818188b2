/*
 * Wraps a native tracking library behind ICellTracker and loads it from a folder chosen in
 * Initialize. Fixed-size records arrive either through ReceiveData polling in Queue mode or
 * through OnReceive in Callback mode. Each record's text is cut into a lot ID and cell ID, and the
 * latest pair is kept for GetCellInfoStrings and for file names. Public methods catch their own
 * exceptions and report them, like native results of 0, only as Trace lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace AuroraCellTracker.RenreMex {
    /// <summary>
    /// Lormevo cell tracker, driven through the vendor's Lormevo.dll.
    /// </summary>
    public class CellTrackerLormevo : ICellTracker {
        /// <summary>
        /// The native side calls this with a pointer to one record and its size in bytes.
        /// </summary>
        delegate void LormevoCallback(IntPtr p, int nbyteSize);

        /// <summary>
        /// The int-returning calls signal failure with 0, and the methods below trace that case and
        /// carry on.
        /// </summary>
        [DllImport("Lormevo.dll")] static extern int LV_Open(int mode, LormevoCallback callback);
        [DllImport("Lormevo.dll")] static extern void LV_Close();
        [DllImport("Lormevo.dll")] static extern int LV_IsConnected();
        [DllImport("Lormevo.dll")] static extern int LV_Read(byte[] data, int nbyteSize);
        [DllImport("Lormevo.dll")] static extern int LV_Send(string data, int toUpper);
        [DllImport("Lormevo.dll")] static extern int LV_SetIP(string ip);

        // Directory the DLL is loaded from
        static string dllDirectory = "";
        /// <summary>
        /// Set in Initialize, and only Queue makes ReceiveData read anything.
        /// </summary>
        eMode mode;
        // Kept so the collector keeps it alive while the DLL holds it
        LormevoCallback callback;
        /// <summary>
        /// Start indexes and lengths into a record's text, used by Substring in SetCellInfo, and
        /// all 0 until SetIdComponent runs.
        /// </summary>
        int cellIdStartNo, cellIdLength, lotIdStartNo, lotIdLength;
        /// <summary>
        /// A struct, so GetCellInfoStrings hands out a copy that later records don't change.
        /// </summary>
        CellInfoStr cellInfo;

        static CellTrackerLormevo() {
            // Every DllImport in this assembly loads the requested name from dllDirectory, so the
            // folder must be set before the first native call. Initialize does that just ahead of
            // LV_Open, and a missing file makes the load throw, which Initialize traces.
            NativeLibrary.SetDllImportResolver(typeof(CellTrackerLormevo).Assembly,
                (name, assembly, searchPath) => NativeLibrary.Load(Path.Combine(dllDirectory, name)));
        }

        public void Initialize(eMode mode, string dllDirectory) {
            try {
                this.mode = mode;
                CellTrackerLormevo.dllDirectory = dllDirectory;
                callback = OnReceive;
                if(LV_Open((int)mode, callback) == 0) Trace.WriteLine("Error[LV_Open failed] in Initialize");
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in Initialize");
            }
        }

        public void Close() {
            try {
                LV_Close();
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in Close");
            }
        }

        public void CheckDllStatus() {
            try {
                // Only a result of exactly 1 counts as connected, and any other value prints
                // Disconnected.
                Trace.WriteLine(LV_IsConnected() == 1 ? "Lormevo Connected" : "Lormevo Disconnected");
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in CheckDllStatus");
            }
        }

        public void SetIdComponent(int cellIdStartNo, int cellIdLength, int lotIdStartNo, int lotIdLength) {
            try {
                this.cellIdStartNo = cellIdStartNo;
                this.cellIdLength = cellIdLength;
                this.lotIdStartNo = lotIdStartNo;
                this.lotIdLength = lotIdLength;
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in SetIdComponent");
            }
        }

        public void ReceiveData() {
            try {
                // In Callback mode the DLL hands each record to OnReceive
                if(mode != eMode.Queue) return;
                var record = new BinaryTypeStructLormevo();
                byte[] data = new byte[Marshal.SizeOf(typeof(BinaryTypeStructLormevo))];
                // Drains the queue: each read that fills the whole buffer is parsed and applied,
                // and a short read ends the loop. Only the last full record's IDs remain, so after
                // LOT01CELL1 and LOT02CELL2 one call leaves LOT02 and CELL2.
                while(LV_Read(data, data.Length) == data.Length) {
                    record.SelfStructFromByte(data);
                    SetCellInfo(record);
                }
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in ReceiveData");
            }
        }

        void OnReceive(IntPtr p, int nbyteSize) {
            var record = new BinaryTypeStructLormevo();
            // Parses the record handed over by the library and updates the IDs the same way the
            // queue path does.
            record.IntptrToBinaryTypeStructLormevo(p, nbyteSize);
            SetCellInfo(record);
        }

        // Cut lot ID and cell ID out of a received record
        void SetCellInfo(BinaryTypeStructLormevo record) {
            try {
                string str = record.ToString();
                // A text too short for either range makes Substring throw before anything is
                // stored. With lot 0/5 and cell 5/5, "LOT03" yields a lot but fails on the cell,
                // so the previous pair stays.
                SetCellInfo(str.Substring(lotIdStartNo, lotIdLength), str.Substring(cellIdStartNo, cellIdLength));
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in SetCellInfo");
            }
        }

        public void SendData(string str, bool isSendToUpperSystem = false) {
            try {
                // The flag reaches the library as 1 or 0, and a result of 0 is traced rather than
                // thrown.
                if(LV_Send(str, isSendToUpperSystem ? 1 : 0) == 0) Trace.WriteLine("Error[LV_Send failed] in SendData");
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in SendData");
            }
        }

        // Writes the lines to strPath, or to <cell ID>.txt where strPath is a folder
        public List<string> SendData(string str, ref string strPath) {
            var lines = new List<string>();
            try {
                // "\r\n" is listed before "\n", so Windows endings go whole instead of leaving a
                // trailing \r: "a\r\nb\nc" gives a, b, c, and empty input gives one empty line.
                lines = str.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
                // An existing folder is replaced, through ref, by <folder>/<CellId>.txt. A second
                // call with the same variable then writes to that file and replaces its contents.
                if(Directory.Exists(strPath)) strPath = Path.Combine(strPath, cellInfo.CellId + ".txt");
                File.WriteAllLines(strPath, lines);
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in SendData");
            }

            // After a failure the caller still gets whatever lines were split, or an empty list.
            return lines;
        }

        public void SendEcsData(string strCellID, string strPath, string strData) {
            try {
                // Joins the fields with commas and sends them with the upper-system flag, so
                // CELL5, CELL5.txt and OK become "CELL5,CELL5.txt,OK".
                SendData(strCellID + "," + strPath + "," + strData, true);
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in SendEcsData");
            }
        }

        public void SetIPConfig() {
            try {
                // Takes the first IPv4 unicast address that is not loopback, in interface order.
                // If none exists, First throws and only a trace line results.
                IPAddress ip = NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(nic => nic.GetIPProperties().UnicastAddresses).Select(unicast => unicast.Address)
                    .First(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address));
                if(LV_SetIP(ip.ToString()) == 0) Trace.WriteLine("Error[LV_SetIP failed] in SetIPConfig");
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in SetIPConfig");
            }
        }

        public void SetCellInfo(string lotId, string cellId) {
            try {
                cellInfo.LotId = lotId;
                cellInfo.CellId = cellId;
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in SetCellInfo");
            }
        }

        public CellInfoStr GetCellInfoStrings() {
            return cellInfo;
        }
    }
}
