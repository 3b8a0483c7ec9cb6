/*
 * Checks that UiStrings.Detect maps the current UI culture to a UiLanguage, with zh-HK, zh-MO and
 * zh-Hant also choosing ZhTw. It also checks that every language table keeps its entries in
 * matching positions.
 */
using System.Globalization;
using Xunit;

namespace SnowfieldSetup.Tests;

public class UiStringsTests
{
    [Theory]
    [InlineData("zh-TW", UiLanguage.ZhTw)]
    [InlineData("zh-HK", UiLanguage.ZhTw)]
    [InlineData("zh-MO", UiLanguage.ZhTw)]
    [InlineData("zh-Hant", UiLanguage.ZhTw)]
    [InlineData("zh-CN", UiLanguage.ZhCn)]
    [InlineData("en-US", UiLanguage.En)]
    internal void DetectFollowsTheUiCulture(string culture, UiLanguage expected)
    {
        var saved = CultureInfo.CurrentUICulture;
        // The culture is restored in finally so that a failed assertion doesn't leave the test
        // thread on a different culture.
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            Assert.Equal(expected, UiStrings.Detect());
        }
        finally
        {
            CultureInfo.CurrentUICulture = saved;
        }
    }

    [Fact]
    public void EachLanguageHasItsOwnAlignedTable()
    {
        Assert.Equal("安装", UiStrings.For(UiLanguage.ZhCn).InstallButton);
        Assert.Equal("安裝", UiStrings.For(UiLanguage.ZhTw).InstallButton);
        Assert.Equal("Install", UiStrings.For(UiLanguage.En).InstallButton);
        foreach (var language in Enum.GetValues<UiLanguage>())
        {
            // The tables are positional: a shifted entry would show here first.
            var text = UiStrings.For(language);
            // The language-name labels are the same in every table, each in its own script.
            Assert.Equal(("简体中文", "繁體中文", "English"), (text.Simplified, text.Traditional, text.English));
            foreach (var prompt in new[] { text.UpdatePrompt, text.DowngradePrompt, text.OverwritePrompt })
                Assert.Matches(@"\{0\}.*\{1\}", prompt);
            Assert.Contains("snowfield.exe", text.ShortcutWarning);
        }
    }
}
