/*
 * Exposes four static string-to-char dictionaries as get-only properties.
 */
using System.Collections.Generic;

namespace MideLor.fonts
{
	public static partial class DefaultCollection
	{
		/// <summary>
		/// Being get-only, this property can be assigned only in this class's static constructor or
		/// an initializer.
		/// </summary>
		public static Dictionary<string, char> AwesomeSolidIcons { get; }
		public static Dictionary<string, char> AwesomeRegularIcons { get; }
		public static Dictionary<string, char> AwesomeBrandIcons { get; }
		public static Dictionary<string, char> MaterialDesignIcons { get; }
	}
}
