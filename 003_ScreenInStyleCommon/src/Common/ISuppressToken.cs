/*
 * Contract with two calls that turn suppression on and off.
 */
namespace ScreenInStyleCommon.Common;

public interface ISuppressToken
{
    void Suppress();
    void Unsuppress();
}
