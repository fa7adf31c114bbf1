namespace Zalmetra.Core.Utilities
{
    /// <summary>
    /// Delays in milliseconds, as their names state.
    /// </summary>
    public static class DEFINE
    {
        public const int CONTROLLER_ENABLED_CHECK_INTERVAL_5 = 5;
        public const int CONTROLLER_RESET_DELAY_10 = 10;
        public const int NVME_CONTROLLER_ENABLE_DELAY_100 = 100;
    }
}
