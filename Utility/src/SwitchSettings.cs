/*
 * In-memory options for one switch, with defaults and a field-by-field copy.
 */
namespace Utility
{
	public class SwitchSettings
	{
		public bool Enabled = true;
		public bool Scan = true;
		public bool Power = true;
		public bool SendInput = false;
		public VirtualKey SendInputValue;

		/// <summary>
		/// A null src resets every field to the initializer defaults above.
		/// </summary>
		public void CopyFrom(SwitchSettings src)
		{
			if (src == null)
			{
				src = new SwitchSettings();
			}
			Enabled = src.Enabled;
			Scan = src.Scan;
			Power = src.Power;
			SendInput = src.SendInput;
			SendInputValue = src.SendInputValue;
		}
	}
}
