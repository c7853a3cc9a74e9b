using System;
 
namespace NationalInstruments.Internal
{
	/// <summary>
	/// Central store for CVI version info
	/// </summary>
	internal class CVIAssemblyInfo
	{
		/// <summary>
		/// Indicates the start date for "beta" mode. Before this date the dll yields an expiration error. 
		/// </summary>
		internal static readonly DateTime StartDate = new DateTime(2010, 1, 1);
		/// <summary>
		/// Indicates the date after which CVI 2010 is considered "expired". After this date the dll yields an expiration error. 
		/// </summary>
		internal static readonly DateTime ExpireDate = new DateTime(2010, 12, 1);

		public const String Version = "9.1.1.450";

		/// <summary>
		/// The CVI IDE, CVI Assembly, and CVI Code Builder use this method to determine if this is an expired pre-GM release
		/// of CVI. If the CVI IDE is expired then the user should be prompted to install a GM level of the product, otherwise
		/// the code exits.
		/// </summary>
		public static Boolean IsBetaExpired()
		{
			DateTime Now = DateTime.Now;
			return ((Now >= ExpireDate) || (Now < StartDate));
	}
	} // class CVIAssemblyInfo
} // namespace NationalInstruments.Internal
