/*
 * Holds six on/off flags for an NVMe device, all false until set: readiness of the device,
 * controller, admin queue and data buffer, plus logging and command-history switches. The
 * controller, admin queue and data buffer flags also have a text form for display.
 */
namespace Zalmetra.Core.Hardware
{
    public class DeviceStatus
    {
        private bool _devStatus;
        private bool _ctrlStatus;
        private bool _adminQStatus;
        private bool _dataBufferStatus;

        /// <summary>
        /// These two are public fields behind Logging and CommandHistory, so writing the field or
        /// the property changes the same value.
        /// </summary>
        public bool _logging;
        public bool _commandHistory;

        public DeviceStatus() {
            _devStatus = false;
            _ctrlStatus = false;
            _adminQStatus = false;
            _dataBufferStatus = false;
            _logging = false;
            _commandHistory = false;
        }
        public bool DevStatus {
            get { return _devStatus; }
            set { _devStatus = value; }
        }
        public bool CtrlStatus {
            get { return _ctrlStatus; }
            set { _ctrlStatus = value; }
        }
        public bool AdminQStatus {
            get { return _adminQStatus; }
            set { _adminQStatus = value; }
        }
        public bool DataBufferStatus {
            get { return _dataBufferStatus; }
            set { _dataBufferStatus = value; }
        }
        public bool Logging {
            get { return _logging; }
            set { _logging = value; }
        }
        public bool CommandHistory {
            get { return _commandHistory; }
            set { _commandHistory = value; }
        }
        /// <summary>
        /// False gives "Not Ready" and true gives "Ready"; the two text properties below use the
        /// same rule.
        /// </summary>
        public string CtrlStatusText {
            get {
                if (false == _ctrlStatus) {
                    return "Not Ready";
                }
                return "Ready";
            }
        }
        public string AdminQStatusText {
            get {
                if (false == _adminQStatus) {
                    return "Not Ready";
                }
                return "Ready";
            }
        }
        public string DataBufferStatusText {
            get {
                if (false == _dataBufferStatus) {
                    return "Not Ready";
                }
                return "Ready";
            }
        }
    }
}
