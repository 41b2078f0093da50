using System.Collections.Generic;

namespace MideLor.fonts
{
	public static partial class DefaultCollection
	{
		/// <summary>
		/// Fills the four icon tables with the keys the app names (menu items, icon labels, the
		/// calendar arrows and the zodiac images). Each key carries its module prefix, because
		/// CoreIconModule.GetIcon is asked with the whole key. The values are the code points of
		/// Font Awesome 6 Free (solid, regular, brands) and of the Material Design Icons font
		/// before release 5, whose code points still fit into one char.
		/// </summary>
		static DefaultCollection()
		{
			AwesomeSolidIcons = new Dictionary<string, char>()
			{
				{ "fas-ad", '\uf641' },
				{ "fas-backward", '\uf04a' },
				{ "fas-bell", '\uf0f3' },
				{ "fas-book", '\uf02d' },
				{ "fas-box-open", '\uf49e' },
				{ "fas-building", '\uf1ad' },
				{ "fas-camera", '\uf030' },
				{ "fas-chart-line", '\uf201' },
				{ "fas-child", '\uf1ae' },
				{ "fas-clock", '\uf017' },
				{ "fas-cog", '\uf013' },
				{ "fas-comment", '\uf075' },
				{ "fas-desktop", '\uf390' },
				{ "fas-download", '\uf019' },
				{ "fas-edit", '\uf044' },
				{ "fas-envelope", '\uf0e0' },
				{ "fas-forward", '\uf04e' },
				{ "fas-home", '\uf015' },
				{ "fas-list", '\uf03a' },
				{ "fas-lock", '\uf023' },
				{ "fas-newspaper", '\uf1ea' },
				{ "fas-rocket", '\uf135' },
				{ "fas-share-alt", '\uf1e0' },
				{ "fas-sync", '\uf021' },
				{ "fas-thumbs-up", '\uf164' },
				{ "fas-user", '\uf007' },
				{ "fas-user-secret", '\uf21b' },
				{ "fas-v", '\u0056' },
			};

			AwesomeRegularIcons = new Dictionary<string, char>()
			{
				{ "far-file-alt", '\uf15c' },
			};

			AwesomeBrandIcons = new Dictionary<string, char>()
			{
				{ "fab-facebook", '\uf09a' },
			};

			MaterialDesignIcons = new Dictionary<string, char>()
			{
				{ "mdi-zodiac-aquarius", '\ufa7d' },
				{ "mdi-zodiac-aries", '\ufa7e' },
				{ "mdi-zodiac-cancer", '\ufa7f' },
				{ "mdi-zodiac-capricorn", '\ufa80' },
				{ "mdi-zodiac-gemini", '\ufa81' },
				{ "mdi-zodiac-leo", '\ufa82' },
				{ "mdi-zodiac-libra", '\ufa83' },
				{ "mdi-zodiac-pisces", '\ufa84' },
				{ "mdi-zodiac-sagittarius", '\ufa85' },
				{ "mdi-zodiac-scorpio", '\ufa86' },
				{ "mdi-zodiac-taurus", '\ufa87' },
				{ "mdi-zodiac-virgo", '\ufa88' },
			};
		}
	}
}
