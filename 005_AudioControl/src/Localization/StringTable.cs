/*
 * Serves 42 fixed strings out of one byte array and decodes each one lazily. The static
 * constructor allocates the cache and rewrites every byte of the array in place before any
 * accessor can run, so every slice reads transformed bytes. Each TextN accessor returns its cached
 * slot, or on first use decodes its fixed offset and length as UTF-8 through Decode, which fills
 * the slot. The slices lie end to end, each starting where the previous one ends, running from
 * offset 0 to 650, the array length.
 */
using System.Runtime.InteropServices;
using System.Text;
namespace Localization;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal class StringTable
{
	/// <summary>
	/// Holds the transformed bytes once the static constructor has run. Every accessor's offset and
	/// length index into it, so changing its length or order shifts every string after the change.
	/// </summary>
	internal static byte[] EncodedBytes;

	/// <summary>
	/// One slot per accessor, Text0 through Text41; null marks a string that has not been decoded
	/// yet.
	/// </summary>
	internal static string[] CachedStrings;

	/// <summary>
	/// Decodes bytes offset through offset+length-1 as UTF-8 and stores the result at index, so
	/// later calls skip decoding. Invalid byte sequences become replacement characters rather than
	/// throwing. There is no lock: two threads hitting an empty slot each decode the same bytes and
	/// store equal strings.
	/// </summary>
	private static string Decode(int index, int offset, int length)
	{
		string @string = Encoding.UTF8.GetString(EncodedBytes, offset, length);
		CachedStrings[index] = @string;
		return @string;
	}

	/// <summary>
	/// Pattern shared by all accessors: a null slot triggers Decode with the accessor's own index,
	/// offset and length, and a filled slot is returned as is. Text0 covers bytes 0 to 7.
	/// </summary>
	public static string Text0()
	{
		if (CachedStrings[0] == null)
		{
			return Decode(0, 0, 8);
		}
		return CachedStrings[0];
	}

	public static string Text1()
	{
		if (CachedStrings[1] == null)
		{
			// Offset 8 is Text0's offset 0 plus its length 8, and each following accessor keeps
			// this rule.
			return Decode(1, 8, 11);
		}
		return CachedStrings[1];
	}

	public static string Text2()
	{
		if (CachedStrings[2] == null)
		{
			return Decode(2, 19, 1);
		}
		return CachedStrings[2];
	}

	public static string Text3()
	{
		if (CachedStrings[3] == null)
		{
			return Decode(3, 20, 38);
		}
		return CachedStrings[3];
	}

	public static string Text4()
	{
		if (CachedStrings[4] == null)
		{
			return Decode(4, 58, 29);
		}
		return CachedStrings[4];
	}

	public static string Text5()
	{
		if (CachedStrings[5] == null)
		{
			return Decode(5, 87, 8);
		}
		return CachedStrings[5];
	}

	public static string Text6()
	{
		if (CachedStrings[6] == null)
		{
			return Decode(6, 95, 15);
		}
		return CachedStrings[6];
	}

	public static string Text7()
	{
		if (CachedStrings[7] == null)
		{
			return Decode(7, 110, 14);
		}
		return CachedStrings[7];
	}

	public static string Text8()
	{
		if (CachedStrings[8] == null)
		{
			return Decode(8, 124, 36);
		}
		return CachedStrings[8];
	}

	public static string Text9()
	{
		if (CachedStrings[9] == null)
		{
			return Decode(9, 160, 14);
		}
		return CachedStrings[9];
	}

	public static string Text10()
	{
		if (CachedStrings[10] == null)
		{
			return Decode(10, 174, 10);
		}
		return CachedStrings[10];
	}

	public static string Text11()
	{
		if (CachedStrings[11] == null)
		{
			return Decode(11, 184, 16);
		}
		return CachedStrings[11];
	}

	public static string Text12()
	{
		if (CachedStrings[12] == null)
		{
			return Decode(12, 200, 12);
		}
		return CachedStrings[12];
	}

	public static string Text13()
	{
		if (CachedStrings[13] == null)
		{
			return Decode(13, 212, 3);
		}
		return CachedStrings[13];
	}

	public static string Text14()
	{
		if (CachedStrings[14] == null)
		{
			return Decode(14, 215, 11);
		}
		return CachedStrings[14];
	}

	public static string Text15()
	{
		if (CachedStrings[15] == null)
		{
			return Decode(15, 226, 4);
		}
		return CachedStrings[15];
	}

	public static string Text16()
	{
		if (CachedStrings[16] == null)
		{
			return Decode(16, 230, 21);
		}
		return CachedStrings[16];
	}

	public static string Text17()
	{
		if (CachedStrings[17] == null)
		{
			// Longest slice, 74 bytes from 251, ending just before Text18's offset 325.
			return Decode(17, 251, 74);
		}
		return CachedStrings[17];
	}

	public static string Text18()
	{
		if (CachedStrings[18] == null)
		{
			return Decode(18, 325, 37);
		}
		return CachedStrings[18];
	}

	public static string Text19()
	{
		if (CachedStrings[19] == null)
		{
			return Decode(19, 362, 36);
		}
		return CachedStrings[19];
	}

