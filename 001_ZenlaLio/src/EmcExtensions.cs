using System;

namespace ZenlaLio
{
    public static class EmcExtensions
    {
        /// <summary>
        /// Only Supported counts; every other FunctionSupport value yields false.
        /// </summary>
        public static bool IsSupported(this Emc.FunctionSupport support)
        {
            return support == Emc.FunctionSupport.Supported;
        }

        /// <summary>
        /// Both PbyP and PinP show two screens. Any mode not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static uint ScreenCount(this Emc.SplitDisplayMode mode)
        {
            switch (mode)
            {
                case Emc.SplitDisplayMode.Single:
                    return 1;
                case Emc.SplitDisplayMode.PbyP:
                case Emc.SplitDisplayMode.PinP:
                    return 2;
                case Emc.SplitDisplayMode.Mode_3PbyP:
                    return 3;
                case Emc.SplitDisplayMode.Mode_4PbyP:
                    return 4;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }
    }
}
