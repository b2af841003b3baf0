/*
 * Extension helpers that turn Emc enum values into direct answers: whether a function is
 * supported, how many screens a split mode shows, and which FineContrast modes allow auto EcoView
 * or contrast, colour temperature or gamma changes. Each helper only tests its argument and keeps
 * no state.
 */
using System;

namespace ZenlaLio
{
    public static class EmcExtensions
    {
        /// <summary>
        /// Only the exact Supported member returns true; every other FunctionSupport value gives
        /// false.
        /// </summary>
        public static bool IsSupported(this Emc.FunctionSupport support)
        {
            return support == Emc.FunctionSupport.Supported;
        }

        public static uint ScreenCount(this Emc.SplitDisplayMode mode)
        {
            // PbyP and PinP both count as two screens; any unlisted value, such as an out-of-range
            // cast integer, throws ArgumentOutOfRangeException.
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

        /// <summary>
        /// Colour modes whose brightness auto EcoView may drive: the user modes and the preset
        /// picture modes.
        /// </summary>
        public static bool IsAutoEcoViewAvailable(this Emc.FineContrast mode)
        {
            return mode is Emc.FineContrast.User1 or Emc.FineContrast.User2 or Emc.FineContrast.Paper or Emc.FineContrast.Text
                or Emc.FineContrast.Movie or Emc.FineContrast.Game or Emc.FineContrast.Picture or Emc.FineContrast.CINEMA;
        }

        /// <summary>
        /// Only four modes qualify, all within the auto EcoView set, so Paper, Game, Picture and
        /// CINEMA return false here.
        /// </summary>
        public static bool IsContrastAdjustable(this Emc.FineContrast mode)
        {
            return mode is Emc.FineContrast.User1 or Emc.FineContrast.User2 or Emc.FineContrast.Text or Emc.FineContrast.Movie;
        }

        /// <summary>
        /// Accepts exactly the same eight modes as IsAutoEcoViewAvailable.
        /// </summary>
        public static bool IsColorTemperatureAdjustable(this Emc.FineContrast mode)
        {
            return mode is Emc.FineContrast.User1 or Emc.FineContrast.User2 or Emc.FineContrast.Paper or Emc.FineContrast.Text
                or Emc.FineContrast.Movie or Emc.FineContrast.Game or Emc.FineContrast.Picture or Emc.FineContrast.CINEMA;
        }

        /// <summary>
        /// Unlike contrast, Game qualifies here but Text does not.
        /// </summary>
        public static bool IsGammaAdjustable(this Emc.FineContrast mode)
        {
            return mode is Emc.FineContrast.User1 or Emc.FineContrast.User2 or Emc.FineContrast.Movie or Emc.FineContrast.Game;
        }
    }
}
