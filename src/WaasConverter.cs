/*
 * Converts a binary SBAS message file into text logs, FRMA when the option is 0 and GIEP when it
 * is 1. Main works out the file names and checks the option, then reads records from the input.
 * Each record starts with sync bytes and a receive time, followed by a type byte. Only type 5
 * records go through the ReadWaasFile reads, which run in file order, and then one log line is
 * written per geo read. Errors are caught and sorted by searching the exception text.
 */
using System;
using System.IO;
using System.Text;

namespace waas
{
	public class WaasConverter
	{
		public static void Main(string[] args)
		{
			Boolean bParam = true;
			
			if(args.Length == 3 || (args.Length == 1 && args[0] != "/?"))
			{
				try
				{
					String sInputFileName = args[0];
					String sOutputFileName = "";
					// Takes the text before the first dot, so "a.b.c" gives "a_out.asc" and "data"
					// with no dot gives "data_out.asc".
					int pos = sInputFileName.IndexOf(".",0);
					if(pos != -1)
					{
						sOutputFileName = sInputFileName.Remove(pos, sInputFileName.Length - pos);
						sOutputFileName += "_out.asc";
					}
					else
						sOutputFileName = sInputFileName + "_out.asc";
					int nOutputType = 0;

					// Optional arguments of the command line
					if(args.Length == 3)
					{
						sOutputFileName = args[1];
						// A non-numeric option throws FormatException here; bParam is still true,
						// so the handler reports it as a command-line error.
						nOutputType = Convert.ToInt32(args[2]);
					}
					// Any option other than 0 or 1 throws an exception whose message is matched by
					// text at the handler.
					switch(nOutputType)
					{
						case 0:		// Novatel output type (FRMA logs)
						case 1:		// Teresa output type (GIEP logs
							break;
						default:    // Bad value for output type
							Exception eWrongParameter = new Exception("Wrong output type");
							throw eWrongParameter;
					}

					ReadWaasFile rwfWaasFile = new ReadWaasFile();
					FileStream fs = File.Open(sInputFileName, FileMode.Open, FileAccess.Read);
					FileStream fs2 = File.Open(sOutputFileName, FileMode.Create, FileAccess.Write);
					StreamWriter sw2 = new StreamWriter(fs2, Encoding.Default);

					if(nOutputType == 1)
					{
						sw2.WriteLine("#   EGNOS MESSAGES FILE");
						sw2.WriteLine("#   FILE CREATION DATE : {0}", DateTime.Now.ToString("dd/MM/yyyy"));
						sw2.WriteLine("#   MOPS VERSION : RTCA/DO-229A");
						sw2.WriteLine("#   RECEIVER ID / TYPE / VERSION : ESA/NOVATEL/1.0");
						sw2.WriteLine("#   OBSERVER / AGENCY :  AM/ESA");
					}

					Console.WriteLine("\nProcessing started...");
					// CanRead stays true while the stream is open, so the loop ends when
					// ReadHeader fails, for example when ReadByte returns -1 at end of file.
					while(fs.CanRead == true)
					{
						int lData;

						if(rwfWaasFile.ReadHeader(fs) == false)
							break;

						// From the first valid header on, a FormatException is reported as bad
						// input data rather than bad parameters.
						bParam = false;
						rwfWaasFile.ReadGpsWeekReceived(fs);
						rwfWaasFile.ReadSecondReceived(fs);
						
						// For any other type byte only the header and times have been read, and
						// the next pass looks for sync bytes at the following byte.
						lData = fs.ReadByte();
						if(lData == 5)
						{
							rwfWaasFile.OneMoreLog();
							fs.ReadByte();			// Tag byte
							fs.ReadByte();			// 2 bytes reserved
							rwfWaasFile.ReadGpsWeekValidity(fs);
							rwfWaasFile.ReadSecondValidity(fs);
							rwfWaasFile.ReadNumberOfGeos(fs);
							// Each geo is a PRN byte followed by 32 message bytes; for a count
							// above two, the extra passes read nothing.
							for(int i = 1; i <= rwfWaasFile.NumberOfGeos; i++)
							{
								if(i == 1)
								{
									rwfWaasFile.ReadGeoPrn1(fs);
									rwfWaasFile.ReadMessage1(fs);
								}
								if(i == 2)
								{
									rwfWaasFile.ReadGeoPrn2(fs);
									rwfWaasFile.ReadMessage2(fs);
								}
							}
							fs.ReadByte();			// one byte reserved
							fs.ReadByte();
						
							if(nOutputType == 0)
								rwfWaasFile.WriteFrmaLog(sw2);
							if(nOutputType == 1)
								rwfWaasFile.WriteGiepLog(sw2);
						}
					}
					Console.WriteLine("Processing finished");
					fs.Close();
					// The writer is closed before its stream so buffered text reaches the file.
					sw2.Close();
					fs2.Close();
					Console.WriteLine("{0} SBAS logs read", rwfWaasFile.NumberOfLogs);
				}
				catch(Exception eCapture)
				{
					// Several checks can match one exception, so more than one message may print
					// before the abort line.
					String sError = eCapture.ToString();
					if(sError.IndexOf("System.IO.FileNotFoundException") != -1)
						Console.WriteLine("\nERROR: Input file not found");
					if(sError.IndexOf("System.FormatException") != -1)
					{
						if(bParam == true)
							Console.WriteLine("\nERROR: Wrong parameters in the command line");
						else
							Console.WriteLine("\nERROR: Bad data in the input file");
					}
					if(sError.IndexOf("Wrong output type") != -1)
						Console.WriteLine("\nERROR: Wrong output parameter");
					Console.WriteLine("Processing aborted");
				}
			}
			else if(args.Length == 1 && args[0] == "/?")
			{
				Console.WriteLine("\nWAASCONV");
				Console.WriteLine("********");
				Console.WriteLine("Version 1.0");
				Console.WriteLine("By Alex Martin, ESA, November 2003\n");
				Console.WriteLine("This tool converts NSTB SBAS messages files in ASCII logs");
				Console.WriteLine("\nCorrect syntax is: WAASCONV inputfile [outputfile option]\n");
				Console.WriteLine("   inputfile  : SBAS message file from NSTB ftp site");
				Console.WriteLine("   outputfile : ASCII file containing the output logs");
				Console.WriteLine("   option     : 0 for Novatel (FRMA) and 1 for TERESA");
			}
			else
			{
				Console.WriteLine("\nWAASCONV");
				Console.WriteLine("********");
				Console.WriteLine("Version 1.0");
				Console.WriteLine("By Alex Martin, ESA, November 2003\n");
				Console.WriteLine("This tool converts NSTB SBAS messages files in ASCII logs");
				Console.WriteLine("\nYou have not entered a correct number of arguments");
				Console.WriteLine("\nType WAASCONV /? for online help");
			}
		}
	}
}
