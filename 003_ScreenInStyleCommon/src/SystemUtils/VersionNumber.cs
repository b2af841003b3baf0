namespace ScreenInStyleCommon.SystemUtils;

/// <summary>
/// A four-part version "a.b.c.d", ordered part by part from the left.
/// </summary>
public sealed class VersionNumber : IComparable<VersionNumber>
{
    public int Major { get; }
    public int Minor { get; }
    public int Build { get; }
    public int Revision { get; }

    public VersionNumber(int major, int minor, int build, int revision)
    {
        Major = major;
        Minor = minor;
        Build = build;
        Revision = revision;
    }

    /// <summary>
    /// Parses "a.b.c.d"; missing trailing parts count as 0, and anything that is not a
    /// non-negative number throws FormatException.
    /// </summary>
    public VersionNumber(string text)
    {
        var parts = text.Split('.');
        if (parts.Length > 4)
        {
            throw new FormatException($"Invalid version: {text}");
        }

        var numbers = new int[4];
        for (var i = 0; i < parts.Length; i++)
        {
            if (!int.TryParse(parts[i], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out numbers[i]))
            {
                throw new FormatException($"Invalid version: {text}");
            }
        }

        (Major, Minor, Build, Revision) = (numbers[0], numbers[1], numbers[2], numbers[3]);
    }

    public int CompareTo(VersionNumber? other)
    {
        if (other is null) return 1;
        var result = Major.CompareTo(other.Major);
        if (result == 0) result = Minor.CompareTo(other.Minor);
        if (result == 0) result = Build.CompareTo(other.Build);
        if (result == 0) result = Revision.CompareTo(other.Revision);
        return result;
    }

    public static bool operator <(VersionNumber left, VersionNumber right) => left.CompareTo(right) < 0;

    public static bool operator >(VersionNumber left, VersionNumber right) => left.CompareTo(right) > 0;

    public override bool Equals(object? obj) => obj is VersionNumber other && CompareTo(other) == 0;

    public override int GetHashCode() => HashCode.Combine(Major, Minor, Build, Revision);

    public override string ToString() => $"{Major}.{Minor}.{Build}.{Revision}";
}
