using System;

namespace waas
{
	/// <summary>
	/// Bit arrays here are 8 ints of 0 or 1, with the most significant bit at index 0.
	/// </summary>
	public class Crc
	{
		/// <summary>
		/// converts decimal integer to an octet of 8 bits
		/// </summary>
		public static int[] IntToBin(int n)
		{
			int[] tab = new int[8];

			int acc = n;
			int i = 7;
			// Bits fill from index 7 toward index 0, so 5 gives 00000101. The input must lie
			// between 0 and 255.
			for(; acc!=0; acc = acc/2, i--)
			{
				if (acc / 2d == acc / 2)
				{
					acc = acc;
				}
				else
				{
					tab[i] = 1;
					acc = acc - 1;
				}
			}

			return tab;
		}
		/// <summary>
		/// converts an hexa number in an octet of 8 bits
		/// </summary>
		public static int[] HexToBin(Char c1, Char c2)
		{
			int n1 = HexToDec(c1);
			int n2 = HexToDec(c2);
			int[] tab = IntToBin(n1*16 + n2);
			return tab;
		}
		/// <summary>
		/// converts an octet of 8 bits into a decimal number
		/// </summary>
		public static int BinToDec(int[] n)
		{
			float acc = 0;
			int i = 0;
			int[] tabacc = {1,2,4,8};

			// Weights run from the last element back, so the array is a 4-bit nibble, most
			// significant bit first: {1,0,1,1} gives 11.
			for(int j = n.Length-1; j >= 0; j--)
			{
				acc += tabacc[i]*n[j];
				i++;
			}

			return (int)acc;
		}
		/// <summary>
		/// converts an hexadecimal number into a decimal one
		/// </summary>
		public static int HexToDec(Char c)
		{
			switch(c)
			{
				case 'A' :
					return 10;
				case 'B' :
					return 11;
				case 'C' :
					return 12;
				case 'D' :
					return 13;
				case 'E' :
					return 14;
				case 'F' :
					return 15;
				default :
					return Convert.ToInt32(c.ToString());
			}
		}
		/// <summary>
		/// computes XOR function on each bit of the 2 octets given
		/// </summary>
		public static int[] Xor(int[] n1, int[] n2)
		{
			int[] res = new int[8];
			for(int i = 0; i <= 7; i++)
			{
				if(n1[i] == n2[i])
					res[i] = 0;
				else
					res[i] = 1;
			}
			return res;
		}
		/// <summary>
		/// xor function start value of CRC is 00, then xor function is performed on each octet of the message
		/// </summary>
		public static int[] ComputeCrc(String sIn)
		{
			// This is the XOR of all character codes, starting from zero. "AB" gives 0x41^0x42 =
			// 0x03, and an empty string gives all zeros.
			int[] nCrc = new int[8];
			Char[] cIn = sIn.ToCharArray();
			for(int i = 0; i < cIn.Length; i++)
			{
				nCrc = Xor(nCrc, IntToBin(Convert.ToInt32(cIn[i])));
			}
			return nCrc;
		}
	}
}
