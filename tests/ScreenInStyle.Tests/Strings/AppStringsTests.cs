using System.Reflection;
using ScreenInStyleCommon.Resources.Strings;
using Xunit;

namespace ScreenInStyle.Tests.Strings;

public class AppStringsTests
{
    [Fact]
    public void EveryKeyReturnsText()
    {
        var properties = typeof(AppStrings).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string))
            .ToList();

        Assert.Equal(263, properties.Count);
        Assert.All(properties, p => Assert.False(string.IsNullOrWhiteSpace((string?)p.GetValue(null)), p.Name));
    }

    // Keys the callers pass to string.Format must hold a placeholder for each argument.
    [Theory]
    [InlineData(nameof(AppStrings.screenPosition), 1)]
    [InlineData(nameof(AppStrings.allSerialNumberProductName), 1)]
    [InlineData(nameof(AppStrings.monitorFirmwareUpdateApproxMinutes), 1)]
    [InlineData(nameof(AppStrings.hotkeyDetailInputPort), 1)]
    [InlineData(nameof(AppStrings.hotkeyDetailColorMode), 1)]
    [InlineData(nameof(AppStrings.hotkeyDetailInputPortWithScreen), 2)]
    public void FormatKeysShowEveryArgument(string key, int argumentCount)
    {
        var arguments = Enumerable.Range(0, argumentCount).Select(i => (object)$"<arg{i}>").ToArray();

        var text = string.Format(AppStrings.ResourceManager.GetString(key)!, arguments);

        Assert.All(arguments, a => Assert.Contains((string)a, text));
    }
}
