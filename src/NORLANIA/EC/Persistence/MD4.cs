using System;
using System.Text; // for encoding of string
using System.IO;
using System.Collections;
using System.Globalization;

namespace NORLANIA.EC.Persistence
{
	/// <summary>
	/// Overview: Creates an MD4 message digest, 128 bit signature of a file.
	/// The algorithm developed by Ron Rivest of MIT.
	/// This is transcribed from C code, the original C code contains explicit casts that are 
	/// implied in this transcription (i.e.  UInt32(Byte)).  Certain inline type conversions
	/// required promotion to UInt32.  Byte concatenation required inclusion of parenthesis.  
	/// </summary>
	internal class MD4
	{
		// A, B, C, D, the digest.
		private UInt32 A = 0x67452301;
		/// <summary>
		/// Standard MD4 starting words; A to D are updated in place, so an instance can produce
		/// only one correct digest.
		/// </summary>
		private UInt32 B = 0xefcdab89;
		private UInt32 C = 0x98badcfe;
		private UInt32 D = 0x10325476;

		private byte[] fileSize = new byte[8];

		private BitArray padBuffer;
		private FileInfo fileInfo;
		private int headerSize;

		public MD4(string filename) : this(filename, 0)
		{
		}
		/// <summary>
		/// File header inserted by winreder should be
		/// ignored when doing hash on this file.
		/// </summary>
		public MD4(string filename, int ignoreHeaderSize)
		{
			if (!System.IO.File.Exists(filename))
			{
				throw new Exception("Can not calculate MD4 because " + filename + " does not exist");
			}

            fileInfo = new FileInfo(filename);
			// Bytes after the skipped header are what get hashed; the header is read and discarded
			// in GetMd4Hash.
			long adjustedSize = fileInfo.Length - ignoreHeaderSize;
            headerSize = ignoreHeaderSize;
            // Bits still needed to reach the next 512-bit boundary; padding must bring the length
            // to 448 mod 512, leaving 64 bits for the length.
            long x = 512 - ((adjustedSize*8) % 512);
			
			long padBufferSize;
            // Example: 100 bytes is 800 bits, x = 224, padding 160 bits (20 bytes); 100 + 20 + 8 =
            // 128, a multiple of 64. When x is exactly 64 a full 512-bit block of padding is still
            // added.
            if (x == 64)
            {
                padBufferSize = 512;
            }
            else if (x > 64)
            {
                padBufferSize = x - 64;
            }
            else // x < 64
            {
                // Example: 60 bytes is 480 bits, x = 32, padding 480 bits (60 bytes); 60 + 60 + 8
                // = 128.
                padBufferSize = 448 + x;
            }
            // the padBuffer must be filled as follows:
            //	1.	First bit =1, then pad with 0's to 512
            //	2.	Pad with 0's to 448+512
            //	3.	Write counter value, 64 least significant bits.
            padBuffer = new BitArray((int)padBufferSize);
            // The leading 1 bit; GetByteFromBitArray reads bit 0 as the most significant, so the
            // first pad byte is 0x80.
            padBuffer[0] = true;
            
            // Here fill the last 8 bytes to be written to the shash with the size,
            // this is written only once so create a byte array with that info
            ulong size = (ulong)(adjustedSize * 8);
            for(int i = 0; i < 8; i++)
            {
                // Bit length stored least significant byte first, as MD4 requires.
                fileSize[i] = (byte)(((size >> (8*i)) & 0xFF));
            }
            // do a sanity check to make sure things get added up correctly.
            if ((adjustedSize + padBuffer.Length/8 + 8)%64 != 0)
            {
                throw new Exception("MD4 padding failure on " + filename + " size: "
                    + fileInfo.Length + " adjustedSize: " + adjustedSize);
            }
        }

