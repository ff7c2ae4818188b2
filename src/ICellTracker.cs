/*
 * Declares the cell tracker contract: Initialize takes an eMode and a DLL directory, Close ends
 * the session, and the other members set ID offsets, exchange data and return cell info as a
 * CellInfoStr.
 */
using AuroraCellTracker.RenreMex;
using System.Collections.Generic;

namespace AuroraCellTracker {
    public interface ICellTracker {
        // Initialize Cell Tracker
        // eMode: Queue/Callback, DllDirectory:bin\DLLs\LORMEVO
        void Initialize(eMode mode, string dllDirectory);

        // Close Cell Tracker
        void Close();

        // Check Cell Tracker is Connected
        void CheckDllStatus();

        void SetIdComponent(int cellIdStartNo, int cellIdLength, int lotIdStartNo, int lotIdLength);

        void ReceiveData();

        void SendData(string str, bool isSendToUpperSystem = false);
        /// <summary>
        /// Unlike the void overload, this one returns a list and can write back to strPath through
        /// ref.
        /// </summary>
        List<string> SendData(string str, ref string strPath);
        void SendEcsData(string strCellID, string strPath, string strData);

        void SetIPConfig();

        void SetCellInfo(string lotId, string cellId);

        CellInfoStr GetCellInfoStrings();
    }
}
