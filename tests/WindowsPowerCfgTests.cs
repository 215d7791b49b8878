/*
 * Calls WindowsPowerCfg against a schemes file the test can read, writing the file first and
 * reading it back afterwards to see what powercfg was told. The tests cover reading the scheme
 * list and active mark, writing AC and DC values, reactivating only a scheme listed as active, and
 * refusing or surviving bad input.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Utility;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Runs WindowsPowerCfg through the cmd.exe and powercfg.exe stand-ins in stubs/, on a schemes
	/// file of each test's own.
	/// </summary>
	public class WindowsPowerCfgTests
	{
		private const string Balanced = "381b4222-f694-41f0-9685-ff5bb260df2e";
		private const string PowerSaver = "a1841308-3541-4fab-bc81-f71556f20b4a";
		private readonly string _schemesFile = Path.GetFullPath("test-schemes.txt");

		public WindowsPowerCfgTests()
		{
			// xUnit makes a new instance for each test, so the variable is set again before every
			// test.
			Environment.SetEnvironmentVariable("POWERCFG_SCHEMES", _schemesFile);
		}

		private void WriteSchemes(string active)
		{
			// Two fixed schemes and then the given last line, which sets the active mark or, when
			// empty, leaves none.
			File.WriteAllLines(_schemesFile, new[] { "scheme " + Balanced + " Balanced", "scheme " + PowerSaver + " Power saver", active });
		}

		[Fact]
		public void GetAllSchemes_ReadsEverySchemeAndTheActiveMark()
		{
			WriteSchemes("active " + PowerSaver);

			var schemes = WindowsPowerCfg.GetAllSchemes().ToList();

			Assert.Equal(new[] { Balanced, PowerSaver }, schemes.Select(s => s.GUID));
			Assert.Equal(new[] { "Balanced", "Power saver" }, schemes.Select(s => s.Name));
			Assert.Equal(new[] { false, true }, schemes.Select(s => s.IsActiveScheme));
			Assert.Equal(PowerSaver, WindowsPowerCfg.GetCurrentScheme().GUID);

			// With no active line, GetCurrentScheme finds no active scheme and returns null.
			WriteSchemes("");
			Assert.Null(WindowsPowerCfg.GetCurrentScheme());
		}

		[Fact]
		public void ConfigureSetting_SetsAcAndDcValues_AndReactivatesOnlyTheActiveScheme()
		{
			WriteSchemes("active " + Balanced);
			var schemes = WindowsPowerCfg.GetAllSchemes().ToList();
			// Another program makes Power saver active after the listing.
			WriteSchemes("active " + PowerSaver);

			var powerButton = schemes[0].ButtonsAndLid.PowerButtonAction;
			// Balanced was active at listing time, so after setting its value it is made active
			// again, replacing the Power saver mark written above.
			WindowsPowerCfg.ConfigureSetting(schemes[0], PowerMode.AC, powerButton, powerButton.Action_Sleep);
			var lidClose = schemes[1].ButtonsAndLid.LidCloseAction;
			// Power saver was listed as not active, so no reactivation follows and Balanced stays
			// active, as the last assert shows.
			WindowsPowerCfg.ConfigureSetting(schemes[1], PowerMode.DC, lidClose, lidClose.Action_Hibernate);

			string[] lines = File.ReadAllLines(_schemesFile);
			// Each recorded line reads mode, scheme GUID, two GUIDs from the setting, then the
			// value: sleep gives 1 and hibernate 2.
			Assert.Contains("AC " + Balanced + " 4f971e89-eebd-4455-a8de-9e59040e7347 7648efa3-dd9c-4e3e-b566-50f929386280 1", lines);
			Assert.Contains("DC " + PowerSaver + " 4f971e89-eebd-4455-a8de-9e59040e7347 5ca83367-6e45-459f-a27b-476b1d01c936 2", lines);
			Assert.Equal(Balanced, WindowsPowerCfg.GetCurrentScheme().GUID);
		}

		[Fact]
		public void ConfigureSetting_RunsNothingForAnUnsafeArgument_ThrowsForANullValue_AndReturnsWhenPowercfgFails()
		{
			WriteSchemes("active " + Balanced);
			PowerScheme scheme = WindowsPowerCfg.GetCurrentScheme();
			string before = File.ReadAllText(_schemesFile);

			// The value carries a second command after &&; the unchanged file shows that neither
			// it nor the setting itself was run.
			WindowsPowerCfg.ConfigureSetting(scheme, PowerMode.AC, scheme.ButtonsAndLid.PowerButtonAction, "1 && powercfg.exe -setActive " + PowerSaver);

			Assert.Equal(before, File.ReadAllText(_schemesFile));
			Assert.Throws<ArgumentNullException>(() => WindowsPowerCfg.ConfigureSetting(scheme, PowerMode.AC, scheme.ButtonsAndLid.PowerButtonAction, null));

			// powercfg fails when the scheme was deleted after the listing; the call still returns.
			File.WriteAllLines(_schemesFile, new[] { "scheme " + PowerSaver + " Power saver" });
			// Powercfg fails because the scheme is gone; Wait would rethrow a failure, so
			// ConfigureSetting must neither throw nor hang past 30 seconds.
			Task configuring = Task.Run(() => WindowsPowerCfg.ConfigureSetting(scheme, PowerMode.AC, scheme.ButtonsAndLid.PowerButtonAction, 1));
			Assert.True(configuring.Wait(TimeSpan.FromSeconds(30)));
		}
	}
}
