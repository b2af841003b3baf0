namespace ScreenInStyle.Common.Mac;

/// <summary>
/// ネイティブライブラリのパス
/// </summary>
internal static class LibPath
{
    /// <summary>
    /// SYSTEMライブラリ
    /// </summary>
    public const string LIB_PATH_SYSTEM = "/usr/lib/libSystem.dylib";
    /// <summary> 
    /// Carbonライブラリ
    /// </summary>
    public const string LIB_PATH_CARBON = "/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon";
    /// <summary>
    /// CoreFoundationライブラリ
    /// </summary>
    public const string LIB_PATH_COREFOUNDATION = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
    /// <summary>
    /// ApplicationServicesライブラリ
    /// </summary>
    public const string LIB_PATH_APPLICATIONSERVICE = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";
    /// <summary>
    /// IOKitライブラリ
    /// </summary>
    public const string LIB_PATH_IOKIT = "/System/Library/Frameworks/IOKit.framework/IOKit";
    /// <summary>
    /// CoreAudioライブラリ
    /// </summary>
    public const string LIB_PATH_COREAUDIO = "/System/Library/Frameworks/CoreAudio.framework/CoreAudio";
    /// <summary>
    /// CoreGraphicsライブラリ
    /// </summary>
    public const string LIB_PATH_COREGRAPHICS = "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics";
}
