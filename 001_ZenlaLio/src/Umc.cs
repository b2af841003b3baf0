namespace ZenlaLio
{
    /// <summary>
    /// Wrapper over the native umc64 library; only static members.
    /// </summary>
    static partial class Umc
    {
    }
}