		/// <summary>
		/// Gets the digest of the underlying file as a hex encoded string
		/// </summary>
		public string GetMd4Hash()
		{
			// Total padded length in 32-bit words; each block is 16 words, so 128 padded bytes
			// gives limit 32 and two blocks.
			long limit = (fileInfo.Length - headerSize + padBuffer.Length/8 + 8)/4;
			
			UInt32 BufCounter = 0;
			UInt32 FileSizeCounter = 0;

            UInt32[] X = new UInt32[16];
			byte[] currbuffer = new byte[64];

            byte[] b;
			
			bool EOF = false;
			
			//start at the top
			UInt32 AA;
			UInt32 BB;
			UInt32 CC;
			UInt32 DD;
			System.IO.FileStream fs = null;
			System.IO.BinaryReader infile = null;
			try
			{
				// Read sharing keeps other writers out for the duration of the read.
				fs = new System.IO.FileStream(fileInfo.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
				infile = new System.IO.BinaryReader(fs);
				// Skips the header so it is excluded from the digest.
				infile.ReadBytes(headerSize);
				for (UInt32 i = 0; i <= (UInt32)(limit/16 - 1); i++)
				{
					//we don't have to worry about this if we EOF since it'll get padded anyways
					// we might not EOF however if we just happen to have read all the data and
					// not have nough left over ot make a full byte so catch the exception after
					if (!EOF)
					{
						try
						{
							b = infile.ReadBytes(64);
						}
						catch (Exception)
						{
							EOF = true;
							b = new byte[0];
						}
					}
					else
					{
						b = new byte[0];
					}

					// A short or empty read leaves the rest of the block to be filled from the pad
					// bytes, then from the eight length bytes.
					Array.Copy(b, 0, currbuffer, 0, b.Length);
					//need to pad the end if we've EOF'd
					for (int j = b.Length; j < 64; j++)
					{
						if (BufCounter < padBuffer.Length/8)
						{
							currbuffer[j] = GetByteFromBitArray(BufCounter, padBuffer);
							BufCounter++;
						}
						else
						{
							currbuffer[j] = fileSize[FileSizeCounter];
							FileSizeCounter++;
						}
					}
					//need to convert our 1x64 byte array into a 1x16 UInt32 array
					for (UInt32 j = 0; j <= 15; j++)
					{
						// Byte offset of word j within the 64-byte block.
						UInt32 k = (UInt32)(j*4f);
						// Words are assembled little-endian: byte k is least significant.
						X[j] = (UInt32)currbuffer[k+3] << 24 |
							(UInt32)currbuffer[k+2] << 16 |
							(UInt32)currbuffer[k+1] << 8 |
							currbuffer[k];
					}
					//save our digest off for less painful reading (for me)
					AA = A;
					BB = B;
					CC = C;
					DD = D;
					//wow rounds!
					//round 1
					Round1(ref A, B, C, D, 0, 3, X);
					Round1(ref D, A, B, C, 1, 7, X);
					Round1(ref C, D, A, B, 2, 11, X);
					Round1(ref B, C, D, A, 3, 19, X);
					Round1(ref A, B, C, D, 4, 3, X);
					Round1(ref D, A, B, C, 5, 7, X);
					Round1(ref C, D, A, B, 6, 11, X);
					Round1(ref B, C, D, A, 7, 19, X);
					Round1(ref A, B, C, D, 8, 3, X);
					Round1(ref D, A, B, C, 9, 7, X);
					Round1(ref C, D, A, B, 10, 11, X);
					Round1(ref B, C, D, A, 11, 19, X);
					Round1(ref A, B, C, D, 12, 3, X);
					Round1(ref D, A, B, C, 13, 7, X);
					Round1(ref C, D, A, B, 14, 11, X);
					Round1(ref B, C, D, A, 15, 19, X);
					// round 2
					Round2(ref A, B, C, D, 0, 3, X);
					Round2(ref D, A, B, C, 4, 5, X);
					Round2(ref C, D, A, B, 8, 9, X);
					Round2(ref B, C, D, A, 12, 13, X);
					Round2(ref A, B, C, D, 1, 3, X);
					Round2(ref D, A, B, C, 5, 5, X);
					Round2(ref C, D, A, B, 9, 9, X);
					Round2(ref B, C, D, A, 13, 13, X);
					Round2(ref A, B, C, D, 2, 3, X);
					Round2(ref D, A, B, C, 6, 5, X);
					Round2(ref C, D, A, B, 10, 9, X);
					Round2(ref B, C, D, A, 14, 13, X);
					Round2(ref A, B, C, D, 3, 3, X);
					Round2(ref D, A, B, C, 7, 5, X);
					Round2(ref C, D, A, B, 11, 9, X);
					Round2(ref B, C, D, A, 15, 13, X);
					//round 3
					Round3(ref A, B, C, D, 0, 3, X);
					Round3(ref D, A, B, C, 8, 9, X);
					Round3(ref C, D, A, B, 4, 11, X);
					Round3(ref B, C, D, A, 12, 15, X);
					Round3(ref A, B, C, D, 2, 3, X);
					Round3(ref D, A, B, C, 10, 9, X);
					Round3(ref C, D, A, B, 6, 11, X);
					Round3(ref B, C, D, A, 14, 15, X);
					Round3(ref A, B, C, D, 1, 3, X);
					Round3(ref D, A, B, C, 9, 9, X);
					Round3(ref C, D, A, B, 5, 11, X);
					Round3(ref B, C, D, A, 13, 15, X);
					Round3(ref A, B, C, D, 3, 3, X);
					Round3(ref D, A, B, C, 11, 9, X);
					Round3(ref C, D, A, B, 7, 11, X);
					Round3(ref B, C, D, A, 15, 15, X);
				
					// add the encoded values from the loop to AA, BB, CC, and DD
					A += AA;
					B += BB;
					C += CC;
					D += DD;
				}

				StringBuilder sb = new StringBuilder();
				// Each word is emitted low byte first, giving the 32-character digest string.
				sb.Append(GetHashString(A));
				sb.Append(GetHashString(B));
				sb.Append(GetHashString(C));
				sb.Append(GetHashString(D));
				return sb.ToString();
			}
            finally	// always make sure the file is closed
            {
				if (infile != null)
				{
					infile.Close();
				}
				else
				{
					if (fs != null)
					{
						fs.Close();
					}
				}
            }
		}
		
		/// <summary>
		/// little endian ordering of the numbers 
		/// </summary>
		private static string GetHashString(UInt32 num)
		{
			StringBuilder str = new StringBuilder();
			for (int j = 0; j < 4; j++)
			{
				str.Append(((byte)((num >> (8*j)) & 0xFF)).ToString("X2", CultureInfo.InvariantCulture));
			}
			return str.ToString();
		}
		
		// Basic MD4 functions
		private static UInt32 f (UInt32 X, UInt32  Y, UInt32  Z)
		{
			return ((((X & Y) | ((~X) & Z))));
		}
		private static UInt32 g (UInt32 X, UInt32  Y, UInt32  Z)
		{
			return (((X & Y) | (X & Z) | (Y & Z)));
		}
		private static UInt32 h (UInt32 X, UInt32  Y, UInt32  Z)
		{
			return ((X ^ Y ^ Z));
		}
		//rotate 
		private static UInt32 rot(UInt32 X, UInt32 S)
		{
			// Valid for shifts 1 to 31; every call site passes one of those.
			return  (( X << (int)S) | (X >> (32 - (int)S ) ) ) ;
		}
		
		/// <summary>
		/// The first round of the 3 that are computed.
		/// </summary>
		/// <param name="A">little argument (as reference)</param>
		/// <param name="B">a word</param>
		/// <param name="C">a word</param>
		/// <param name="D">a word</param>
		/// <param name="X">an array of words</param>
		/// <param name="i">array index</param>
		/// <param name="s">shift</param>
		private static void Round1(ref UInt32 A, UInt32 B, UInt32 C, UInt32 D, UInt32 i, UInt32 s, UInt32 [] X)
		{
			A = rot(A+ f(B, C, D)+X[i],s);
		}
		
		/// <summary>
		/// The second round of the 3 that are computed.
		/// </summary>
		/// <param name="A">little argument (as reference)</param>
		/// <param name="B">a word</param>
		/// <param name="C">a word</param>
		/// <param name="D">a word</param>
		/// <param name="X">an array of words</param>
		/// <param name="i">array index</param>
		/// <param name="s">shift</param>
		private static void Round2(ref UInt32 A, UInt32 B, UInt32 C, UInt32 D, UInt32 i, UInt32 s, UInt32 [] X)
		{
			A = rot(A+ g(B, C, D)+X[i]+0x5a827999,s);
		}

		/// <summary>
		/// The third round of the 3 that are computed.
		/// </summary>
		/// <param name="A">little argument (as reference)</param>
		/// <param name="B">a word</param>
		/// <param name="C">a word</param>
		/// <param name="D">a word</param>
		/// <param name="X">an array of words</param>
		/// <param name="i">array index</param>
		/// <param name="s">shift</param>
		private static void Round3(ref UInt32 A, UInt32 B, UInt32 C, UInt32 D, UInt32 i, UInt32 s, UInt32 [] X)
		{
			A = rot(A+h(B, C, D)+X[i]+0x6ed9eba1,s);
		}
		
		/// <summary>
		/// Helper method to get byte values for the BitArray object
		/// </summary>
		private static byte GetByteFromBitArray(UInt32 bytepos, BitArray ba)
		{
			byte result = 0;
			int limit = (int)bytepos*8;
			for (int i = 0; i < 8; i++)
			{
				// Bit limit is weighted 128 and bit limit+7 weighted 1.
				result += (byte)(Math.Pow(2, 7 - i) * Convert.ToUInt32(ba[limit + i]));
			}
			return result;
		}
	} // End MD4 Class
}
