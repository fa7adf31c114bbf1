/*
 * Records a named memory region for an NVMeDevice by physical address, logical address and size,
 * mapping it into virtual memory when needed. Valid tells whether a logical address is available,
 * and the parameterless constructor leaves it false.
 */
namespace Zalmetra.Core.Hardware
{
    public class PermanentMem
    {
        private ulong _phyAddress;
        private ulong _logAddress;
        private int _size;
        private string _name = "";
        private bool _valid;
        private NVMeDevice _dev;

        public PermanentMem()
        {
            _phyAddress = 0;
            _logAddress = 0;
            _size = 0;
            _name = "";
        }
        public PermanentMem(NVMeDevice dev, string name, int size, ulong phy, ulong log = 0)
        {
            _dev = dev;
            _phyAddress = phy;
            _logAddress = log;
            _size = size;
            _name = name;
            // A log of 0 asks the driver wrapper to map size bytes at phy and write the virtual
            // address into _logAddress; a nonzero log is kept and marked valid without any
            // mapping.
            if (log == 0 && Wrapper.ZalmetraMonWrapper.MapPhysicalToVirtual(_phyAddress, (ulong)_size, ref _logAddress) == false)
            {
                _valid = false;
                return;
            }
            _valid = true;
        }
        public bool Valid { get { return _valid; } }
        public ulong PhysicalAddress { get { return _phyAddress; } }
        public ulong LogicalAddress { get { return _logAddress; } }
        public int Size { get { return _size; } }
        public string Name { get { return _name; } }
    }
}
