/*
 * Enums used by legacy TTL code, with names kept exactly as declared. direction_t has two values,
 * push_ccw at zero and pull_cw at one. fault_src_t numbers its fault sources from 1 to 22, with
 * FAULT_SRC_INVALID at zero and FAULT_SRC_MAX at 23, one above FAULT_SRC_VCP.
 */
using JetBrains.Annotations;

namespace MIVOTO.Core.Data.Legacy.Enums
{
// ReSharper disable once CheckNamespace

// ReSharper disable InconsistentNaming

    [PublicAPI]
    public enum direction_t
    {
        push_ccw = 0,
        pull_cw = 1
    }

    [PublicAPI]
    public enum fault_src_t
    {
        FAULT_SRC_INVALID = 0,
        FAULT_SRC_CAN = 1,
        FAULT_SRC_COOL = 2,
        FAULT_SRC_NVM = 3,
        FAULT_SRC_POWER = 4,
        FAULT_SRC_STEP = 5,
        FAULT_SRC_SCI = 6,
        FAULT_SRC_TEMP_EXTERNAL = 7,
        FAULT_SRC_TEMP_INTERNAL = 8,
        FAULT_SRC_BATTERY = 9,
        FAULT_SRC_MOTOR = 10,
        FAULT_SRC_FLASH = 11,
        FAULT_SRC_TEMP_MICRO = 12,
        FAULT_SRC_EXT_SUPPLY = 13,
        FAULT_SRC_DIAG = 14,
        FAULT_SRC_DBASE = 15,
        FAULT_SRC_CANCUST = 16,
        FAULT_SRC_IRQ = 17,
        FAULT_SRC_CONTROL = 18,
        FAULT_SRC_ATOD = 19,
        FAULT_SRC_IO = 20,
        FAULT_SRC_MOTOR_B = 21,
        FAULT_SRC_VCP = 22,
        FAULT_SRC_MAX = 23
    }
}
