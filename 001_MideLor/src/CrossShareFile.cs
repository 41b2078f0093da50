/*
 * Lazily creates one IShareFile implementation on the first read of Current and returns that same
 * instance afterwards.
 */
using System;
using MideLor.interfaces;
using Xamarin.Forms;
using System.Linq;
using MideLor;

namespace MideLor
{
	/// <summary>
	/// Initializer for CrossShareFile.
	/// </summary>
	public class CrossShareFile
	{

		/// <summary>
		/// Current plugin implementation to use
		/// </summary>
		public static IShareFile Current
		{
			get
			{
				// With PublicationOnly, threads that race on the first read may each run
				// CreateShareFile. Only one result is stored, and every caller then gets that
				// instance.
				var ret = Implementation.Value;
				if (ret == null)
				{
					throw NotImplementedInReferenceAssembly();
				}
				return ret;
			}
		}

		static Lazy<IShareFile> Implementation = new Lazy<IShareFile>(() => CreateShareFile(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

		/// <summary>
		///  Creates new share file instance.
		/// </summary>
		static IShareFile CreateShareFile()
		{
			return new ShareFileImplementation();
		}

		internal static Exception NotImplementedInReferenceAssembly()
		{
			return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
		}
	}
}
