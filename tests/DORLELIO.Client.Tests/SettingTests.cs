/*
 * Checks that LoadSetting writes pda_setting.xml with its defaults in a folder that lacks it, then
 * reads the file again on each later call.
 */
using System;
using System.IO;
using DORLELIO.Client.Manager;
using Xunit;

namespace PdaRelay.Tests
{
    public class SettingTests
    {
        [Fact]
        public void LoadSetting_WritesDefaultsWhereMissing_ThenReadsTheFile()
        {
            // A new empty temp folder guarantees no setting file exists yet.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            try
            {
                Assert.Equal(30, PdaSettingManager.GetInstance().LoadSetting().SocketTimeout);
                string file = Path.Combine(dir, "pda_setting.xml");
                Assert.Contains("<SocketTimeout>30</SocketTimeout>", File.ReadAllText(file));

                // Changing the written 30 to 7 shows the second load reads the file instead of
                // keeping the first result.
                File.WriteAllText(file, File.ReadAllText(file).Replace(">30<", ">7<"));
                Assert.Equal(7, PdaSettingManager.GetInstance().LoadSetting().SocketTimeout);
            }
            finally
            {
                // The other tests rely on the station folder being current, so it is restored even
                // if an assertion fails.
                Station.Enter();
            }
        }
    }
}
