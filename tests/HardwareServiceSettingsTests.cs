/*
 * Checks that HardwareServiceSettings survives a save and reload through the application's
 * .config, and that CopyFrom copies by value. The first test starts with no config file, so it
 * also pins down the defaults written for a missing section. The second shows that changing the
 * source after a copy does not reach the copy, and that copying from null gives defaults.
 */
using System.Configuration;
using System.IO;
using Utility;
using Xunit;

namespace Tests
{
	public class HardwareServiceSettingsTests
	{
		[Fact]
		public void LoadFromConfig_WritesMissingSectionWithDefaults_AndReadsBackWhatWasSaved()
		{
			Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			// Deleting the config makes LoadFromConfig meet a missing section and write one with
			// defaults.
			File.Delete(config.FilePath);

			var settings = new HardwareServiceSettings();
			settings.LoadFromConfig();

			// The config is reopened because the object from above was read before LoadFromConfig
			// wrote the file.
			config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			Assert.NotNull(config.Sections["HardwareServiceSettings"]);
			Assert.True(settings.Switch1.Power);
			Assert.True(settings.WindowsHomeKeyEnabled);
			Assert.True(settings.PowerButtonSleep);
			Assert.False(settings.SidewaysSwipeEnabled);

			// Each value set here differs from its default, so a field that failed to save or load
			// would show up below.
			settings.Switch1.SendInput = true;
			settings.Switch1.SendInputValue = (VirtualKey)0x5B;
			settings.Switch2.Scan = false;
			settings.HomeButton.StartProgram = true;
			settings.HomeButton.StartProgramPath = @"C:\Tools\launcher.exe";
			settings.WindowsHomeKeyEnabled = false;
			settings.PowerButtonSleep = false;
			settings.SidewaysSwipeEnabled = true;
			settings.SaveToConfig();

			// A fresh instance makes the asserts read from the file, not from the object that
			// saved it.
			var loaded = new HardwareServiceSettings();
			loaded.LoadFromConfig();
			Assert.True(loaded.Switch1.SendInput);
			Assert.Equal((VirtualKey)0x5B, loaded.Switch1.SendInputValue);
			Assert.False(loaded.Switch2.Scan);
			// Switch2.Enabled was never changed, so it shows that saving Scan false left the
			// switch's other fields alone.
			Assert.True(loaded.Switch2.Enabled);
			Assert.True(loaded.HomeButton.StartProgram);
			Assert.Equal(@"C:\Tools\launcher.exe", loaded.HomeButton.StartProgramPath);
			Assert.False(loaded.WindowsHomeKeyEnabled);
			Assert.False(loaded.PowerButtonSleep);
			Assert.True(loaded.SidewaysSwipeEnabled);
		}

		[Fact]
		public void CopyFrom_CopiesValuesWithoutSharingNestedSettings_AndNullGivesDefaults()
		{
			var source = new HardwareServiceSettings();
			source.Switch2.SendInputValue = (VirtualKey)0x20;
			source.HomeButton.AppSpecificAction = true;
			source.WindowsHomeKeyEnabled = false;
			source.SidewaysSwipeEnabled = true;

			var copy = new HardwareServiceSettings();
			copy.CopyFrom(source);
			// Changing the source after CopyFrom must not reach the copy, so nested switch and
			// home button settings are copied rather than shared.
			source.Switch2.SendInputValue = (VirtualKey)0x21;
			source.HomeButton.AppSpecificAction = false;

			Assert.Equal((VirtualKey)0x20, copy.Switch2.SendInputValue);
			Assert.True(copy.HomeButton.AppSpecificAction);
			Assert.False(copy.WindowsHomeKeyEnabled);
			Assert.True(copy.SidewaysSwipeEnabled);

			// Null resets to defaults: key 0, app-specific action off, Windows home key on,
			// sideways swipe off.
			copy.CopyFrom(null);
			Assert.Equal(default(VirtualKey), copy.Switch2.SendInputValue);
			Assert.False(copy.HomeButton.AppSpecificAction);
			Assert.True(copy.WindowsHomeKeyEnabled);
			Assert.False(copy.SidewaysSwipeEnabled);
		}
	}
}
