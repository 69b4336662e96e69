using System;
using System.IO;
using System.Linq;
using Xunit;

namespace waas.Tests
{
	// All tests that catch the console stay in this one class, so that they never run side by side.
	public class WaasConverterTests
	{
		const String Message1 = "000102030405060708090A0B0C0D0E0F101112131415161718191A1B1C1D1E1F";
		const String Message2 = "C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6C6";
		const String Message3 = "9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A9A";

		/// <summary>
		/// xUnit builds a new instance for each test, so every test writes into its own fresh
		/// folder and the fixed file names never collide.
		/// </summary>
		readonly String sFolder = Path.Combine(Path.GetTempPath(), "waasconv" + Guid.NewGuid().ToString("N"));

		public WaasConverterTests()
		{
			Directory.CreateDirectory(sFolder);
		}

		// One record: sync FA CE DE AD, week received (high byte first), second received (high byte first),
		// type 5, tag, reserved, week at mid-validity (low byte first), its time in ms (low byte first),
		// number of geos, then a prn and 32 message bytes per geo, then 2 reserved bytes.
		static byte[] Record(UInt32 uMilliseconds, params (byte prn, String message)[] geos)
		{
			// Bytes 04 E2 are week 1250 and 00 07 A1 20 are second 500000, so the received time
			// differs from the mid-validity time the output uses.
			var bytes = new System.Collections.Generic.List<byte> { 0xFA, 0xCE, 0xDE, 0xAD, 0x04, 0xE2, 0, 7, 0xA1, 0x20, 5, 0, 0, 0xE2, 0x04 };
			bytes.AddRange(BitConverter.GetBytes(uMilliseconds));
			bytes.Add((byte)geos.Length);
			foreach(var geo in geos)
			{
				bytes.Add(geo.prn);
				bytes.AddRange(Convert.FromHexString(geo.message));
			}
			bytes.AddRange(new byte[2]);
			return bytes.ToArray();
		}

		// Two records, week 1250 (shown as 226 in FRMA): the first with one geo, the second with two.
		String WriteInput()
		{
			String sInput = Path.Combine(sFolder, "in.dat");
			// A record is 22 bytes plus 33 per geo, so 55 then 88 bytes, laid back to back with no
			// gap.
			File.WriteAllBytes(sInput, Record(123456789, (122, Message1)).Concat(Record(123457999, (120, Message2), (124, Message3))).ToArray());
			return sInput;
		}

		static String Run(params String[] args)
		{
			TextWriter twOld = Console.Out;
			StringWriter sw = new StringWriter();
			Console.SetOut(sw);
			try
			{
				WaasConverter.Main(args);
			}
			finally
			{
				// Restoring in finally keeps later tests from writing into a dropped writer if
				// Main throws.
				Console.SetOut(twOld);
			}
			return sw.ToString();
		}

		[Fact]
		public void ConvertsToFrmaLogsInDefaultOutputAndWithOption0()
		{
			// Checksums by hand: Message2 and Message3 XOR to 0, so theirs are the XOR of the fields before them;
			// they differ only in the prn's last digit, '0' against '4'.
			String[] expected = {
				"$FRMA,226,123456.000,122,80811F14,250," + Message1 + "*42",
				"$FRMA,226,123457.000,120,80811F14,250," + Message2 + "*41",
				"$FRMA,226,123457.000,124,80811F14,250," + Message3 + "*45",
			};
			String sInput = WriteInput();

			// With one argument the output goes next to the input, named after it with "_out.asc".
			Assert.Contains("2 SBAS logs read", Run(sInput));
			Assert.Equal(expected, File.ReadAllLines(Path.Combine(sFolder, "in_out.asc")));

			String sOutput = Path.Combine(sFolder, "frma.asc");
			Run(sInput, sOutput, "0");
			Assert.Equal(expected, File.ReadAllLines(sOutput));
		}

		[Fact]
		public void ConvertsToGiepLogsWithOption1()
		{
			String sOutput = Path.Combine(sFolder, "giep.asc");

			Assert.Contains("2 SBAS logs read", Run(WriteInput(), sOutput, "1"));
			String[] lines = File.ReadAllLines(sOutput);
			// Five header lines, then one line per geo, three over the two records.
			Assert.Equal(8, lines.Length);
			Assert.Equal("#   EGNOS MESSAGES FILE", lines[0]);
			Assert.Matches(@"^#   FILE CREATION DATE : \d\d/\d\d/\d{4}$", lines[1]);
			Assert.Equal("#   MOPS VERSION : RTCA/DO-229A", lines[2]);
			Assert.Equal("#   RECEIVER ID / TYPE / VERSION : ESA/NOVATEL/1.0", lines[3]);
			Assert.Equal("#   OBSERVER / AGENCY :  AM/ESA", lines[4]);
			Assert.Equal("$GIEP,122,1," + Message1 + ",1250,123456", lines[5]);
			Assert.Equal("$GIEP,120,1," + Message2 + ",1250,123457", lines[6]);
			Assert.Equal("$GIEP,124,1," + Message3 + ",1250,123457", lines[7]);
		}

		[Fact]
		public void PrintsHelpOrUsageHint()
		{
			Assert.Contains("Correct syntax is: WAASCONV inputfile [outputfile option]", Run("/?"));
			String sUsage = Run("a", "b");
			Assert.Contains("You have not entered a correct number of arguments", sUsage);
			Assert.Contains("Type WAASCONV /? for online help", sUsage);
		}

		[Fact]
		public void AbortsOnMissingInputOrBadOption()
		{
			String sInput = WriteInput();
			String sOutput = Path.Combine(sFolder, "out.asc");

			// Dropping '\r' lets the expected text match on both line-ending styles.
			Assert.Equal("\nERROR: Input file not found\nProcessing aborted\n", Run(Path.Combine(sFolder, "none.dat")).Replace("\r", ""));
			// "2" is a number but not 0 or 1, while "x" is no number at all, so each gives its own
			// error.
			Assert.Equal("\nERROR: Wrong output parameter\nProcessing aborted\n", Run(sInput, sOutput, "2").Replace("\r", ""));
			Assert.Equal("\nERROR: Wrong parameters in the command line\nProcessing aborted\n", Run(sInput, sOutput, "x").Replace("\r", ""));
		}

		[Fact]
		public void FileWithoutSyncBytesGivesNoLogs()
		{
			String sInput = Path.Combine(sFolder, "bad.dat");
			byte[] bytes = Record(123456789, (122, Message1));
			// Only the last sync byte changes, yet no record is found and the output file is still
			// made, empty.
			bytes[3] = 0xAE;
			File.WriteAllBytes(sInput, bytes);

			Assert.Contains("0 SBAS logs read", Run(sInput));
			Assert.Empty(File.ReadAllText(Path.Combine(sFolder, "bad_out.asc")));
		}

		[Fact]
		public void CrcConvertsOneByteByHand()
		{
			// A5 = 165 = 1010 0101
			int[] bits = { 1, 0, 1, 0, 0, 1, 0, 1 };
			// Bits come out highest first, and BinToDec reads them in that order.
			Assert.Equal(bits, Crc.HexToBin('A', '5'));
			Assert.Equal(bits, Crc.IntToBin(165));
			Assert.Equal(10, Crc.BinToDec(new[] { 1, 0, 1, 0 }));
			Assert.Equal(5, Crc.BinToDec(new[] { 0, 1, 0, 1 }));
		}
	}
}
