/*
 * Lists services as fixed integer codes, with 0 standing for no specific service and three names
 * sharing that value.
 */
namespace Model.Data
{
    public enum ServiceEnum
    {
        Undefined = 0,
        Cell = 1,
        Cell_View = 2,
        Pda = 3,
        Sim = 4,
        /// <summary>
        /// The value 5 is skipped, so the codes are not a dense range and cannot be used as array
        /// indexes.
        /// </summary>
        Device = 6,
        DeviceLite = 7,
        DSPocket = 8,
        DDS = 9,
        /// <summary>
        /// The values 10 and 11 are also skipped.
        /// </summary>
        LINK2 = 12,
        IRP = 13,
        DSIM = 14,
        CSUpdater = 15,
        CSUpdaterTest = 16,
        DSBOX = 17,
        PR = 18,
        CASECONVERTER = 19,
        DSVIEWER = 20,
        /// <summary>
        /// Names the other parts use: None asks for the basic (common) edition.
        /// </summary>
        None = Undefined,
        /// <summary>
        /// Undefined, None and NONE all equal 0, so ToString on 0 may return any of the three
        /// names.
        /// </summary>
        NONE = Undefined,
        /// <summary>
        /// Numbering continues from DSVIEWER (20), because the aliases above add no new values.
        /// </summary>
        Firebird = 21,
        GPS = 22,
        Other = 23,
        DeviceSeizure = 24,
        LogicalEvidence = 25,
        Old = 26,
        CommonService = 27,
        PDSMagic = 28,
        CSEService = 29,
        PDSService = 30,
        DemoService = 31,
        NarcoService = 32,
        NarcoMedia = 33,
        NarcoMobile = 34,
        VACService = 35,
        Old_Sim = 36,
        Old_DS = 37,
        Old_DSViewer = 38,
        Old_DSLite = 39,
        Old_D_Pocket = 40,
        Old_FreeStyle = 41,
        Old_CS_Update_DS_Lite = 42,
        Old_CS_Update_DS_Viewer = 43,
    }
}
