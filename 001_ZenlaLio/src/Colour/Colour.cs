using System;

namespace ZenlaLio.Colour;

/// <summary>
/// Colour conversions (BT.709 / sRGB primaries, CIE 1976 L*a*b*) used by the gain panel.
/// </summary>
public static class ConversionMatrix
{
    /// <summary>
    /// Linear RGB (0..1) to XYZ (white Y = 100).
    /// </summary>
    public static readonly double[,] BT709_RGB2XYZ =
    {
        { 41.2453, 35.7580, 18.0423 },
        { 21.2671, 71.5160,  7.2169 },
        {  1.9334, 11.9193, 95.0227 },
    };

    /// <summary>
    /// XYZ (white Y = 100) to linear RGB (0..1).
    /// </summary>
    public static readonly double[,] BT709_XYZ2RGB =
    {
        {  3.2405000e-2, -1.5372000e-2, -4.9854000e-3 },
        { -9.6925000e-3,  1.8760000e-2,  4.1556000e-4 },
        {  5.5647000e-4, -2.0404000e-3,  1.0573000e-2 },
    };

    internal static (double, double, double) Multiply(double[,] m, double a, double b, double c)
        => (m[0, 0] * a + m[0, 1] * b + m[0, 2] * c,
            m[1, 0] * a + m[1, 1] * b + m[1, 2] * c,
            m[2, 0] * a + m[2, 1] * b + m[2, 2] * c);
}

public readonly record struct RGB(double R, double G, double B)
{
    public XYZ RGB2XYZ(double[,] matrix)
    {
        var (x, y, z) = ConversionMatrix.Multiply(matrix, R, G, B);
        return new XYZ(x, y, z);
    }
}

/// <summary>
/// XYZ tristimulus values; x and y hold the chromaticity once computed (<see cref="XYZ2xy"/>, <see cref="FromYxy"/>).
/// </summary>
public readonly record struct XYZ(double X, double Y, double Z, double x = 0, double y = 0)
{
    /// <summary>
    /// Chromaticity x = X / (X + Y + Z), y = Y / (X + Y + Z); Y is kept.
    /// </summary>
    public XYZ XYZ2xy()
    {
        double sum = X + Y + Z;
        return this with { x = X / sum, y = Y / sum };
    }

    /// <summary>
    /// Luminance <paramref name="Y"/> with the chromaticity of <paramref name="xy"/>.
    /// </summary>
    public static XYZ FromYxy(double Y, XYZ xy) => new(0, Y, 0, xy.x, xy.y);

    /// <summary>
    /// X, Y, Z from Y, x, y.
    /// </summary>
    public XYZ Yxy2XYZ() => this with { X = x * Y / y, Z = (1 - x - y) * Y / y };

    public CIELAB XYZ2Lab(XYZ white)
    {
        static double f(double t) => t > 216.0 / 24389 ? Math.Cbrt(t) : (24389.0 / 27 * t + 16) / 116;
        double fx = f(X / white.X), fy = f(Y / white.Y), fz = f(Z / white.Z);
        return CIELAB.FromLab(116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz));
    }

    public RGB XYZ2RGB(double[,] matrix)
    {
        var (r, g, b) = ConversionMatrix.Multiply(matrix, X, Y, Z);
        return new RGB(r, g, b);
    }
}

public readonly record struct CIELAB(double L, double a, double b)
{
    public static CIELAB FromLab(double L, double a, double b) => new(L, a, b);

    public XYZ Lab2XYZ(XYZ white)
    {
        static double finv(double t) => t * t * t > 216.0 / 24389 ? t * t * t : (116 * t - 16) * 27 / 24389;
        double fy = (L + 16) / 116;
        double fx = fy + a / 500;
        double fz = fy - b / 200;
        return new XYZ(white.X * finv(fx), white.Y * finv(fy), white.Z * finv(fz));
    }
}
