namespace AuroraCellTracker.RenreMex {
    /// <summary>
    /// Lot ID and cell ID of the current cell.
    /// </summary>
    public struct CellInfoStr {
        public string LotId;
        public string CellId;
    }
}
