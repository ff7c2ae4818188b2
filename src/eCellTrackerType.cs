using AuroraCellTracker.RenreMex;

namespace AuroraCellTracker {
    /// <summary>
    /// Tracker implementations that can be chosen; only Lormevo exists.
    /// </summary>
    public enum eCellTrackerType : int {
        Lormevo,
    }
}
