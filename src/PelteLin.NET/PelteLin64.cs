/*
 * Converts bytes or strings to and from a 64-character alphabet. The alphabet runs digits, then
 * upper case, then lower case, then + and /, so the output does not match Convert.ToBase64String
 * and has no = padding. The class also writes longs as fixed-width base-64 digit strings, reads
 * them back, and shifts base-64 text against a key one digit at a time. All conversions go through
 * codes64, either directly or through getNrOfBase64 and getBase64Char.
 */
using System;

namespace PelteLin.NET
{
	public class PelteLin64
	{
		// base64 codes
		private static System.String codes64 = ("0123456789" + ("ABCDEFGHIJKLMNOPQRSTUVWXYZ" + ("abcdefghijklmnopqrstuvwxyz" + "+/")));
		
		/// <summary>
		/// Adds each byte to temp and emits one character per full 6 bits, keeping only the
		/// leftover low bits; a final partial group is shifted left to fill 6 bits. Example: byte
		/// 255 gives digit 63 ('/') with 3 left over, then 3 &lt;&lt; 4 = 48 gives 'm', so the
		/// result is "/m".
		/// </summary>
		public static System.String encode64(byte[] data)
		{
			System.String result = "";
			int bits = 0;
			int temp = 0;
			int currch = 0;
			
			for (int i = 0; (i < data.Length); i++)
			{
				currch = data[i];
				temp = (temp * 256) + currch;
				bits += 8;
				while (bits >= 6)
				{
					bits -= 6;
					currch = temp / (1 << bits);
					temp = temp % (1 << bits);
					result += codes64.Substring(currch, 1);
				}
			}
			if (bits > 0)
			{
				currch = temp << (6 - bits);
				result += codes64.Substring(currch, 1);
			}
			
			return result;
		}
		
		public static System.String encode64(System.String data)
		{
			System.String result = "";
			int bits = 0;
			int temp = 0;
			int currch = 0;
			
			for (int i = 0; (i < data.Length); i++)
			{
				// Only the low 8 bits of each char are kept.
				currch = data[i] % 256;
				temp = (temp * 256) + currch;
				bits += 8;
				while (bits >= 6)
				{
					bits -= 6;
					currch = temp / (1 << bits);
					temp = temp % (1 << bits);
					result += codes64.Substring(currch, 1);
				}
			}
			if (bits > 0)
			{
				currch = temp << (6 - bits);
				result += codes64.Substring(currch, 1);
			}
			
			return result;
		}
		
		/// <summary>
		/// Rebuilds one character per 8 bits of 6-bit digits. Leftover bits under 8 are dropped,
		/// including the fill bits from encode64, and decoding stops at the first character not in
		/// codes64.
		/// </summary>
		public static System.String decode64(System.String s)
		{
			System.String ret = "";
			int bits = 0;
			int temp = 0;
			
			for (int i = 0; (i < s.Length); i++)
			{
				int currch = codes64.IndexOf(s.Substring(i, 1));
				
				if (currch >= 0)
				{
					temp = (temp * 64) + currch;
					bits += 6;
					if (bits >= 8)
					{
						bits -= 8;
						currch = temp >> bits;
						temp = temp % (1 << bits);
						currch %= 256;
						ret += clsVB.Chr(currch);
					}
				}
				else
					break;
			}
			
			return ret;
		}
		
		public static int getNrOfBase64(char c)
		{
			int nr = - 1;
			
			nr = codes64.IndexOf(c);
			
			return nr;
		}
		
		public static char getBase64Char(int iDigit)
		{
			char cBase64 = '0';
			
			// Digits outside 0..63 give '0' instead of throwing.
			if ((iDigit >= 0) && (iDigit < 64))
			{
				cBase64 = codes64[iDigit];
			}
			
			return cBase64;
		}
		
