/*
 * Checks that the first start writes a settings file with every section, and that a later start
 * reads hand edits back.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GTA;
using Xunit;

namespace VehicleDamageMod.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void FirstStartWritesEverySectionAndLaterStartReadsTheEditedFile()
        {
            Drive.Start();
            string text = File.ReadAllText(SettingsIO.SettingsPath);
            foreach (string section in new[] { "[Damage]", "[Stages]", "[Gameplay]", "[HUD]", "[Keys]" })
                Assert.Contains(section, text);
            Assert.Contains("SeatbeltKey=B", text);

            // The invalid number must fall back to the default 15 rather than fail.
            File.WriteAllText(SettingsIO.SettingsPath, text.Replace("SeatbeltKey=B", "SeatbeltKey=J")
                .Replace("FuelConsumptionMultiplier=1", "FuelConsumptionMultiplier=1.5")
                .Replace("BaseDamageMultiplier=15", "BaseDamageMultiplier=abc"));
            var culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as the decimal separator, so reading 1.5 proves that
            // parsing ignores the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Host.Reset();
                var main = new Main();
                Assert.Equal(Keys.J, main.settings.SeatbeltKey);
                Assert.Equal(1.5f, main.settings.FuelConsumptionMultiplier);
                Assert.Equal(15f, main.settings.BaseDamageMultiplier);
                // Loading must keep the edited key in the file.
                Assert.Contains("SeatbeltKey=J", File.ReadAllText(SettingsIO.SettingsPath));
            }
            finally
            {
                // Restoring the culture keeps later tests on this thread unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
