using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace LisensGen
{

    [Guid("13FE32AD-4BF8-495f-AB4D-6C61BD463EA6"),
        ComVisible(true),
        ClassInterface(ClassInterfaceType.None),
        ProgId("LisensGen.LisensValidator")]
	public class LisensValidator : _LisensValidator
	{
		#region FIELDS
		private LicenseOptions _licenseOptions;
		#endregion

		#region PRIVATE METHODS
		/// <summary>
		/// Makes a 64bit hash
		/// </summary>
		/// <param name="ToBeHashed"></param>
		/// <returns></returns>
		private BitArray64 GetHashAsBitArray64(string ToBeHashed)
		{
            // This must stay identical to LisensGen.GetHashAsBitArray64, or keys made there will
            // not decode here.
            if (ToBeHashed.Length < 4) throw new System.ArgumentException("Invalid input string!");

            int[] hashArray = new int[2];
			hashArray[0] = LisensGen.GetHashCode(ToBeHashed);
			hashArray[1] = LisensGen.GetHashCode(ToBeHashed.Substring(2));

			BitArray64 ba = new BitArray64();
			ba.SetValues(hashArray[0], 0);
			ba.SetValues(hashArray[1], 32);
			
			return ba;
		}
		#endregion

		#region PUBLIC METHODS
		public LicenseOptions PopulateFromLicenseKey(string LicenseOwner, string LicenseKey)
		{
			//decrypt
			BitArray64 ba = GetHashAsBitArray64(LicenseOwner);
			
			BitArray64 array = new BitArray64();
			array.FromString(LicenseKey);
			array.Xor(ba);

			_licenseOptions = new LicenseOptions(array);
			return _licenseOptions;
		}

		public LicenseOptions PopulateFromMergedLicenseKeys(string[] licenseName, string[] licenseKey)
		{
			//decrypt
			BitArray64 ba = GetHashAsBitArray64(licenseName[0]);
			
			BitArray64 array = new BitArray64();
			array.FromString(licenseKey[0]);
			array.Xor(ba);

			LicenseOptions licenseOptions = new LicenseOptions(array, false);
			byte lowestTime = licenseOptions.Time;
			
			// run trought all time options
			for( int i = 1; i < licenseName.Length; i++ )
			{
				BitArray64 ba2 = GetHashAsBitArray64(licenseName[i]);
				BitArray64 array2 = new BitArray64();
				array2.FromString(licenseKey[i]);
				array2.Xor(ba2);

				// bits 16..37 hold the options
				for (byte pos = 16; pos < 38; pos++)
				{
					bool o1 = array.GetValueAsBool(pos);
					bool o2 = array2.GetValueAsBool(pos);
					array.SetValues((o1 || o2), pos);
				}

				bool o_short1 = array.GetValueAsBool(54);
				bool o_short2 = array2.GetValueAsBool(54);
				array.SetValues((o_short1 || o_short2), 54);

				o_short1 = array.GetValueAsBool(55);
				o_short2 = array2.GetValueAsBool(55);
				array.SetValues((o_short1 || o_short2), 55);

				LicenseOptions tmpLO = new LicenseOptions(array2, false);
				// This keeps the greatest Time among all keys.
				if (tmpLO.Time > lowestTime)
				{
					lowestTime = tmpLO.Time;
				}
			}

			LicenseOptions licOpt = new LicenseOptions(array, false);
			// Time is set afterwards because the merged array still holds the first key's Time
			// bits.
			licOpt.Time = lowestTime;

			return licOpt;
		}
		public void MergeLicenseKeys(string[] licenseNames, string[] licenseKeys, out string licenseName, out string licenseKey)
		{
			LicenseOptions licenseOptions = null;
			MergeLicenseKeys(licenseNames, licenseKeys, out licenseName, out licenseKey, out licenseOptions);
		}
		public void MergeLicenseKeys(string[] licenseNames, string[] licenseKeys, out string licenseName, out string licenseKey, out LicenseOptions licenseOptions)
		{
			licenseOptions = PopulateFromMergedLicenseKeys(licenseNames, licenseKeys);

			// The merged key is re-encoded under the first owner name only.
			BitArray64 ba = GetHashAsBitArray64(licenseNames[0]);
			ba.Xor(licenseOptions.ToBitArray64(true));
			
			licenseName = licenseNames[0];
			licenseKey	= ba.ToString();
		}

		public bool CheckLicense(string LicenseOwner, string LicenseKey, int majorVersion)
		{
			try
			{
				//decrypt
				BitArray64 ba = GetHashAsBitArray64(LicenseOwner);
			
				BitArray64 array = new BitArray64();
				array.FromString(LicenseKey);
				array.Xor(ba);

				LicenseOptions licenseOptions = new LicenseOptions(array);
				// A version 1 key also passes for version 2. Any exception, such as a short owner
				// or a malformed key, gives false.
				return (licenseOptions.MajorVersion >= (byte)majorVersion ||
					(licenseOptions.MajorVersion == 1 && majorVersion == 2));
			}
			catch(Exception)
			{
				return false;
			}
		}

		public bool IsNotDemo(string LicenseOwner, string LicenseKey, int majorVersion)
		{
			try
			{
				//decrypt
				BitArray64 ba = GetHashAsBitArray64(LicenseOwner);
			
				BitArray64 array = new BitArray64();
				array.FromString(LicenseKey);
				array.Xor(ba);

				LicenseOptions licenseOptions = new LicenseOptions(array);
				if(licenseOptions.MajorVersion >= (byte)majorVersion ||
					(licenseOptions.MajorVersion == 1 && majorVersion == 2))
				{
					// A Time of 0 or 7 and above counts as not a demo. A Time of 1..6 counts as a
					// demo.
					return (licenseOptions.Time == 0 || licenseOptions.Time >= 7);
				}
				else
				{
					return false;
				}
			}
			catch(Exception)
			{
				return false;
			}
		}

		public bool LHSPLicensed(string LicenseOwner, string LicenseKey, int majorVersion)
		{	
			try
			{
				//decrypt
				BitArray64 ba = GetHashAsBitArray64(LicenseOwner);
			
				BitArray64 array = new BitArray64();
				array.FromString(LicenseKey);
				array.Xor(ba);

				LicenseOptions licenseOptions = new LicenseOptions(array);
				// Unlike CheckLicense, this has no allowance for version 1 keys when majorVersion
				// is 2.
				if( licenseOptions.MajorVersion >= (byte)majorVersion )
				{
					if(licenseOptions.LHSPSpeech) 
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				return false;
			}
			catch(Exception)
			{
				return false;
			}
		}

		public bool DictionaryLicensed(string LicenseOwner, string LicenseKey, int majorVersion)
		{	
			try
			{
				//decrypt
				BitArray64 ba = GetHashAsBitArray64(LicenseOwner);
			
				BitArray64 array = new BitArray64();
				array.FromString(LicenseKey);
				array.Xor(ba);

				LicenseOptions licenseOptions = new LicenseOptions(array);
				if( licenseOptions.MajorVersion >= (byte)majorVersion )
				{
					if(licenseOptions.DictionaryNbNN) 
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				return false;
			}
			catch(Exception)
			{
				return false;
			}
		}

		public void SaveLicense(string dest, string name, string key, int majorVersion)
		{
			// An invalid key writes no file and reports nothing.
			if(CheckLicense(name, key, majorVersion))
			{
				LicenseOptions options = this.PopulateFromLicenseKey(name, key);
				this.SaveLicenseFile(dest, name, key, options.LicenseNo.ToString());
			}
		}

		#endregion

		/// <summary>
		/// Creates the License file
		/// </summary>
		private void SaveLicenseFile(string dest, string name, string key, string licenseNo)
		{
			try
			{
				// FileMode.Create replaces any existing TPLic.lic. The file holds three lines:
				// name, key, license number.
				FileStream fs = new FileStream(Path.Combine(dest, "TPLic.lic"), FileMode.Create, FileAccess.Write);
				StreamWriter streamWriter = new StreamWriter(fs, Encoding.UTF8);
				streamWriter.WriteLine(name);
				streamWriter.WriteLine(key);
				streamWriter.WriteLine(licenseNo);
				streamWriter.Flush();
				streamWriter.Close();
				fs.Close();
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
	}
}
