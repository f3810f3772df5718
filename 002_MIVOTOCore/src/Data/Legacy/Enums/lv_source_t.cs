namespace MIVOTO.Core.Data.Legacy.Enums {
    /// <summary>
    /// LV_SRC_MIN and LV_SRC_PC share zero, and LV_SRC_MAX sits one past LV_MOTOR_B, so range
    /// checks treat it as exclusive.
    /// </summary>
    public enum lv_source_t {
        LV_SRC_MIN = 0,
        LV_SRC_PC = LV_SRC_MIN,
        LV_SRC_V4 = 1,
        LV_SRC_CSC = 2,
        LV_SRC_SLAVE = 10,
        LV_SRC_VALVE = 100,
        LV_MOTOR_A = 150,
        LV_MOTOR_B = 151,
        LV_SRC_MAX = 152,

        /// <summary>
        /// Source of a request for a firmware variable, the first free value above LV_SRC_CSC.
        /// </summary>
        lv_source_FIRMWARE = 3
    }
}