		public static System.String getLongIntAsBase64(long lValue, int iLen)
		{
			System.String sBase64 = "";
			int iLength = 0;
			long lCalc = 0;
			long lTemp = 0;
			
			//get needed length
			do 
			{
				// iLength grows until lValue / 64^(iLength-1) is below 64. For 4100, 4100/1 and
				// 4100/64 = 64 are too big, and 4100/4096 = 1 stops the loop at iLength 3, giving
				// digits 1, 0, 4, or "104".
				lTemp = (long) System.Math.Pow(64, iLength);
				lCalc = lValue / lTemp;
				iLength++;
			}
			while (lCalc >= 64);
			
			//convert number in the right base
			for (int i = iLength - 1; (i >= 0); i--)
			{
				lTemp = (long) System.Math.Pow(64, i);
				int iDigit = (int) (lValue / lTemp);
				sBase64 += getBase64Char(iDigit);
				lValue = lValue - (lTemp * iDigit);
			}
			
			//cut off to requested lendth if to long
			if (sBase64.Length > iLen)
			{
				// Keeps the lowest iLen digits: "104" with iLen 2 becomes "04".
				sBase64 = sBase64.Substring(sBase64.Length - iLen, iLen);
			}
			
			//do not shorten it if it is to short
			if (sBase64.Length < iLen)
			{
				sBase64 = SWUtil.fillString("", '0', iLen - sBase64.Length, true) + sBase64;
			}
			
			return sBase64;
		}
		
		public static long getBase64AsLongInt(System.String sBase64)
		{
			long lRetValue = 0;
			long lchar = 1;
			
			int iUntilDigit = sBase64.Length - 5;		//used to cut off digits wenn Base64 has to many digits to fit in integer
			if (iUntilDigit < 1)
				iUntilDigit = 1;
			
			// Walks back from the last character to index iUntilDigit - 1, so at most the last six
			// digits count: "ABCDEFGH" reads only "CDEFGH". An empty string gives 0.
			for (int i = sBase64.Length; i >= iUntilDigit; i--)
			{
				int idigit = getNrOfBase64(sBase64[i - 1]);
				
				lRetValue += idigit * lchar;
				lchar *= 64;
			}
			
			return lRetValue;
		}
		
		public static System.String fitBase64(System.String sCode)
		{
			System.String sNewCode = "";
			
			for (int i = 0; i < sCode.Length; i++)
			{
				if (getNrOfBase64(sCode[i]) >= 0)
				{
					sNewCode += sCode[i];
				}
			}
			
			return sNewCode;
		}
		
		public static System.String encryptBase64(System.String sString, System.String sCode)
		{
			System.String sEncrypted = "";
			
			//variable length of coding key (only Base64 digits are part of the coding key)
			sCode = fitBase64(sCode);
			
			//variable position in key where to start (since the key length can vary)
			int i = sCode.Length - (5 % sCode.Length) - 1;
			
			// Each output digit is (text digit + key digit) mod 64, reading the key backwards from
			// i and wrapping to its end. With an 8-digit key, i starts at 2. Text 'A' (10) plus
			// key digit 60 gives 6, which is '6'. A key with no base-64 characters makes 5 % 0
			// throw DivideByZeroException.
			for (int j = 0; j < sString.Length; j++)
			{
				int c = getNrOfBase64(sString[j]) + getNrOfBase64(sCode[i]);
				c = c % 64;
				
				sEncrypted += getBase64Char(c);
				
				i--;
				if (i < 0)
				{
					i = sCode.Length + i;
				}
			}
			
			return sEncrypted;
		}
		
		public static System.String decryptBase64(System.String sEncoded, System.String sCode)
		{
			System.String sDecoded = "";
			
			sCode = fitBase64(sCode);
			int i = sCode.Length - (5 % sCode.Length) - 1;
			
			for (int j = 0; j < sEncoded.Length; j++)
			{
				// Undoes encryptBase64 using the same start index and walk: 6 minus 60 is -54,
				// plus 64 gives 10, which is 'A' again.
				int c = getNrOfBase64(sEncoded[j]) - getNrOfBase64(sCode[i]);
				if (c < 0)
				{
					c = c + 64;
				}
				
				sDecoded += getBase64Char(c);
				
				i--;
				if (i < 0)
				{
					i = sCode.Length + i;
				}
			}
			
			return sDecoded;
		}
	}
}
