/*
 * Loads HardwareServiceSettings from the .config and prints both switches, the home button and the
 * power flags, then lists the power schemes and stars the active one. With a first argument,
 * switch 1 is set to send that key and the settings are saved before the scheme listing. With a
 * second argument, and only if a scheme is active, that scheme's AC power button action is set to
 * the given value.
 */
using System;
using Utility;
using Utility.Logging;

namespace Example
{
	/// <summary>
	/// Uses the Utility library as the hardware service does. Arguments: the virtual key code that
	/// switch 1 sends, then the active power scheme's power button action on AC power (0 do nothing,
	/// 1 sleep, 2 hibernate, 3 shut down).
	/// </summary>
	internal static class Program
	{
		private static void Main(string[] args)
		{
			Logger.Info("Example started.");

			var settings = new HardwareServiceSettings();
			settings.LoadFromConfig();
			Console.WriteLine("Switch 1: enabled {0}, scan {1}, power {2}, send input {3}, key {4}",
				settings.Switch1.Enabled, settings.Switch1.Scan, settings.Switch1.Power, settings.Switch1.SendInput, (ushort)settings.Switch1.SendInputValue);
			Console.WriteLine("Switch 2: enabled {0}, scan {1}, power {2}, send input {3}, key {4}",
				settings.Switch2.Enabled, settings.Switch2.Scan, settings.Switch2.Power, settings.Switch2.SendInput, (ushort)settings.Switch2.SendInputValue);
			Console.WriteLine("Home button: enabled {0}, Windows key {1}, start program {2} '{3}'",
				settings.HomeButton.Enabled, settings.WindowsHomeKeyEnabled, settings.HomeButton.StartProgram, settings.HomeButton.StartProgramPath);
			Console.WriteLine("Power button sleeps: {0}, sideways swipe: {1}", settings.PowerButtonSleep, settings.SidewaysSwipeEnabled);

			if (args.Length > 0)
			{
				settings.Switch1.SendInput = true;
				// ushort.Parse throws FormatException or OverflowException for anything but a
				// whole number from 0 to 65535, so bad input stops the program before anything is
				// saved; "91" becomes VirtualKey 91.
				settings.Switch1.SendInputValue = (VirtualKey)ushort.Parse(args[0]);
				settings.SaveToConfig();
				Console.WriteLine("Saved: switch 1 sends key {0}", args[0]);
			}

			foreach (PowerScheme scheme in WindowsPowerCfg.GetAllSchemes())
			{
				// The star marks the scheme whose IsActiveScheme flag was set when the list was
				// read.
				Console.WriteLine("Power scheme: {0}{1}", scheme.Name, scheme.IsActiveScheme ? " *" : "");
			}

			PowerScheme active = WindowsPowerCfg.GetCurrentScheme();
			Console.WriteLine("Active scheme: {0}", active == null ? "none" : active.Name);
			// The null check keeps active.ButtonsAndLid from being read when no scheme is active.
			if (active != null && args.Length > 1)
			{
				// args[1] goes on as unparsed text, so it is left to the string overload of
				// ConfigureSetting to judge it; WindowsPowerCfgTests shows a value with a chained
				// command runs nothing.
				WindowsPowerCfg.ConfigureSetting(active, PowerMode.AC, active.ButtonsAndLid.PowerButtonAction, args[1]);
			}
		}
	}
}
