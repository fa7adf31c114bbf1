/*
 * Defines the numeric codes that describe NVMe commands and their completion status: status code
 * types, generic and command-specific status codes, and the opcodes of I/O and admin commands.
 * Each member's value is the raw number, and its Description attribute holds a readable name that
 * code can fetch through reflection or TypeDescriptor to show a code to a user. A raw number
 * becomes a member by a cast. A number with no member still casts without error, but it prints as
 * digits and fails Enum.IsDefined. In the NVMe completion entry, the status code type says whether
 * a status code is read against the generic list or the command-specific list, so the same number
 * can mean different things.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace NVMeCraft.DataStructure
{
    /// <summary>
    /// The generic status code defined in the completion entry
    /// </summary>
    public enum EnumGenericStatusCode : uint
    {
        /// <summary>
        /// Zero means the command completed without error. A cast of status 0 gives this member,
        /// and it is also the default value of any field of this type.
        /// </summary>
        [Description("Successful Completion")] SUCCESSFUL_COMPLETION = 0x00,
        [Description("Invalid Command Opcode")] INVALID_COMMAND_OPCODE = 0x01,
        [Description("Invalid Field in Command")] INVALID_FIELD_IN_COMMAND = 0x02,
        [Description("Command ID Conflict")] COMMAND_ID_CONFLICT = 0x03,
        [Description("Data Transfer Error")] DATA_TRANSFER_ERROR = 0x04,
        [Description("Commands Aborted due to Power Loss Notification")] COMMANDS_ABORTED_DUE_TO_POWER_LOSS_NOTIFICATION = 0x05,
        [Description("Internal Error")] INTERNAL_ERROR = 0x06,
        [Description("Command Abort Requested")] COMMAND_ABORT_REQUESTED = 0x07,
        [Description("Command Aborted due to SQ Deletion")] COMMAND_ABORTED_DUE_TO_SQ_DELETION = 0x08,
        [Description("Command Aborted due to Failed Fused Command")] COMMAND_ABORTED_DUE_TO_FAILED_FUSED_COMMAND = 0x09,
        [Description("Command Aborted due to Missing Fused Command")] COMMAND_ABORTED_DUE_TO_MISSING_FUSED_COMMAND = 0x0A,
        [Description("Invalid Namespace or Format")] INVALID_NAMESPACE_OR_FORMAT = 0x0B,
        [Description("Command Sequence Error")] COMMAND_SEQUENCE_ERROR = 0x0C,
        [Description("Invalid SGL Segment Descriptor")] INVALID_SGL_SEGMENT_DESCRIPTOR = 0x0D,
        [Description("Invalid Number of SGL Descriptors")] INVALID_NUMBER_OF_SGL_DESCRIPTORS = 0x0E,
        [Description("Data SGL Length Invalid")] DATA_SGL_LENGTH_INVALID = 0x0F,
        [Description("Metadata SGL Length Invalid")] METADATA_SGL_LENGTH_INVALID = 0x10,
        [Description("SGL Descriptor Type Invalid")] SGL_DESCRIPTOR_TYPE_INVALID = 0x11,
        [Description("Invalid Use of Controller Memory Buffer")] INVALID_USE_OF_CONTROLLER_MEMORY_BUFFER = 0x12,
        [Description("PRP Offset Invalid")] PRP_OFFSET_INVALID = 0x13,
        [Description("Atomic Write Unit Exceeded")] ATOMIC_WRITE_UNIT_EXCEEDED = 0x14,
        [Description("Operation Denied")] OPERATION_DENIED = 0x15,
        [Description("SGL Offset Invalid")] SGL_OFFSET_INVALID = 0x16,
        /// <summary>
        /// Naming the reserved code lets a cast of 0x17 resolve to a member instead of printing as
        /// a bare number.
        /// </summary>
        [Description("Reserved")] RESERVED = 0x17,
        [Description("Host Identifier Inconsistent Format")] HOST_IDENTIFIER_INCONSISTENT_FORMAT = 0x18,
        [Description("Keep Alive Timer Expired")] KEEP_ALIVE_TIMER_EXPIRED = 0x19,
        [Description("Keep Alive Timeout Invalid")] KEEP_ALIVE_TIMEOUT_INVALID = 0x1A,
        [Description("Command Aborted due to Preempt and Abort")] COMMAND_ABORTED_DUE_TO_PREEMPT_AND_ABORT = 0x1B,
        [Description("Sanitize Failed")] SANITIZE_FAILED = 0x1C,
        [Description("Sanitize In Progress")] SANITIZE_IN_PROGRESS = 0x1D,
        [Description("SGL Data Block Granularity Invalid")] SGL_DATA_BLOCK_GRANULARITY_INVALID = 0x1E,
        [Description("Command Not Supported for Queue in CMB")] COMMAND_NOT_SUPPORTED_FOR_QUEUE_IN_CMB = 0x1F,
        [Description("Namespace is Write Protected")] NAMESPACE_IS_WRITE_PROTECTED = 0x20,
        [Description("Command Interrupted")] COMMAND_INTERRUPTED = 0x21,
        [Description("Transient Transport Error")] TRANSIENT_TRANSPORT_ERROR = 0x22,
        /// <summary>
        /// The list jumps from 0x22 to 0x80. For example, (EnumGenericStatusCode)0x50 has no name,
        /// so ToString gives "80" and Enum.IsDefined returns false.
        /// </summary>
        [Description("LBA Out of Range")] LBA_OUT_OF_RANGE = 0x80,
        [Description("Capacity Exceeded")] CAPACITY_EXCEEDED = 0x81,
        [Description("Namespace Not Ready")] NAMESPACE_NOT_READY = 0x82,
        [Description("Reservation Conflict")] RESERVATION_CONFLICT = 0x83,
        /// <summary>
        /// 0x84 is the highest named generic code. The uint base type holds any larger status
        /// value, but such a value would print as digits.
        /// </summary>
        [Description("Format In Progress")] FORMAT_IN_PROGRESS = 0x84
    }
    /// <summary>
    /// The Status code defined in the completion entry
    /// </summary>
    public enum EnumCommandSpecificStatusCode : int
    {
        /// <summary>
        /// Unlike the other status lists, this one uses int as its base type, so converting it to
        /// or comparing it with the uint-based enums needs an explicit cast. Its numbers overlap
        /// the generic list: 0x00 is success there but an invalid completion queue here, so a raw
        /// value must be read according to its status code type.
        /// </summary>
        [Description("Completion Queue Invalid")] 
        COMPLETION_QUEUE_INVALID = 0x00,
        [Description("Invalid Queue Identifier")] 
        INVALID_QUEUE_IDENTIFIER = 0x01,
        [Description("Invalid Queue Size")] 
        INVALID_QUEUE_SIZE = 0x02,
        [Description("Abort Command Limit Exceeded")] 
        ABORT_COMMAND_LIMIT_EXCEEDED = 0x03,
        /// <summary>
        /// Naming 0x04 as reserved keeps this list contiguous from 0x00 to 0x25, with no unnamed
        /// value inside that range.
        /// </summary>
        [Description("Reserved")] 
        RESERVED = 0x04,
        [Description("Asynchronous Event Request Limit Exceeded")] 
        ASYNCHRONOUS_EVENT_REQUEST_LIMIT_EXCEEDED = 0x05,
        [Description("Invalid Firmware Slot")] 
        INVALID_FIRMWARE_SLOT = 0x06,
        [Description("Invalid Firmware Image")] 
        INVALID_FIRMWARE_IMAGE = 0x07,
        [Description("Invalid Interrupt Vector")] 
        INVALID_INTERRUPT_VECTOR = 0x08,
        [Description("Invalid Log Page")] 
        INVALID_LOG_PAGE = 0x09,
        [Description("Invalid Format")] 
        INVALID_FORMAT = 0x0A,
        [Description("Firmware Activation Requires Conventional Reset")] 
        FIRMWARE_ACTIVATION_REQUIRES_CONVENTIONAL_RESET = 0x0B,
        [Description("Invalid Queue Deletion")] 
        INVALID_QUEUE_DELETION = 0x0C,
        [Description("Feature Identifier Not Saveable")] 
        FEATURE_IDENTIFIER_NOT_SAVEABLE = 0x0D,
        [Description("Feature Not Changeable")] 
        FEATURE_NOT_CHANGEABLE = 0x0E,
        [Description("Feature Not Namespace Specific")] 
        FEATURE_NOT_NAMESPACE_SPECIFIC = 0x0F,
        [Description("Firmware Activation Requires NVM Subsystem Reset")] 
        FIRMWARE_ACTIVATION_REQUIRES_NVM_SUBSYSTEM_RESET = 0x10,
        [Description("Firmware Activation Requires Controller Level Reset")] 
        FIRMWARE_ACTIVATION_REQUIRES_CONTROLLER_LEVEL_RESET = 0x11,
        [Description("Firmware Activation Requires Maximum Time Violation")] 
        FIRMWARE_ACTIVATION_REQUIRES_MAXIMUM_TIME_VIOLATION = 0x12,
        [Description("Firmware Activation Prohibited")] 
        FIRMWARE_ACTIVATION_PROHIBITED = 0x13,
        [Description("Overlapping Range")] 
        OVERLAPPING_RANGE = 0x14,
        [Description("Namespace Insufficient Capacity")] 
        NAMESPACE_INSUFFICIENT_CAPACITY = 0x15,
        [Description("Namespace Identifier Unavailable")] 
        NAMESPACE_IDENTIFIER_UNAVAILABLE = 0x16,
        /// <summary>
        /// The suffix keeps this member's name distinct from RESERVED in the same enum, because
        /// member names must be unique, while both share the Description text "Reserved".
        /// </summary>
        [Description("Reserved")] 
        RESERVED_17h = 0x17,
        [Description("Namespace Already Attached")] 
        NAMESPACE_ALREADY_ATTACHED = 0x18,
        [Description("Namespace Is Private")] 
        NAMESPACE_IS_PRIVATE = 0x19,
        [Description("Namespace Not Attached")] 
        NAMESPACE_NOT_ATTACHED = 0x1A,
        [Description("Thin Provisioning Not Supported")] 
        THIN_PROVISIONING_NOT_SUPPORTED = 0x1B,
        [Description("Controller List Invalid")] 
        CONTROLLER_LIST_INVALID = 0x1C,
        [Description("Device Self-test In Progress")] 
        DEVICE_SELFTEST_IN_PROGRESS = 0x1D,
        [Description("Boot Partition Write Prohibited")] 
        BOOT_PARTITION_WRITE_PROHIBITED = 0x1E,
        [Description("Invalid Controller Identifier")] 
        INVALID_CONTROLLER_IDENTIFIER = 0x1F,
        [Description("Invalid Secondary Controller State")] 
        INVALID_SECONDARY_CONTROLLER_STATE = 0x20,
        [Description("Invalid Number of Controller Resources")] 
        INVALID_NUMBER_OF_CONTROLLER_RESOURCES = 0x21,
        [Description("Invalid Resource Identifier")] 
        INVALID_RESOURCE_IDENTIFIER = 0x22,
        [Description("Sanitize Prohibited While Persistent Memory Region is Enabled")] 
        SANITIZE_PROHIBITED_WHILE_PERSISTENT_MEMORY_REGION_IS_ENABLED = 0x23,
        [Description("ANA Group Identifier Invalid")] 
        ANA_GROUP_IDENTIFIER_INVALID = 0x24,
        /// <summary>
        /// 0x25 is the last named value, so a cast of 0x26 or above yields an unnamed member.
        /// </summary>
        [Description("ANA Attach Failed")] 
        ANA_ATTACH_FAILED = 0x25
    }
    /// <summary>
    /// The status code type defined in the completion entry
    /// </summary>
    public enum EnumSct : uint
    {
        /// <summary>
        /// Under the NVMe completion layout, type 0 means the status code is read as an
        /// EnumGenericStatusCode and type 1 means it is read as an EnumCommandSpecificStatusCode.
        /// </summary>
        [Description("Generic Command Status")] 
        GENERIC_COMMAND_STATUS = 0x0,
        [Description("Command Specific Status")] 
        COMMAND_SPECIFIC_STATUS = 0x1,
        [Description("Media and Data Integrity Errors")] 
        MEDIADATA_INTEGRITY_ERRORS = 0x2,
        [Description("Path Related Status")] 
        PATH_RELATED_STATUS = 0x3,
        /// <summary>
        /// Values 4 to 6 have no member, so a status code type in that range casts to an unnamed
        /// value. 7 is the only vendor value named.
        /// </summary>
        [Description("Vendor Specific")] 
        VENDOR_SPECIFIC = 0x7
    }
    /// <summary>
    /// The IO commands OPCode supported by current NVME device(Model DC P4800X)
    /// </summary>
    public enum EnumIoOpcode : uint
    {
        /// <summary>
        /// The opcodes are not contiguous. For example, 0x03 and 0x06 have no member and cast to
        /// unnamed values.
        /// </summary>
        [Description("Flush")] 
        Flush = 0x00,
        [Description("Write")] 
        Write = 0x01,
        [Description("Read")] 
        Read = 0x02,
        [Description("Write Uncorrectable")] 
        Write_Uncorrectable = 0x04,
        [Description("Compare")] 
        Compare = 0x05,
        [Description("Write Zeroes")] 
        Write_Zeroes = 0x08,
        [Description("Dataset Management")] 
        Dataset_Management = 0x09,
        [Description("Verify")] 
        Verify = 0x0C,
        [Description("Reservation Register")] 
        Reservation_Register = 0x0D,
        [Description("Reservation Report")] 
        Reservation_Report = 0x0E,
        [Description("Reservation Acquire")] 
        Reservation_Acquire = 0x11,
        [Description("Reservation Release")] 
        Reservation_Release = 0x15,
        /// <summary>
        /// Only 0x80 itself is named at or above 0x80, so a higher opcode such as 0x81 casts to an
        /// unnamed value.
        /// </summary>
        [Description("Vendor specific")] 
        Vendor_Specific = 0x80
    }
    /// <summary>
    /// The admin commands OPCode supported by current NVME device
    /// </summary>
    public enum EnumAdminCdw0Opcode : uint
    {
        /// <summary>
        /// Admin opcodes reuse the numbers of I/O opcodes: 0x01 is Create_IO_Submission_Queue here
        /// but Write in EnumIoOpcode. The queue a command is submitted on decides which enum
        /// applies.
        /// </summary>
        [Description("Delete I/O Submission Queue")]
        Delete_IO_Submission_Queue = 0x00,
        [Description("Create I/O Submission Queue")]
        Create_IO_Submission_Queue = 0x01,
        [Description("Get Log Page")]
        Get_Log_Page = 0x02,
        [Description("Delete I/O Completion Queue")]
        Delete_IO_Completion_Queue = 0x04,
        [Description("Create I/O Completion Queue")]
        Create_IO_Completion_Queue = 0x05,
        [Description("Identify")]
        Identify = 0x06,
        [Description("Abort")]
        Abort = 0x08,
        [Description("Set Features")]
        Set_Features = 0x09,
        [Description("Get Features")]
        Get_Features = 0x0A,
        [Description("Asynchronous Event Request")]
        Asynchronous_Event_Request = 0x0C,
        [Description("Namespace Management")]
        Namespace_Management = 0x0D,
        [Description("Firmware Commit")]
        Firmware_Commit = 0x10,
        [Description("Firmware Image Download")]
        Firmware_Image_Download = 0x11,
        [Description("Device Self test")]
        Device_Self_test = 0x14,
        [Description("Namespace Attachment")]
        Namespace_Attachment = 0x15,
        [Description("Keep Alive")]
        Keep_Alive = 0x18,
        [Description("Directive Send")]
        Directive_Send = 0x19,
        [Description("Directive Receive")]
        Directive_Receive = 0x1A,
        [Description("Virtualization Management")]
        Virtualization_Management = 0x1C,
        [Description("NVMe MI Send")]
        NVMe_MI_Send = 0x1D,
        [Description("NVMe MI Receive")]
        NVMe_MI_Receive = 0x1E,
        [Description("Capacity Management")]
        Capacity_Management = 0x20,
        [Description("Lockdown")]
        Lockdown = 0x24,
        [Description("Doorbell Buffer Config")]
        Doorbell_Buffer_Config = 0x7C,
        [Description("Fabrics Commands")]
        Fabrics_Commands = 0x7F,
        [Description("Format NVM")]
        Format_NVM = 0x80,
        [Description("Security Send")]
        Security_Send = 0x81,
        [Description("Security Receive")]
        Security_Receive = 0x82,
        [Description("Sanitize")]
        Sanitize = 0x84,
        [Description("Get LBA Status")]
        Get_LBA_Status = 0x86,
        /// <summary>
        /// 0xffff lies above the 0x00–0xFF range of a one-byte value, so it never equals an opcode
        /// read from a single byte and cannot collide with any named opcode.
        /// </summary>
        [Description("User Define")]
        UNKNOWN = 0xffff
    }
}
