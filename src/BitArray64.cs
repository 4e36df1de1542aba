using System;
using System.Text;

namespace LisensGen
{
	/// <summary>
	/// Fixed array of 64 bits with helpers to pack and unpack values
	/// </summary>
	public class BitArray64
	{
		#region FIELDS
		/// <summary>
		/// Index 0 is the most significant end of every packed field: a field's last index has
		/// weight 1.
		/// </summary>
		private bool[] Values = new bool[64];
		private int Length = 64;
		#endregion

		#region CONSTRUCTOR
		public BitArray64()
		{			
		}
		#endregion

		#region PUBLIC METHODS
		/// <summary>
		/// Translates the array into a string.
		/// </summary>
		/// <returns>Length of 13 ASCII character, each character stores 5 bits</returns>
		public override string ToString()
		{
			// 13 characters of 5 bits cover 65 positions. The last character (start 60) holds only
			// bits 60..63, so it carries 4 bits.
			byte[] bytes = new byte[13];
			byte i;

			// pack 64 bits in 13 bytes
			for(i = 0; i < 13; i++)
			{
				// i * 5 is at most 60, so it fits in a byte.
				bytes[i] = Bit5toASCIIByte((byte)(i * 5));
			}
			
			// get ASCII string
			ASCIIEncoding ascii = new ASCIIEncoding();
			return ascii.GetString(bytes);
		}

		/// <summary>
		/// Fills the array with bits formated from a string
		/// </summary>
		/// <param name="s">wordlength ascii string of 13 character</param>
		public void FromString(string s)
		{
			// reset values
			Values = new bool[Length];

			char[] chars = s.ToCharArray();
			byte value = 0;
			int i = 0;
			
			// Characters past the 13th start at bit 65 or later, so SetValues writes nothing for
			// them. A shorter key leaves the remaining bits false.
			while(i < chars.Length)
			{
				// avoid 0,1,2,3...
				// i.e. map ASCII to value range
				if(chars[i] < 57) value = Convert.ToByte(chars[i] - 48);
				else value = Convert.ToByte(chars[i] - 56);

				// This is the inverse of Bit5toASCIIByte: '0'..'8' give 0..8 and 'A'..'W' give
				// 9..31. Shifting by 3 puts the 5 bits at the top of the byte. Its 3 zero bits
				// spill into the next group, which the next character overwrites, so ascending
				// order matters. A character below '0', or one giving a value over 31 (e.g. 'a'
				// gives 41), makes Convert.ToByte throw OverflowException.
				value = Convert.ToByte((value << 3));
				SetValues(value, i * 5);
				i++;
			}
		}

		/// <summary>
		/// ^ With other Array
		/// </summary>
		/// <param name="Other"></param>
		public void Xor(BitArray64 Other)
		{
			for(int i = 0; i < this.Length; i++)
			{
				this.Values[i] ^= Other.Values[i];
			}
		}

		/// <summary>
		/// Get Bit Value
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public bool GetValueAsBool(byte index)
		{
			return Values[index];
		}

		/// <summary>
		/// Get Byte Value
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public byte GetValueAsByte(byte index)
		{
			return GetValueAsByte(index, 8);
		}
		
		/// <summary>
		/// Unpacks the bit array into a numeric value
		/// i.e. allows to avoid bit shifting
		/// </summary>
		/// <param name="index">first bit</param>
		/// <param name="length">how many bits</param>
		/// <returns></returns>
		public byte GetValueAsByte(byte index, byte length)
		{
			// A field running past bit 63 is cut short: (60, 5) reads bits 60..63 as 0..15. The
			// byte weight wraps to 0 after 8 doublings, so only the last 8 bits of a longer field
			// count.
			int start = index + length - 1;
			if(start >= this.Length) start = this.Length - 1;

			byte value = 0;
			byte weight = 1;

			for(int i = start; i >= index; i--)
			{
				if(Values[i]) value += weight;
				weight += weight;
			}
 
			return value;
		}
		
		/// <summary>
		/// Get Word Value
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public ushort GetValueAsUInt16(byte index)
		{
			return GetValueAsUInt16(index, 16);
		}
		
		/// <summary>
		/// Get Word Value
		/// </summary>
		/// <param name="index"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public ushort GetValueAsUInt16(byte index, byte length)
		{
			// The first 8 bits always form the high byte, even when length is 8 or less. The rest,
			// right-aligned, form the low byte.
			ushort value = (ushort)(GetValueAsByte(index, 8) << 8);
			ushort tmp = 0;
			
			index += 8;
			
			// more than 8 bit stored in this value?
			if(length > 8)
			{
				length -= 8;
				tmp = GetValueAsByte(index, length);
			}
			return (ushort)(value | tmp);
		}
		
		/// <summary>
		/// Not supported, always returns 0
		/// </summary>
		/// <param name="index">first bit</param>
		/// <param name="length">how many bits</param>
		/// <returns></returns>
		public ushort GetValueAsUInt64(byte index, byte length)
		{
			return 0;
		}

		/// <summary>
		/// sets bit for byte value AT position of the array
		/// </summary>
		/// <param name="value"></param>
		/// <param name="position"></param>
		public void SetValues(byte value, int position)
		{	
			int shift = 0;
			int start = position + 8;
			
			// align bits to fit into bool array
			if(start > this.Length) { shift = start - Length - 1;	start = Length; }

			// unpack one bit at once
			for(int i = start-1; i >= position; i--)
			{
				byte bit = Convert.ToByte((value >> shift) & 1);
				Values[i] = (bit == 1);
				shift++;
			}
		}
		
		/// <summary>
		/// set bool value at position as is
		/// </summary>
		/// <param name="value"></param>
		/// <param name="position"></param>
		public void SetValues(bool value, int position)
		{	
			Values[position] = value;
		}
		
		/// <summary>
		/// unpack ushort value 
		/// </summary>
		/// <param name="value"></param>
		/// <param name="position"></param>
		public void SetValues(ushort value, int position)
		{	
			// The high byte goes to the lower indices, matching GetValueAsUInt16.
			byte byteFirst	= Convert.ToByte(value & 0xFF);
			byte byteSecond = Convert.ToByte((value >> 8) & 0xFF);
				 
			SetValues(byteSecond, position);
			SetValues(byteFirst,  position + 8);
		}

		/// <summary>
		/// unpack int 32 bit value
		/// </summary>
		/// <param name="value"></param>
		/// <param name="position"></param>
		public void SetValues(int value, int position)
		{	
			byte byteFirst	= Convert.ToByte(value & 0xFF);
			byte byteSecond = Convert.ToByte((value >> 8) & 0xFF);
			byte byteThird  = Convert.ToByte((value >> 16) & 0xFF);
			byte byteFourth = Convert.ToByte((value >> 24) & 0xFF);
				 
			// The most significant byte goes to position, the least to position + 24.
			SetValues(byteFourth, position);
			SetValues(byteThird,  position + 8);
			SetValues(byteSecond, position + 16);
			SetValues(byteFirst ,  position + 24);
		}

		/// <summary>
		/// get the bits as readable ascii string
		/// </summary>
		/// <returns></returns>
		private byte Bit5toASCIIByte(byte start)
		{
			// For start 60 the value is at most 15, so that character is '0'..'8' or 'A'..'G'.
			byte value = GetValueAsByte(start, 5);
			
			// avoid ASCII character 0..8
			// i.e. avoid first 9 ASCII chars
			//
			// mapps to ASCII interval [48..56]+[65..87]
			if(value < 9) value += 48; else value += 56;
			return value;
		}
		#endregion
	}	
}