	public static string Text20()
	{
		if (CachedStrings[20] == null)
		{
			return Decode(20, 398, 17);
		}
		return CachedStrings[20];
	}

	public static string Text21()
	{
		if (CachedStrings[21] == null)
		{
			// Length 0 at offset 415, so this slice is empty and Text22 starts at the same offset.
			return Decode(21, 415, 0);
		}
		return CachedStrings[21];
	}

	public static string Text22()
	{
		if (CachedStrings[22] == null)
		{
			return Decode(22, 415, 4);
		}
		return CachedStrings[22];
	}

	public static string Text23()
	{
		if (CachedStrings[23] == null)
		{
			return Decode(23, 419, 9);
		}
		return CachedStrings[23];
	}

	public static string Text24()
	{
		if (CachedStrings[24] == null)
		{
			return Decode(24, 428, 12);
		}
		return CachedStrings[24];
	}

	public static string Text25()
	{
		if (CachedStrings[25] == null)
		{
			return Decode(25, 440, 18);
		}
		return CachedStrings[25];
	}

	public static string Text26()
	{
		if (CachedStrings[26] == null)
		{
			return Decode(26, 458, 1);
		}
		return CachedStrings[26];
	}

	public static string Text27()
	{
		if (CachedStrings[27] == null)
		{
			return Decode(27, 459, 6);
		}
		return CachedStrings[27];
	}

	public static string Text28()
	{
		if (CachedStrings[28] == null)
		{
			// Text28 and Text29 are the two suffixes ShowToast chooses between by its flag.
			return Decode(28, 465, 11);
		}
		return CachedStrings[28];
	}

	public static string Text29()
	{
		if (CachedStrings[29] == null)
		{
			return Decode(29, 476, 5);
		}
		return CachedStrings[29];
	}

	public static string Text30()
	{
		if (CachedStrings[30] == null)
		{
			// Used as the argument key on every toast and button, and as the key the activation
			// handler reads.
			return Decode(30, 481, 6);
		}
		return CachedStrings[30];
	}

	public static string Text31()
	{
		if (CachedStrings[31] == null)
		{
			// The value that makes the activation handler call primaryAction.
			return Decode(31, 487, 6);
		}
		return CachedStrings[31];
	}

	public static string Text32()
	{
		if (CachedStrings[32] == null)
		{
			return Decode(32, 493, 23);
		}
		return CachedStrings[32];
	}

	public static string Text33()
	{
		if (CachedStrings[33] == null)
		{
			return Decode(33, 516, 19);
		}
		return CachedStrings[33];
	}

	public static string Text34()
	{
		if (CachedStrings[34] == null)
		{
			return Decode(34, 535, 14);
		}
		return CachedStrings[34];
	}

	public static string Text35()
	{
		if (CachedStrings[35] == null)
		{
			return Decode(35, 549, 6);
		}
		return CachedStrings[35];
	}

	public static string Text36()
	{
		if (CachedStrings[36] == null)
		{
			return Decode(36, 555, 7);
		}
		return CachedStrings[36];
	}

	public static string Text37()
	{
		if (CachedStrings[37] == null)
		{
			// Carried by the second button of both toasts. The handler never compares against this
			// accessor, so the value reaches a callback only if it equals Text31 or Text38.
			return Decode(37, 562, 7);
		}
		return CachedStrings[37];
	}

	public static string Text38()
	{
		if (CachedStrings[38] == null)
		{
			// The value that makes the handler call secondaryAction.
			return Decode(38, 569, 7);
		}
		return CachedStrings[38];
	}

	public static string Text39()
	{
		if (CachedStrings[39] == null)
		{
			return Decode(39, 576, 20);
		}
		return CachedStrings[39];
	}

	public static string Text40()
	{
		if (CachedStrings[40] == null)
		{
			return Decode(40, 596, 47);
		}
		return CachedStrings[40];
	}

	public static string Text41()
	{
		if (CachedStrings[41] == null)
		{
			// Last slice: 643 plus 7 ends at 650, the array length. A larger offset or length
			// would make GetString throw.
			return Decode(41, 643, 7);
		}
		return CachedStrings[41];
	}

