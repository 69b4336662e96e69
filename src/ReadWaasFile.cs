using System;
using System.IO;

namespace waas
{
	/// <summary>
	/// Holds the fields of the last record read. Each Read method consumes its bytes from the
	/// current stream position, so calls must follow the file's field order.
	/// </summary>
	public class ReadWaasFile
	{
		protected UInt32 nNumberOfLogs;				// number of WAS logs read
		protected UInt16 uGpsWeekReceived;			// receive GPS week number
		protected UInt32 uSecondReceived;			// receive seconds in the GPS week
		protected UInt16 uGpsWeekValidity;			// mid-validity time GPS week number
		protected UInt32 uSecondValidity;			// mid-validity time seconds in the GPL week
		protected byte bNumberOfGeos;				// number of geos
		protected byte bPrn1;						// geo 1 prn (117-138)
		protected byte bPrn2;						// geo 2 prn (117-138) if any
		protected String sWaasMessage1;				// geo 1 waas wessage
		protected String sWaasMessage2;				// geo 2 waas wessage

		public ReadWaasFile()
		{
			nNumberOfLogs = 0;
			uGpsWeekReceived = 0;
			uSecondReceived = 0;
			uGpsWeekValidity = 0;
			uSecondValidity = 0;
			bNumberOfGeos = 1;
			bPrn1 = 120;
			bPrn2 = 0;
			sWaasMessage1 = "";
			sWaasMessage2 = "";
		}
		/// <summary>
		/// Checks the synch bytes (FACEDEAD) of the waas message
		/// </summary>
		public Boolean ReadHeader(FileStream fs)
		{
			// ReadByte returns -1 at end of stream, so an exhausted file fails this check, and the
			// caller's loop relies on that to stop. Bytes up to the first mismatch are consumed.
			int lData;
			Boolean bValid = false;

			lData = fs.ReadByte();
			if(lData == 250)		// first sync byte is FA
			{
				lData = fs.ReadByte();
				if(lData == 206)	// second sync byte is CE
				{
					lData = fs.ReadByte();
					if(lData == 222)	// third sync byte is DE
					{
						lData = fs.ReadByte();
						if(lData == 173)	// fourth sync byte is AD
							bValid = true;
					}
				}
			}
			return bValid;
		}
		/// <summary>
		/// Reads the week number when the message was received
		/// </summary>
		public void ReadGpsWeekReceived(FileStream fs)
		{
			int lData = 0;
			int lCurrent = 0;

			lData = fs.ReadByte();		// first byte
			lCurrent = fs.ReadByte();	// second byte
			// Big-endian: the first byte is the high one. The week is then reduced modulo 1024, so
			// bytes 0x07,0xE8 give 2024, stored as 1000.
			uGpsWeekReceived = (UInt16)(lData * 256 + lCurrent);
			while(uGpsWeekReceived > 1023)
				uGpsWeekReceived -= 1024;
		}
		/// <summary>
		/// Reads the week number at mid-validity
		/// </summary>
		public void ReadGpsWeekValidity(FileStream fs)
		{
			int lData = 0;
			int lCurrent = 0;

			lData = fs.ReadByte();		// first byte
			lCurrent = fs.ReadByte();	// second byte
			// Little-endian, unlike the receive week: the first byte is the low one.
			uGpsWeekValidity = (UInt16)(lData + 256 * lCurrent);
			while(uGpsWeekValidity > 1023)
				uGpsWeekValidity -= 1024;
		}
		/// <summary>
		/// Reads the second (in the GPS week) when the message was received
		/// </summary>
		public void ReadSecondReceived(FileStream fs)
		{
			int lData = 0;
			int lCurrent = 0;
			int lCurrent2 = 0;
			int lCurrent3 = 0;

			lData = fs.ReadByte();		// first byte
			lCurrent = fs.ReadByte();	// second byte
			lCurrent2 = fs.ReadByte();	// third byte
			lCurrent3 = fs.ReadByte();	// fourth byte
			// Big-endian: the first byte is the most significant.
			uSecondReceived = (UInt32)(lData * 256 * 256 * 256 + lCurrent * 256 * 256 + lCurrent2 * 256 + lCurrent3);
		}
		/// <summary>
		/// Reads the second (in the GPS week) at mid-validity
		/// </summary>
		public void ReadSecondValidity(FileStream fs)
		{
			int lData = 0;
			int lCurrent = 0;
			int lCurrent2 = 0;
			int lCurrent3 = 0;

			lData = fs.ReadByte();		// first byte
			lCurrent = fs.ReadByte();	// second byte
			lCurrent2 = fs.ReadByte();	// third byte
			lCurrent3 = fs.ReadByte();	// fourth byte
			// Little-endian: the first byte is the least significant.
			uSecondValidity = (UInt32)(lData + lCurrent * 256 + lCurrent2 * 256 * 256 + lCurrent3 * 256 * 256 * 256);
		}
		/// <summary>
		/// Reads the numer of sbas messages in the log
		/// </summary>
		public void ReadNumberOfGeos(FileStream fs)
		{
			int lData = 0;

			lData = fs.ReadByte();
			bNumberOfGeos = (byte)lData;
		}
		/// <summary>
		/// Reads the prn of the first geo sissuing an sbas signal reveived
		/// </summary>
		public void ReadGeoPrn1(FileStream fs)
		{
			int lData = 0;

			lData = fs.ReadByte();
			bPrn1 = (byte)lData;
		}
		/// <summary>
		/// Converts a decimal number into an hexagonal one(0-9,A-F)
		/// </summary>
		public String DecToHex(int nValue)
		{
			// Expects 0 to 15. Larger values come back as decimal text, so 16 gives "16".
			switch(nValue)
			{
				case 10 :
					return "A";
				case 11 :
					return "B";
				case 12 :
					return "C";
				case 13 :
					return "D";
				case 14 :
					return "E";
				case 15 :
					return "F";
				default:
					return nValue.ToString();
			}
		}
		/// <summary>
		/// Reads the first 250 bits of the sbas messages offfset by 6 bits
		/// </summary>
		public void ReadMessage1(FileStream fs)
		{
			int[] nTemp = new int[32];
			double dCurrent;
			int lFirst, lSecond;
			String sTemp = "";

			// Always consumes 32 bytes and produces 64 hex characters.
			for(int i = 1; i <= 32; i++)
				nTemp[i-1] = fs.ReadByte();					// read 250 bits + 6 blanks bits
			for(int i = 1; i <= 32; i++)					// convert them offset by 6 bits
			{
				// Dividing by 16 in double is exact, so the integer part is the high nibble and
				// the fraction times 16 is the low one. 167 gives 10.4375, written "A7".
				dCurrent = nTemp[i-1] / 16d;
				lFirst = (int)dCurrent;
				lSecond = (int)((dCurrent - lFirst) * 16);
				sTemp += DecToHex(lFirst);
				sTemp += DecToHex(lSecond);
			}
			sWaasMessage1 = sTemp;
		}
		/// <summary>
		/// Reads the prn of the second geo sissuing an sbas signal reveived
		/// </summary>
		public void ReadGeoPrn2(FileStream fs)
		{
			int lData = 0;

			lData = fs.ReadByte();
			bPrn2 = (byte)lData;
		}
		/// <summary>
		/// Reads the first 250 bits of the sbas messages offfset by 6 bits
		/// </summary>
		public void ReadMessage2(FileStream fs)
		{
			int[] nTemp = new int[32];
			double dCurrent;
			int lFirst, lSecond;
			String sTemp = "";

			for(int i = 1; i <= 32; i++)
				nTemp[i-1] = fs.ReadByte();					// read 250 bits + 6 blanks bits
			// Same byte-to-hex conversion as ReadMessage1.
			for(int i = 1; i <= 32; i++)					// convert them offset by 6 bits
			{
				dCurrent = nTemp[i-1] / 16d;
				lFirst = (int)dCurrent;
				lSecond = (int)((dCurrent - lFirst) * 16);
				sTemp += DecToHex(lFirst);
				sTemp += DecToHex(lSecond);
			}
			sWaasMessage2 = sTemp;
		}
		// properties to return private variables
		public UInt32 NumberOfLogs
		{
			get
			{
				return nNumberOfLogs;
			}
		}
		public UInt16 GpsWeekReceived
		{
			get
			{
				return uGpsWeekReceived;
			}
		}
		public UInt32 SecondReceived
		{
			get
			{
				return uSecondReceived;
			}
		}
		public UInt16 GpsWeekValidity
		{
			get
			{
				return uGpsWeekValidity;
			}
		}
		public UInt32 SecondValidity
		{
			get
			{
				return uSecondValidity;
			}
		}
		public byte NumberOfGeos
		{
			get
			{
				return bNumberOfGeos;
			}
		}
		public byte Prn1
		{
			get
			{
				return bPrn1;
			}
		}
		public byte Prn2
		{
			get
			{
				return bPrn2;
			}
		}
		public String WaasMessage1
		{
			get
			{
				return sWaasMessage1;
			}
		}
		public String WaasMessage2
		{
			get
			{
				return sWaasMessage2;
			}
		}
		/// <summary>
		/// Called once per accepted record; the total is printed after processing.
		/// </summary>
		public void OneMoreLog() => nNumberOfLogs++;
		/// <summary>
		/// Converts ASCII file into FRMA Novatel logs
		/// </summary>
		public void WriteFrmaLog(StreamWriter sw)
		{
			int[] nTab = new int[8];
			// The "$" is written apart from sTemp so it stays out of the checksum, which covers
			// everything up to the "*".
			sw.Write("$");							// first character of log
			String sTemp = "FRMA,";					// next 5 fields
			sTemp += GpsWeekValidity.ToString() + ",";
			// The division is integer division on UInt32 and happens before the double is formed,
			// so the remainder is dropped and ".000" is appended. 123456789 gives "123456.000".
			double dCurrent = SecondValidity / 1000;
			sTemp += dCurrent.ToString() + ".000" + ",";
			sTemp += Prn1.ToString() + ",";
			sTemp += "80811F14,250,";
			sTemp += WaasMessage1;					// next field is the 32 bytes waas message
			// XOR with the zeroed nTab leaves the checksum itself.
			nTab = Crc.Xor(nTab, Crc.ComputeCrc(sTemp));	// compute CRC
			int[] nArray4Bits = new int[4];			// we need to convert the CRC into 2 hexa chars
			nArray4Bits[0] = nTab[0];
			nArray4Bits[1] = nTab[1];
			nArray4Bits[2] = nTab[2];
			nArray4Bits[3] = nTab[3];
			int[] nArray4Bits2 = new int[4];
			nArray4Bits2[0] = nTab[4];
			nArray4Bits2[1] = nTab[5];
			nArray4Bits2[2] = nTab[6];
			nArray4Bits2[3] = nTab[7];
			// Indexes 0-3 form the high nibble and 4-7 the low one, so a checksum of 01011100
			// gives "5C".
			int lFirst = Crc.BinToDec(nArray4Bits);
			int lSecond = Crc.BinToDec(nArray4Bits2);
			sTemp += "*" + DecToHex(lFirst) + DecToHex(lSecond);
			sw.WriteLine(sTemp);					// write the log
			// in case of 2 geos...
			if(bNumberOfGeos > 1)					// same as above
			{
				sw.Write("$");
				sTemp = "FRMA,";
				sTemp += GpsWeekValidity.ToString() + ",";
				dCurrent = SecondValidity / 1000;
				sTemp += dCurrent.ToString() + ".000" + ",";
				sTemp += Prn2.ToString() + ",";
				sTemp += "80811F14,250,";
				sTemp += WaasMessage2;
				nTab[0] = 0;						// we need to reset CRC as it computes on an accumulative basis
				nTab[1] = 0;
				nTab[2] = 0;
				nTab[3] = 0;
				nTab[4] = 0;
				nTab[5] = 0;
				nTab[6] = 0;
				nTab[7] = 0;
				nTab = Crc.Xor(nTab, Crc.ComputeCrc(sTemp));
				nArray4Bits[0] = nTab[0];
				nArray4Bits[1] = nTab[1];
				nArray4Bits[2] = nTab[2];
				nArray4Bits[3] = nTab[3];
				nArray4Bits2[0] = nTab[4];
				nArray4Bits2[1] = nTab[5];
				nArray4Bits2[2] = nTab[6];
				nArray4Bits2[3] = nTab[7];
				lFirst = Crc.BinToDec(nArray4Bits);
				lSecond = Crc.BinToDec(nArray4Bits2);
				sTemp += "*" + DecToHex(lFirst) + DecToHex(lSecond);
				sw.WriteLine(sTemp);
			}
		}
		/// <summary>
		/// Converts ASCII file into GIEP TERESA logs
		/// </summary>
		public void WriteGiepLog(StreamWriter sw)
		{
			sw.Write("$");							// first character of log
			String sTemp = "GIEP,";					// next 5 fields
			sTemp += Prn1.ToString() + ",";
			// Unlike the FRMA line, no checksum is appended.
			sTemp += "1,";
			sTemp += WaasMessage1 + ",";
			// This changes the stored field, so the second geo line below reuses the raised week,
			// and 1000 becomes 2024. The next ReadGpsWeekValidity overwrites it.
			uGpsWeekValidity += 1024;
			sTemp += GpsWeekValidity.ToString() + ",";
			double dCurrent = SecondValidity / 1000;
			sTemp += dCurrent.ToString();
			sw.WriteLine(sTemp);					// write the log
			// in case of 2 geos...
			if(bNumberOfGeos > 1)					// same as above
			{
				sw.Write("$");
				sTemp = "GIEP,";
				sTemp += Prn2.ToString() + ",";
				sTemp += "1,";
				sTemp += WaasMessage2 + ",";
				sTemp += GpsWeekValidity.ToString() + ",";
				dCurrent = SecondValidity / 1000;
				sTemp += dCurrent.ToString();
				sw.WriteLine(sTemp);
			}
		}
	}
}
