namespace Utility
{
	/// <summary>
	/// Windows virtual key code sent for a switch or button; stored in the .config as a ushort.
	/// </summary>
	public enum VirtualKey : ushort
	{
	}
}
