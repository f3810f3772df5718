/*
 * Action codes take values from zero in declared order, so LV_MAX, listed last, is 11, the count
 * of codes above it.
 */
namespace MIVOTO.Core.Data.Legacy.Enums
{
    public enum lv_action_t
    {
        LV_READ,
        LV_WRITE,
        LV_TEST,
        LV_TEST_RSP_OK,
        LV_TEST_RSP_FAILED,
        LV_RSP_SUCCESS,
        LV_RSP_FAILED,
        LV_SET_MANUAL,
        LV_RSP_LOCKED,
        LV_RSP_LOCKED2,
        LV_RSP_SUCCESS_BLOCK_DATA,
        LV_MAX
    }
}
