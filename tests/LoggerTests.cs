/*
 * Redirects Console.Out to check that Logger.Warn writes its level, the HardwareService name and
 * the message to the console.
 */
using System;
using System.IO;
using Utility.Logging;
using Xunit;

namespace Tests
{
	public class LoggerTests
	{
		[Fact]
		public void Warn_ReachesTheConsoleWithItsLevelAndMessage()
		{
			TextWriter console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Logger.Warn("Temperature is high.");
			}
			finally
			{
				// Restored in finally so a throwing Warn cannot leave later output captured.
				Console.SetOut(console);
			}

			Assert.Contains("WARN HardwareService", output.ToString());
			Assert.Contains("Temperature is high.", output.ToString());
		}
	}
}
