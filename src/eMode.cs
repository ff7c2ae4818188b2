/*
 * The two modes passed to ICellTracker.Initialize: Queue and Callback.
 */
namespace AuroraCellTracker {
    public enum eMode : int {
        Queue,
        Callback,
    }
}
