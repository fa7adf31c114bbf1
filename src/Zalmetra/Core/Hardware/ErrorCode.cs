/*
 * Two status enums with implicit values counting up from 0: NVME_SUCCESS is 0 and NVME_INVALID_QID
 * is 9; STATUS_NONE is 0 and STATUS_DEVICE_READY is 3.
 */
namespace Zalmetra.Core.Hardware
{
    public enum ErrorCode : uint
    {
        NVME_SUCCESS,
        NVME_UNSUPPORTED,
        NVME_DEVICE_ERROR,
        NVME_OUT_OF_RESOURCES,
        NVME_TIMEOUT,
        NVME_INVALID_PARAMETER,
        NVME_INVALID_CID,
        NVME_INVALID_SLOT,
        NVME_NOT_FOUND,
        NVME_INVALID_QID
    }
    public enum NVMeDeviceStatus : uint
    {
        STATUS_NONE,
        STATUS_ADMINQUEUE_READY,
        STATUS_CONTROLLER_READY,
        STATUS_DEVICE_READY
    }
}
