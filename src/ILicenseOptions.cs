using System;
using System.Runtime.InteropServices;

namespace LisensGen
{
	/// <summary>
	/// Summary description for ILicenseOptions.
	/// </summary>
	[Guid("986621A4-9C56-4912-849F-1668EA064DAB")]
	public interface ILicenseOptions
	{
		#region PROPERTIES
		ushort LicenseNo
		{
			get;
			set;
		}

		byte Time
		{
			get;
			set;
		}
		#endregion

		#region METHODS
		/// <summary>
		/// In LicenseOptionsExt the checksum is bits 56..63 of ToBitArray64 and is checked when
		/// populating.
		/// </summary>
		byte GetChecksum();
		BitArray64 ToBitArray64(bool includeChecksum = true);
		bool IsNullLicense();
		#endregion

		#region PROPERTY BOOLS (only in 2.0)
		/// <summary>
		/// In LicenseOptionsExt unknown keys read false, and setting one does nothing.
		/// </summary>
		bool this[string key]
		{
			get;
			set;
		}
		#endregion

		#region GETTERS (only in 2.0)
		string[] Options(bool all);
		byte MajorVersion { get; }
		#endregion
	}
}
