/*
 * Holds one global flag that switches navigation gestures on or off.
 */
namespace MideLor.config {
	public class CoreNavigationConfig {
		public static bool IsGestureEnabled = true;
	}
}
