using System;
using System.Runtime.InteropServices;

namespace LisensGen
{
	/// <summary>
	/// COM Interop for LisensValidator
	/// </summary>
	[Guid("D6F88E95-8A27-4ae6-B6DE-0542A0FC7038"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _LisensValidator
	{
		/// <summary>
		/// Late-bound COM callers use these DispIds, so changing one breaks them. With
		/// ClassInterfaceType.None, only members listed here are reachable through COM.
		/// </summary>
		[DispId(1)]
		bool CheckLicense(string LicenseOwner, string LicenseKey, int majorVersion);

		[DispId(2)]
		void SaveLicense(string dest, string name, string key, int majorVersion);

		[DispId(3)]
		bool LHSPLicensed(string LicenseOwner, string LicenseKey, int majorVersion);

		[DispId(4)]
		bool DictionaryLicensed(string LicenseOwner, string LicenseKey, int majorVersion);

		[DispId(5)]
		LicenseOptions PopulateFromLicenseKey(string LicenseOwner, string LicenseKey);
	}
}
