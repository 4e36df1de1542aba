using System;

namespace LisensGen
{
	/// <summary>
	/// Holds the attributes for one License including key options
	/// </summary>
	public class LicenseOptionsExt : ILicenseOptions
	{
        #region FIELDS
		private ushort licenseNo;
		private readonly byte majorVersion;
        private byte time;
		private struct Option
		{
			public string field;
			public bool value;
		}
		private Option[] licenseOptions;

		/// <summary>
		/// Lookup is by exact name. With duplicate names the getter returns the first match, while
		/// the setter updates all of them.
		/// </summary>
		public bool this [string key]
		{
			get
			{
				foreach(Option option in licenseOptions)
				{
					if(option.field == key) return option.value;
				}
				return false;
			}
			set 
			{
				for(int i = 0; i < licenseOptions.Length; i++)
				{
					if( licenseOptions[i].field == key ) licenseOptions[i].value = value;
				}
			}
		}

		public string[] Options(bool all = false)
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach( Option option in licenseOptions )
			{
				if(all || option.value) list.Add(option.field);
			}
			return list.ToArray();
		}

		public int OptionsCount
		{
			get { return licenseOptions.Length; }
		}

		/// <summary>
		/// A distinctive number that campains are able to refer to when asking for a license key
		/// Serial No
		/// 0 under majorVersion 1 returns default license key
		/// </summary>
		public ushort LicenseNo
		{
			get { return licenseNo; }
			set { licenseNo = value; }
		}

		/// <summary>
		/// Counter for trial version
		/// days left, or if cp1,2,3 expires
		/// 0 eq forever
		/// </summary>
		public byte Time
		{
			get { return time; }
			set { time = value; }
		}

		/// <summary>
		/// effects cp1,2,3
		/// effects dictionary licenses
		/// </summary>
		public byte MajorVersion
		{
			get { return majorVersion;  }
		}
		#endregion

		#region CONSTRUCTOR
		public LicenseOptionsExt()
		{
		}
        /// <summary>
        /// Simple constructor, will have all options disabled but checksum will not be valid
        /// </summary>
        /// <param name="options"></param>
        public LicenseOptionsExt(string[] options) : this(null, true, options) { }
		/// <summary>
        /// Default constructor, if no options has an options key, will have all disabled, default
        /// </summary>
        /// <param name="options"></param>
        public LicenseOptionsExt(BitArray64 PopulateFrom, string[] options) : this(PopulateFrom, true, options) { }
		/// <summary>
		/// Populates this class from a 64bit array (5 bits for each character).
		/// </summary>
		/// <param name="populateFrom"></param>
		/// <param name="verifyChecksum"></param>
		public LicenseOptionsExt(BitArray64 populateFrom, bool verifyChecksum, string[] options)
		{
			//Setting defaults
            licenseOptions = new Option[options.Length];
            int index = 0;
            // The order of options fixes their bits: option i is bit 16 + i. A null options array
            // throws here.
            foreach(string s in options) licenseOptions[index++] = new Option() { field = s, value = false };

            if (populateFrom == null)
			{
				LicenseNo = 0x0;
				majorVersion = 0x0;
				time = 0x0;
			}
			else 
			{
				// unpack from BitArray
				LicenseNo = populateFrom.GetValueAsUInt16(0);
				// Layout: 0..15 LicenseNo, 16.. options, 38..45 Time, 46..53 major version, 56..63
				// checksum. More than 22 options would share bits with Time.
				majorVersion = populateFrom.GetValueAsByte(46);
				time = populateFrom.GetValueAsByte(38);

				byte pos = 16;
				for (index = 0; index < licenseOptions.Length; index++)
					licenseOptions[index].value = populateFrom.GetValueAsBool(pos++);
				
				// make sure value is uneditated
				if (verifyChecksum)
				{
					byte checkSum = populateFrom.GetValueAsByte(56);
                    // The checksum covers bits 0..55 only, as GetChecksum builds without it.
                    if (checkSum != GetChecksum()) throw new ArgumentException("Invalid checksum!");
				}
			}
		}
		#endregion

		#region PUBLIC GET Members
		/// <summary>
		/// The checksum builds on all values in the class 
		/// except the checksum itself.
		/// </summary>
		/// <returns></returns>
		public byte GetChecksum()
		{
			BitArray64 ToBeHashed = ToBitArray64(false);
			
            // This equals the value ToBitArray64(true) stores, since both hash the string of an
            // array whose bits 56..63 are still zero.
            int hash = LisensGen.GetHashCode(ToBeHashed.ToString());
			uint hash2 = (uint)hash;
			byte checksum = (byte)hash2;
			return checksum;
		}
		
		public BitArray64 ToBitArray64(bool includeChecksum = true)
		{
			BitArray64 ba = new BitArray64();
			ba.SetValues(LicenseNo, 0);
			ba.SetValues(majorVersion, 46);
			ba.SetValues(Time, 38);

			// incerted at 16
			// last has soft time limit 39
			int offset = 16;
            // Options are written after Time, so any option past bit 37 overwrites Time bits.
            for (int i = 0; i < licenseOptions.Length; i++)
				ba.SetValues(licenseOptions[i].value, offset++);

			// checksum?
			if(includeChecksum)
			{
				// This must run before bits 56..63 are set, because the hash is taken over the
				// array without the checksum.
				byte checksum = (byte)LisensGen.GetHashCode(ba.ToString());
				ba.SetValues(checksum, 56);
			}

			return ba;
		}

		/// <summary>
		/// if every thing kust defualt empty key this will return true
		/// </summary>
		/// <returns></returns>
		public bool IsNullLicense()
		{
			BitArray64 ba = ToBitArray64();

			// 16..39 also covers the two highest bits of Time (38, 39), so a Time of 64 or more
			// counts as not null.
			for(byte pos = (byte)16; pos < (byte)40; pos++)
			{
				if(ba.GetValueAsBool(pos)) return false;
			}
			return true;
		}
		#endregion
	}
}
