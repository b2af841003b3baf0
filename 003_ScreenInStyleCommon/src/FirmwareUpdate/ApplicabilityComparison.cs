using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ScreenInStyleCommon.FirmwareUpdate;

/// <summary>
/// バージョンの比較方法。
/// </summary>
[JsonConverter(typeof(ApplicabilityComparisonConverter))]
public enum ApplicabilityComparison
{
    /// <summary>
    /// id == &lt;FW-Version&gt;
    /// </summary>
    [EnumMember(Value = "eq")]
    Equal,

    /// <summary>
    /// id != &lt;FW-Version&gt;
    /// </summary>
    [EnumMember(Value = "ne")]
    NotEqual,

    /// <summary>
    /// id &lt;= &lt;FW-Version&gt;
    /// </summary>
    [EnumMember(Value = "le")]
    LessThanOrEqual,

    /// <summary>
    /// id &lt; &lt;FW-Version&gt;
    /// </summary>
    [EnumMember(Value = "lt")]
    LessThan,

    /// <summary>
    /// id &gt;= &lt;FW-Version&gt;
    /// </summary>
    [EnumMember(Value = "ge")]
    GreaterThanOrEqual,

    /// <summary>
    /// id &gt; &lt;FW-Version&gt;
    /// </summary>
    [EnumMember(Value = "gt")]
    GreaterThan,
}
