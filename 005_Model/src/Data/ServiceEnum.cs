namespace Model.Data
{
    /// <summary>
    /// Values are explicit and have gaps at 5, 10 and 11, so each name keeps a fixed number; never
    /// renumber existing members.
    /// </summary>
    public enum ServiceEnum
    {
        Undefined = 0,
        Cell = 1,
        Cell_View = 2,
        Pda = 3,
        Sim = 4,
        Device = 6,
        DeviceLite = 7,
        DSPocket = 8,
        DDS = 9,
        LINK2 = 12,
        IRP = 13,
        DSIM = 14,
        CSUpdater = 15,
        CSUpdaterTest = 16,
        DSBOX = 17,
        PR = 18,
        CASECONVERTER = 19,
        DSVIEWER = 20,
    }
}
