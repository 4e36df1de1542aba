using System;

namespace LisensGen
{
	/// <summary>
	/// Summary description for LisensGen.
	/// </summary>
	public class LisensGen
	{
		#region PRIVATE METHODS
		/// <summary>
		/// Makes a 64bit hash
		/// </summary>
		/// <param name="ToBeHashed"></param>
		/// <returns></returns>
		private BitArray64 GetHashAsBitArray64(string ToBeHashed)
		{
            // Owners shorter than 4 characters are rejected. A null owner throws
            // NullReferenceException.
            if (ToBeHashed.Length < 4) throw new ArgumentException("Invalid input string!");

            int[] hashArray = new int[2];
			hashArray[0] = GetHashCode(ToBeHashed);
			hashArray[1] = GetHashCode(ToBeHashed.Substring(2));

			BitArray64 ba = new BitArray64();
			// This is the 64-bit pad: the hash of the whole owner in bits 0..31, and the hash of
			// the owner without its first two characters in bits 32..63. XOR with the same pad
			// both encodes and decodes.
			ba.SetValues(hashArray[0], 0);
			ba.SetValues(hashArray[1], 32);
			
			return ba;
		}
		#endregion

		#region PUBLIC METHODS
		public bool IsNewVersion(string LicenseOwner, string LicenseKey)
		{
			//decrypt
			BitArray64 ba = GetHashAsBitArray64(LicenseOwner);
			
			BitArray64 array = new BitArray64();
			array.FromString(LicenseKey);
			array.Xor(ba);
			
			byte majorVersion = array.GetValueAsByte(46);
			return (majorVersion == 0);
		}

		public ILicenseOptions PopulateFromLicenseKey(string LicenseOwner, string LicenseKey, string[] options = null)
		{
			//decrypt
			BitArray64 ba = GetHashAsBitArray64(LicenseOwner);
			
			BitArray64 array = new BitArray64();
			array.FromString(LicenseKey);
			array.Xor(ba);

            byte majorVersion = array.GetValueAsByte(46);
            // Major version 0 marks the LicenseOptionsExt layout, which needs the option names to
            // assign bits 16 and up.
            if (majorVersion == 0 && options == null) throw new ArgumentException("Parameter for new key can not be 0", "options");

			if (majorVersion == 0) return new LicenseOptionsExt(array, options);
			return new LicenseOptions(array);

		}
		public string GetLicenseKey(string LicenseOwner, ILicenseOptions options)
		{
			BitArray64 ba = GetHashAsBitArray64(LicenseOwner);
			ba.Xor(options.ToBitArray64(true));

			return ba.ToString();
		}

		/// <summary>
		/// Gets a Hashcode as integer
		/// </summary>
		/// <param name="theString"></param>
		/// <returns></returns>
		unsafe public static int GetHashCode(string theString)
		{
			fixed(char* str = theString)
			{
				int hash = 352654597;
				int hash2 = hash;
				// Each int read covers two UTF-16 characters, so one loop pass consumes four
				// characters. With an odd length the last read includes the string's terminating
				// null character.
				int* ptr_int = (int*) str;
				int len = theString.Length;
			
				while(len > 0)
				{
					hash = ((hash << 5) + hash + (hash >> 27)) ^ *ptr_int;

					if(len <= 2) break;

					hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ *(ptr_int+1);
					ptr_int += 2;
					len -= 4;
				}
				// Arithmetic is unchecked, so overflow wraps.
				return (hash + (hash2 * 1566083941));
			}
			
		}
		#endregion
	}
}
