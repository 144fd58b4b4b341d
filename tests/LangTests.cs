/*
 * Checks that Lang.Init picks its texts from the current thread's culture and leaves no LangKey
 * without text.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Updater.Tests
{
    public class LangTests
    {
        [Theory]
        [InlineData("ru-RU", "Проверка обновлений...")]
        [InlineData("de-DE", "Checking for updates...")]
        public void Init_PicksTextsByCulture_AndEveryKeyHasText(string culture, string checkForUpdates)
        {
            // The culture is set before Init so that the chosen texts follow it; the de-DE case
            // expects the English string.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            Lang.Init();

            Assert.Equal(checkForUpdates, Lang.GetText(Lang.LangKey.CheckForUpdates));
            foreach (Lang.LangKey key in Enum.GetValues(typeof(Lang.LangKey)))
                Assert.False(string.IsNullOrEmpty(Lang.GetText(key)));
        }
    }
}
