namespace ScreenInStyle.Hotkey;

/// <summary>
/// ホットキーのキー指定に使用する値。
/// 
/// 先頭が数字のキーにはDをつけている。
/// </summary>
public enum Keys : ushort
{
    /// <summary>
    /// Aキー
    /// </summary>
    A = 1,
    /// <summary>
    /// Bキー
    /// </summary>
    B = 2,
    /// <summary>
    /// Cキー
    /// </summary>
    C = 3,
    /// <summary>
    /// Dキー
    /// </summary>
    D = 4,
    /// <summary>
    /// Eキー
    /// </summary>
    E = 5,
    /// <summary>
    /// Fキー
    /// </summary>
    F = 6,
    /// <summary>
    /// Gキー
    /// </summary>
    G = 7,
    /// <summary>
    /// Hキー
    /// </summary>
    H = 8,
    /// <summary>
    /// Iキー
    /// </summary>
    I = 9,
    /// <summary>
    /// Jキー
    /// </summary>
    J = 10,
    /// <summary>
    /// Kキー
    /// </summary>
    K = 11,
    /// <summary>
    /// Lキー
    /// </summary>
    L = 12,
    /// <summary>
    /// Mキー
    /// </summary>
    M = 13,
    /// <summary>
    /// Nキー
    /// </summary>
    N = 14,
    /// <summary>
    /// Oキー
    /// </summary>
    O = 15,
    /// <summary>
    /// Pキー
    /// </summary>
    P = 16,
    /// <summary>
    /// Qキー
    /// </summary>
    Q = 17,
    /// <summary>
    /// Rキー
    /// </summary>
    R = 18,
    /// <summary>
    /// Sキー
    /// </summary>
    S = 19,
    /// <summary>
    /// Tキー
    /// </summary>
    T = 20,
    /// <summary>
    /// Uキー
    /// </summary>
    U = 21,
    /// <summary>
    /// Vキー
    /// </summary>
    V = 22,
    /// <summary>
    /// Wキー
    /// </summary>
    W = 23,
    /// <summary>
    /// Xキー
    /// </summary>
    X = 24,
    /// <summary>
    /// Yキー
    /// </summary>
    Y = 25,
    /// <summary>
    /// Zキー
    /// </summary>
    Z = 26,

    /// <summary>
    /// 0キー
    /// </summary>
    D0 = 0x1E,
    /// <summary>
    /// 1キー
    /// </summary>
    D1 = 0x1F,
    /// <summary>
    /// 2キー
    /// </summary>
    D2 = 0x20,
    /// <summary>
    /// 3キー
    /// </summary>
    D3 = 0x21,
    /// <summary>
    /// 4キー
    /// </summary>
    D4 = 0x22,
    /// <summary>
    /// 5キー
    /// </summary>
    D5 = 0x23,
    /// <summary>
    /// 6キー
    /// </summary>
    D6 = 0x24,
    /// <summary>
    /// 7キー
    /// </summary>
    D7 = 0x25,
    /// <summary>
    /// 8キー
    /// </summary>
    D8 = 0x26,
    /// <summary>
    /// 9キー
    /// </summary>
    D9 = 0x27,

    /// <summary>
    /// 特殊キー
    /// </summary>
    SpecialVolumeMute = 0x7D1,
    /// <summary>
    /// 特殊キー
    /// </summary>
    SpecialVolumeUp = 0x7D2,
    /// <summary>
    /// 特殊キー
    /// </summary>
    SpecialVolumeDown = 0x7D3,
    /// <summary>
    /// 特殊キー
    /// </summary>
    SpecialBrightnessUp = 0x7D4,
    /// <summary>
    /// 特殊キー
    /// </summary>
    SpecialBrightnessDown = 0x7D5
}