	/// <summary>
	/// Runs once, before the first static member access, so the cache and the array are ready
	/// before any accessor runs.
	/// </summary>
	static StringTable()
	{
		// Size 42 must match the accessor count; an accessor using index 42 or more would throw
		// IndexOutOfRangeException.
		CachedStrings = new string[42];
		EncodedBytes = new byte[650]
		{
			154, 155, 152, 153, 158, 155, 156, 148, 225, 204,
			217, 206, 210, 194, 233, 236, 254, 242, 231, 132,
			248, 222, 213, 209, 215, 215, 144, 197, 217, 151,
			208, 208, 254, 234, 235, 225, 174, 255, 254, 226,
			225, 230, 243, 242, 166, 238, 234, 245, 239, 239,
			184, 237, 246, 237, 249, 252, 246, 224, 222, 197,
			197, 195, 213, 193, 191, 184, 200, 158, 143, 156,
			204, 131, 141, 151, 192, 178, 179, 164, 167, 160,
			169, 168, 208, 201, 215, 197, 220, 152, 138, 131,
			156, 158, 132, 146, 134, 169, 137, 164, 177, 166,
			186, 170, 129, 132, 134, 138, 238, 173, 168, 172,
			135, 170, 163, 180, 172, 188, 147, 150, 152, 148,
			252, 191, 190, 186, 225, 229, 151, 231, 30, 111,
			108, 28, 3, 107, 27, 29, 99, 14, 20, 18,
			30, 101, 9, 29, 123, 15, 10, 20, 7, 7,
			8, 15, 6, 113, 8, 9, 119, 113, 118, 13,
			73, 121, 109, 104, 122, 106, 95, 101, 109, 113,
			116, 98, 115, 115, 80, 100, 104, 124, 125, 109,
			78, 126, 104, 117, 69, 124, 98, 122, 127, 121,
			115, 81, 3, 25, 13, 10, 26, 0, 30, 20,
			43, 0, 15, 15, 42, 8, 7, 4, 14, 18,
			23, 23, 82, 95, 76, 42, 27, 29, 20, 30,
			1, 36, 0, 12, 38, 46, 27, 40, 56, 42,
			10, 36, 44, 34, 44, 19, 35, 43, 33, 36,
			41, 62, 27, 54, 51, 16, 62, 55, 55, 48,
			36, 2, 19, 27, 17, 22, 254, 139, 130, 137,
			232, 253, 227, 224, 130, 244, 201, 207, 149, 149,
			251, 225, 223, 205, 209, 218, 219, 252, 212, 220,
			220, 212, 213, 244, 192, 210, 218, 193, 170, 220,
			192, 204, 220, 202, 172, 200, 244, 230, 238, 245,
			210, 254, 244, 224, 186, 166, 184, 171, 190, 208,
			206, 189, 215, 229, 245, 255, 226, 195, 237, 229,
			143, 203, 213, 201, 221, 188, 169, 161, 167, 160,
			180, 193, 204, 199, 162, 183, 181, 182, 216, 174,
			151, 145, 207, 207, 173, 163, 130, 158, 149, 146,
			135, 134, 153, 191, 169, 187, 186, 155, 190, 172,
			161, 166, 147, 132, 138, 130, 135, 145, 250, 241,
			248, 159, 140, 144, 145, 253, 133, 186, 190, 226,
			228, 136, 132, 167, 69, 72, 77, 90, 93, 124,
			88, 66, 82, 119, 82, 64, 69, 66, 119, 74,
			92, 79, 79, 88, 76, 90, 96, 126, 94, 82,
			67, 66, 83, 68, 104, 96, 88, 71, 50, 41,
			94, 125, 99, 121, 109, 96, 111, 109, 83, 85,
			72, 37, 74, 105, 119, 109, 113, 124, 115, 113,
			97, 123, 117, 125, 122, 75, 123, 101, 15, 5,
			52, 10, 1, 2, 1, 12, 12, 7, 66, 67,
			70, 69, 65, 84, 88, 91, 40, 11, 17, 27,
			9, 30, 6, 26, 31, 31, 86, 53, 17, 1,
			43, 42, 43, 61, 39, 32, 34, 56, 50, 39,
			33, 53, 35, 6, 42, 101, 47, 43, 60, 56,
			42, 58, 124, 52, 33, 115, 49, 39, 55, 62,
			56, 52, 200, 199, 205, 135, 239, 193, 140, 216,
			210, 199, 193, 213, 195, 135, 208, 202, 154, 217,
			205, 208, 210, 219, 156, 157, 219, 192, 144, 208,
			192, 214, 221, 217, 235, 233, 228, 236, 160, 218,
			252, 233, 227, 247, 229, 197, 239, 244, 233, 236,
			233, 232, 252, 240, 237, 242, 245, 238, 225, 225,
			245, 226, 226, 246, 230, 225, 190, 131, 141, 201,
			155, 159, 136, 140, 150, 134, 192, 136, 149, 199,
			150, 128, 155, 159, 129, 215, 189, 144, 133, 146,
			134, 150, 189, 184, 178, 190, 212, 155, 175, 174,
			172, 186, 238, 187, 163, 237, 176, 166, 179, 181,
			167, 181, 176, 229, 174, 180, 248, 191, 183, 177,
			181, 174, 186, 243, 165, 161, 178, 182, 160, 188,
			68, 76, 6, 123, 75, 92, 88, 76, 80, 87
		};
		// Rewrites each byte in place exactly once. Running the loop again would undo the change,
		// since XOR with the same mask twice restores the byte.
		for (int i = 0; i < EncodedBytes.Length; i++)
		{
			// The mask is the index XOR 0xAA, cut to its low 8 bits by the cast. Index 0 uses 0xAA
			// and index 1 uses 0xAB. Index 256 gives 0x1AA, which the cast cuts to 0xAA, so the
			// masks repeat every 256 bytes.
			EncodedBytes[i] = (byte)(EncodedBytes[i] ^ i ^ 0xAA);
		}
	}
}
