using Zendanix.Belmerel.Shared;

namespace Zendanix.Belmerel.XF
{
	/// <summary>
	/// Provides arguments that are passed when a screen orientation changed event is broadcast
	/// to the BELMEREL infrastructure.
	/// </summary>
	public class ScreenOrientationChangedArgs : BroadcastEventArgs
	{
		/// <summary>
		/// Carries no data; the event type itself signals the orientation change.
		/// </summary>
		public ScreenOrientationChangedArgs() { }
	}
}
