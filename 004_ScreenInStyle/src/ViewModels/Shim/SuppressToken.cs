/*
 * Implements ISuppressToken with Suppress and Unsuppress methods that perform no action.
 */
using ScreenInStyleCommon.Common;

namespace ScreenInStyle.ViewModels.Shim
{
    public class SuppressToken : ISuppressToken
    {
        public void Suppress()
        {

        }

        public void Unsuppress()
        {
            
        }
    }
}
