namespace Miniscript {  
	public static class HostInfo {
		public static string name;
		public static string info;
		public static double version;
		/// <summary>
		/// Static, so one selected device is shared by every script in the process; it is null
		/// until assigned.
		/// </summary>
		public static Zalmetra.Core.Hardware.NVMeDevice device;
        public delegate void Clear();
    }

	// A function used for intrinsic methods.
	public delegate Intrinsic.Result IntrinsicCode(TAC.Context context, Intrinsic.Result partialResult);

	// A typedef for an output function.
	public delegate void TextOutputMethod(string output);

	// A typedef for a clear-screen function.
	public delegate void ClearScreenMethod();

    public static class DataMem
    {
		/// <summary>
		/// Null until assigned; physical and logical start at 0.
		/// </summary>
		public static NVMeCraft.Hardware.DataMemory256K dataMem;
		public static double physical;
		public static double logical;
    }

}
