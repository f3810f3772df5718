namespace MIVOTO.Core.Data.Legacy.Enums {
    /// <summary>
    /// LabVIEW message commands, sent as 16 bits, high byte first. Names are also parsed from
    /// controller information elements and compatibility variable names at run time.
    /// </summary>
    public enum lv_cmd_t {
        LV_FAULT_COUNT,
        LV_FAULT_GET_TYPE,
        LV_FAULT_GET_TIME,
        LV_UNLOCK_ID,
        LV_SUPPORTED_CMDS,
        LV_PART_NUMBER,
        lv_Get_Hot_Time,
        LV_SERIAL_NUMBER_HIGH,
        LV_SERIAL_NUMBER,
        LV_MIVOTO_SERIAL_NUMBER,
        LV_CONFIG_NUMBER,
        LV_APPLICATION_NUMBER,
        LV_KOMPONENT_SWNUM,
        LV_SW_NUMBER,
        LV_SW_CHECKSUM,
        LV_CONFIG_CHECKSUM,
        LV_SW_VERSION,
        LV_TOOL_NUMBER
    }
}
