/*
 * Holds a table of 100 strings packed into one byte array and hands each out through its own
 * parameterless static accessor. The static constructor allocates a 100-slot cache and transforms
 * every byte of the array in place before any accessor can run. Each accessor then returns its
 * cache slot if it is filled, or calls Decode to read a fixed UTF-8 slice, store it in that slot
 * and return it. The slices lie end to end in slot order from offset 0 to 2122. Single upper-case
 * names and aA to aX use the even slots, and single lower-case names and aa to ax use the odd
 * ones, so each slot belongs to exactly one accessor.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ay {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class db {
		/// <summary>
		/// Shared by every accessor; after the static constructor it holds the transformed bytes
		/// that Decode reads, and nothing in this class changes it again. Assigning a different
		/// array later would make later first calls read from that array.
		/// </summary>
		internal static byte[] bytes;
		/// <summary>
		/// One slot per accessor, indexed 0 to 99; a null slot means the string has not been
		/// decoded yet. A decoded string is never null, even for a zero-length slice, so a filled
		/// slot is never decoded again.
		/// </summary>
		internal static string[] cache;
		/// <summary>
		/// Decodes length bytes starting at offset as UTF-8 and stores the result at cache[index]
		/// before returning it, so later calls to the same accessor skip the decode. Offset and
		/// length count bytes, not characters, so a slice that contains multibyte sequences yields
		/// a shorter string. If offset plus length ran past the array, GetString would throw
		/// ArgumentOutOfRangeException and nothing would be cached. There is no lock, so two
		/// threads calling the same accessor at once can both decode, and each writes an equal
		/// string to the slot.
		/// </summary>
		private static string Decode(int index, int offset, int length) {
			string value = Encoding.UTF8.GetString(bytes, offset, length);
			cache[index] = value;
			return value;
		}

		/// <summary>
		/// Slot 0 starts the table at offset 0 and covers 18 bytes, ending at 18, where a() (slot
		/// 1) begins.
		/// </summary>
		public static string A() {
			return cache[0] ?? Decode(0, 0, 18);
		}

		/// <summary>
		/// Slot 2 starts at 31 because a() covers 18 + 13 = 31. Each accessor's offset is the
		/// previous slot's offset plus its length.
		/// </summary>
		public static string B() {
			return cache[2] ?? Decode(2, 31, 20);
		}

		/// <summary>
		/// Slot 4 has length 0, so Decode returns an empty string. The slice starts at 77, where
		/// b() ends (51 + 26), and c() starts at the same 77. The empty string is not null, so it
		/// is cached like any other result.
		/// </summary>
		public static string C() {
			return cache[4] ?? Decode(4, 77, 0);
		}

		/// <summary>
		/// A 65-byte slice from 94 to 159, followed directly by d() at 159.
		/// </summary>
		public static string D() {
			return cache[6] ?? Decode(6, 94, 65);
		}

		public static string E() {
			return cache[8] ?? Decode(8, 173, 6);
		}

		public static string F() {
			return cache[10] ?? Decode(10, 186, 9);
		}

		/// <summary>
		/// 37 bytes from 257 to 294, which leaves room for g()'s single byte before H() starts at
		/// 295.
		/// </summary>
		public static string G() {
			return cache[12] ?? Decode(12, 257, 37);
		}

		public static string H() {
			return cache[14] ?? Decode(14, 295, 27);
		}

		public static string I() {
			return cache[16] ?? Decode(16, 329, 7);
		}

		public static string J() {
			return cache[18] ?? Decode(18, 356, 31);
		}

		public static string K() {
			return cache[20] ?? Decode(20, 435, 11);
		}

		public static string L() {
			return cache[22] ?? Decode(22, 484, 31);
		}

		public static string M() {
			return cache[24] ?? Decode(24, 522, 32);
		}

		public static string N() {
			return cache[26] ?? Decode(26, 565, 7);
		}

		public static string O() {
			return cache[28] ?? Decode(28, 587, 14);
		}

		public static string P() {
			return cache[30] ?? Decode(30, 604, 5);
		}

		public static string Q() {
			return cache[32] ?? Decode(32, 614, 10);
		}

		public static string R() {
			return cache[34] ?? Decode(34, 636, 9);
		}

		public static string S() {
			return cache[36] ?? Decode(36, 666, 23);
		}

		public static string T() {
			return cache[38] ?? Decode(38, 692, 6);
		}

		public static string U() {
			return cache[40] ?? Decode(40, 705, 41);
		}

		public static string V() {
			return cache[42] ?? Decode(42, 753, 74);
		}

		public static string W() {
			return cache[44] ?? Decode(44, 837, 49);
		}

		/// <summary>
		/// Slot 46 covers a single byte, from 932 to 933, directly before x() at 933.
		/// </summary>
		public static string X() {
			return cache[46] ?? Decode(46, 932, 1);
		}

		public static string Y() {
			return cache[48] ?? Decode(48, 936, 5);
		}

		public static string Z() {
			return cache[50] ?? Decode(50, 965, 2);
		}

		/// <summary>
		/// After Z at slot 50, the two-letter upper-case names continue on even slots from 52. This
		/// slice runs from 975 to 985, right after z() ends at 975.
		/// </summary>
		public static string aA() {
			return cache[52] ?? Decode(52, 975, 10);
		}

		public static string aB() {
			return cache[54] ?? Decode(54, 987, 7);
		}

		public static string aC() {
			return cache[56] ?? Decode(56, 1001, 2);
		}

		public static string aD() {
			return cache[58] ?? Decode(58, 1005, 6);
		}

		public static string aE() {
			return cache[60] ?? Decode(60, 1016, 10);
		}

		public static string aF() {
			return cache[62] ?? Decode(62, 1028, 3);
		}

		public static string aG() {
			return cache[64] ?? Decode(64, 1049, 4);
		}

		public static string aH() {
			return cache[66] ?? Decode(66, 1063, 21);
		}

		/// <summary>
		/// A 70-byte slice, 1101 to 1171, after which ai() starts at 1171.
		/// </summary>
		public static string aI() {
			return cache[68] ?? Decode(68, 1101, 70);
		}

		public static string aJ() {
			return cache[70] ?? Decode(70, 1180, 13);
		}

		public static string aK() {
			return cache[72] ?? Decode(72, 1213, 11);
		}

		public static string aL() {
			return cache[74] ?? Decode(74, 1295, 4);
		}

		public static string aM() {
			return cache[76] ?? Decode(76, 1300, 18);
		}

		public static string aN() {
			return cache[78] ?? Decode(78, 1350, 30);
		}

		/// <summary>
		/// The longest slice in the table, 99 bytes from 1401 to 1500.
		/// </summary>
		public static string aO() {
			return cache[80] ?? Decode(80, 1401, 99);
		}

		public static string aP() {
			return cache[82] ?? Decode(82, 1521, 48);
		}

		public static string aQ() {
			return cache[84] ?? Decode(84, 1624, 31);
		}

		public static string aR() {
			return cache[86] ?? Decode(86, 1686, 31);
		}

		public static string aS() {
			return cache[88] ?? Decode(88, 1778, 19);
		}

		public static string aT() {
			return cache[90] ?? Decode(90, 1801, 10);
		}

		public static string aU() {
			return cache[92] ?? Decode(92, 1815, 35);
		}

		public static string aV() {
			return cache[94] ?? Decode(94, 1860, 47);
		}

		/// <summary>
		/// 64 bytes from 1962 to 2026, where aw() continues.
		/// </summary>
		public static string aW() {
			return cache[96] ?? Decode(96, 1962, 64);
		}

		public static string aX() {
			return cache[98] ?? Decode(98, 2083, 11);
		}

		/// <summary>
		/// The single lower-case names fill the odd slots. Slot 1 reads 18 to 31, between A() and
		/// B().
		/// </summary>
		public static string a() {
			return cache[1] ?? Decode(1, 18, 13);
		}

		public static string b() {
			return cache[3] ?? Decode(3, 51, 26);
		}

		public static string c() {
			// Shares start offset 77 with C(). Because C() reads zero bytes, the two slices do not
			// overlap, and this one runs 77 to 94.
			return cache[5] ?? Decode(5, 77, 17);
		}

		public static string d() {
			return cache[7] ?? Decode(7, 159, 14);
		}

		public static string e() {
			return cache[9] ?? Decode(9, 179, 7);
		}

		public static string f() {
			return cache[11] ?? Decode(11, 195, 62);
		}

		/// <summary>
		/// A single byte at 294, between G() ending at 294 and H() starting at 295.
		/// </summary>
		public static string g() {
			return cache[13] ?? Decode(13, 294, 1);
		}

		public static string h() {
			return cache[15] ?? Decode(15, 322, 7);
		}

		public static string i() {
			return cache[17] ?? Decode(17, 336, 20);
		}

		public static string j() {
			return cache[19] ?? Decode(19, 387, 48);
		}

		public static string k() {
			return cache[21] ?? Decode(21, 446, 38);
		}

		public static string l() {
			return cache[23] ?? Decode(23, 515, 7);
		}

		public static string m() {
			return cache[25] ?? Decode(25, 554, 11);
		}

		public static string n() {
			return cache[27] ?? Decode(27, 572, 15);
		}

		public static string o() {
			return cache[29] ?? Decode(29, 601, 3);
		}

		public static string p() {
			return cache[31] ?? Decode(31, 609, 5);
		}

		public static string q() {
			return cache[33] ?? Decode(33, 624, 12);
		}

		public static string r() {
			return cache[35] ?? Decode(35, 645, 21);
		}

		public static string s() {
			return cache[37] ?? Decode(37, 689, 3);
		}

		public static string t() {
			return cache[39] ?? Decode(39, 698, 7);
		}

		public static string u() {
			return cache[41] ?? Decode(41, 746, 7);
		}

		public static string v() {
			return cache[43] ?? Decode(43, 827, 10);
		}

		public static string w() {
			return cache[45] ?? Decode(45, 886, 46);
		}

		public static string x() {
			return cache[47] ?? Decode(47, 933, 3);
		}

		public static string y() {
			return cache[49] ?? Decode(49, 941, 24);
		}

		public static string z() {
			return cache[51] ?? Decode(51, 967, 8);
		}

		/// <summary>
		/// Two-letter lower-case names continue on odd slots from 53. This one reads 985 to 987,
		/// between aA() and aB().
		/// </summary>
		public static string aa() {
			return cache[53] ?? Decode(53, 985, 2);
		}

		public static string ab() {
			return cache[55] ?? Decode(55, 994, 7);
		}

		public static string ac() {
			return cache[57] ?? Decode(57, 1003, 2);
		}

		public static string ad() {
			return cache[59] ?? Decode(59, 1011, 5);
		}

		public static string ae() {
			return cache[61] ?? Decode(61, 1026, 2);
		}

		public static string af() {
			return cache[63] ?? Decode(63, 1031, 18);
		}

		public static string ag() {
			return cache[65] ?? Decode(65, 1053, 10);
		}

		public static string ah() {
			return cache[67] ?? Decode(67, 1084, 17);
		}

		public static string ai() {
			return cache[69] ?? Decode(69, 1171, 9);
		}

		public static string aj() {
			return cache[71] ?? Decode(71, 1193, 20);
		}

		public static string ak() {
			return cache[73] ?? Decode(73, 1224, 71);
		}

		/// <summary>
		/// A single byte at 1299, between aL() (1295 to 1299) and aM() from 1300.
		/// </summary>
		public static string al() {
			return cache[75] ?? Decode(75, 1299, 1);
		}

		public static string am() {
			return cache[77] ?? Decode(77, 1318, 32);
		}

		public static string an() {
			return cache[79] ?? Decode(79, 1380, 21);
		}

		public static string ao() {
			return cache[81] ?? Decode(81, 1500, 21);
		}

		public static string ap() {
			return cache[83] ?? Decode(83, 1569, 55);
		}

		public static string aq() {
			return cache[85] ?? Decode(85, 1655, 31);
		}

		public static string ar() {
			return cache[87] ?? Decode(87, 1717, 61);
		}

		/// <summary>
		/// The @ prefix lets the C# keyword as serve as a method name, so callers write db.@as().
		/// It reads 4 bytes from 1797.
		/// </summary>
		public static string @as() {
			return cache[89] ?? Decode(89, 1797, 4);
		}

		public static string at() {
			return cache[91] ?? Decode(91, 1811, 4);
		}

		public static string au() {
			return cache[93] ?? Decode(93, 1850, 10);
		}

		public static string av() {
			return cache[95] ?? Decode(95, 1907, 55);
		}

		public static string aw() {
			return cache[97] ?? Decode(97, 2026, 57);
		}

		/// <summary>
		/// Slot 99 is the last cache slot, and its slice, 2094 to 2122, is the last in the table. A
		/// further accessor would need a larger cache array and bytes past 2122.
		/// </summary>
		public static string ax() {
			return cache[99] ?? Decode(99, 2094, 28);
		}

		/// <summary>
		/// The runtime runs this once, before the first access to any static member of db. Every
		/// accessor therefore sees a ready cache and already transformed bytes, whichever accessor
		/// is called first. The cache starts empty here and fills lazily.
		/// </summary>
		static db() {
			// 100 slots match the indices 0 to 99 used by the accessors. An index of 100 or more
			// would throw IndexOutOfRangeException at the lookup, before Decode is reached.
			cache = new string[100];
			// These stored values are not what Decode reads; the loop below must rewrite them
			// first.
			bytes = new byte[] {
				231, 234, 230, 224, 232, 234, 255, 249, 253, 235,
				225, 242, 238, 137, 206, 214, 213, 213, 245, 216, 208, 214,
				218, 216, 193, 199, 243, 217, 211, 212, 223, 241, 239, 255,
				237, 234, 250, 234, 232, 173, 231, 251, 244, 228, 232, 244,
				237, 234, 244, 187, 191, 190, 190, 246, 242, 189, 255, 242,
				254, 248, 240, 242, 231, 225, 198, 203, 154, 140, 136, 154,
				159, 132, 140, 132, 206, 207, 200, 138, 133, 139, 147, 157,
				157, 138, 138, 151, 157, 142, 154, 221, 154, 149, 151, 131,
				164, 135, 165, 187, 173, 187, 186, 166, 169, 190, 226, 228,
				187, 241, 187, 224, 228, 164, 180, 191, 248, 254, 165, 238,
				161, 250, 242, 178, 162, 180, 246, 181, 187, 161, 66, 11,
				70, 92, 66, 67, 0, 13, 70, 70, 83, 68, 84, 78, 69, 73,
				83, 65, 89, 77, 87, 80, 82, 29, 84, 82, 89, 93, 67, 69,
				81, 116, 102, 103, 103, 126, 107, 107, 67, 127, 107, 100, 105, 111,
				117, 64, 107, 106, 125, 119, 125, 84, 113, 101, 117, 113, 126, 114,
				93, 120, 117, 101, 123, 102, 5, 13, 28, 4, 11, 28, 31, 12,
				5, 6, 64, 17, 20, 8, 7, 0, 9, 8, 17, 23, 25, 95,
				26, 28, 27, 31, 21, 21, 86, 80, 15, 69, 55, 108, 104, 38,
				32, 111, 46, 63, 45, 52, 51, 36, 52, 103, 99, 62, 107, 38,
				127, 121, 56, 48, 46, 125, 38, 50, 50, 113, 113, 44, 102, 40,
				141, 237, 201, 192, 194, 202, 200, 141, 214, 204, 128, 209, 212, 200,
				199, 192, 201, 200, 152, 204, 208, 210, 221, 201, 209, 219, 213, 213,
				150, 218, 209, 198, 249, 234, 239, 236, 174, 168, 171, 195, 227, 247,
				233, 247, 227, 167, 233, 224, 233, 232, 249, 254, 247, 241, 251, 189,
				247, 235, 243, 244, 230, 227, 253, 250, 132, 197, 129, 186, 154, 157,
				137, 140, 143, 140, 179, 149, 148, 130, 133, 136, 191, 149, 156, 217,
				145, 153, 220, 148, 156, 131, 133, 133, 214, 132, 128, 135, 175, 170,
				165, 231, 155, 161, 169, 181, 178, 166, 163, 181, 163, 163, 228, 160,
				180, 191, 248, 182, 184, 255, 181, 179, 162, 166, 164, 241, 165, 163,
				166, 176, 75, 70, 6, 123, 75, 78, 72, 13, 88, 70, 82, 78,
				6, 72, 86, 5, 84, 94, 95, 88, 74, 86, 74, 88, 18, 90,
				94, 65, 67, 67, 20, 88, 111, 120, 123, 104, 105, 106, 44, 97,
				103, 109, 103, 117, 110, 39, 62, 37, 97, 43, 101, 120, 109, 102,
				114, 126, 64, 118, 99, 100, 122, 99, 85, 103, 13, 30, 5, 12,
				0, 27, 76, 74, 25, 83, 29, 70, 70, 10, 17, 22, 14, 91,
				26, 28, 94, 22, 18, 14, 6, 18, 30, 18, 19, 87, 27, 19,
				106, 48, 121, 52, 7, 33, 58, 44, 46, 42, 36, 97, 47, 41,
				52, 48, 46, 123, 53, 60, 45, 44, 61, 58, 55, 115, 53, 63,
				53, 56, 48, 60, 196, 204, 134, 196, 203, 220, 223, 204, 197, 198,
				233, 207, 208, 198, 200, 204, 222, 155, 215, 204, 202, 207, 201, 201,
				146, 222, 213, 194, 197, 214, 211, 208, 170, 238, 230, 234, 225, 235,
				229, 227, 229, 173, 228, 238, 235, 230, 237, 235, 183, 247, 241, 234,
				234, 248, 249, 233, 191, 227, 231, 245, 227, 249, 248, 250, 137, 128,
				197, 155, 139, 158, 153, 132, 144, 134, 132, 148, 136, 139, 139, 134,
				145, 214, 153, 141, 138, 154, 145, 141, 134, 144, 130, 146, 154, 152,
				147, 156, 164, 174, 186, 187, 161, 189, 160, 162, 161, 168, 237, 162,
				174, 162, 167, 174, 185, 169, 189, 184, 170, 186, 241, 184, 188, 167,
				162, 168, 190, 182, 167, 248, 79, 69, 92, 91, 87, 92, 77, 91,
				71, 14, 68, 72, 85, 68, 75, 83, 95, 73, 93, 93, 19, 90,
				82, 73, 64, 74, 69, 65, 82, 86, 64, 80, 39, 111, 97, 122,
				109, 96, 122, 104, 112, 102, 100, 44, 99, 105, 112, 119, 99, 122,
				116, 117, 125, 119, 110, 114, 127, 118, 118, 120, 100, 114, 114, 122,
				18, 5, 13, 29, 64, 31, 5, 29, 7, 89, 79, 78, 10, 8,
				7, 4, 22, 19, 23, 10, 10, 80, 22, 25, 27, 0, 3, 94,
				6, 0, 16, 16, 50, 63, 59, 44, 60, 57, 37, 46, 39, 108,
				48, 55, 39, 105, 40, 42, 61, 32, 25, 42, 61, 43, 53, 48,
				55, 46, 112, 107, 118, 44, 23, 52, 222, 206, 207, 198, 220, 214,
				128, 156, 146, 222, 128, 155, 134, 220, 232, 192, 204, 222, 212, 247,
				223, 210, 217, 192, 146, 137, 144, 202, 251, 210, 199, 198, 235, 236,
				237, 244, 174, 181, 172, 246, 203, 237, 244, 228, 244, 226, 247, 241,
				243, 245, 255, 214, 252, 245, 249, 254, 230, 224, 237, 208, 195, 195,
				220, 181, 175, 185, 186, 166, 188, 169, 131, 159, 128, 138, 132, 133,
				131, 137, 196, 128, 130, 158, 155, 140, 138, 158, 158, 145, 151, 211,
				132, 131, 143, 158, 154, 146, 234, 191, 167, 233, 162, 174, 185, 163,
				161, 171, 236, 225, 163, 191, 173, 177, 179, 181, 191, 247, 240, 241,
				144, 188, 167, 189, 179, 185, 179, 179, 244, 133, 75, 88, 91, 94,
				65, 93, 72, 104, 90, 87, 69, 79, 85, 78, 75, 75, 20, 108,
				81, 87, 16, 90, 68, 88, 18, 68, 89, 69, 94, 23, 85, 71,
				109, 120, 50, 41, 34, 127, 122, 108, 65, 81, 65, 82, 78, 108,
				115, 51, 115, 72, 86, 116, 75, 75, 55, 82, 95, 103, 85, 97,
				99, 70, 123, 93, 92, 49, 41, 84, 83, 65, 27, 61, 14, 2,
				14, 47, 7, 10, 1, 53, 22, 26, 22, 60, 6, 15, 21, 15,
				11, 60, 35, 62, 37, 63, 1, 24, 43, 37, 10, 32, 58, 33,
				41, 62, 49, 112, 114, 119, 114, 11, 43, 38, 59, 55, 61, 27,
				44, 62, 50, 57, 20, 33, 49, 60, 51, 32, 59, 39, 193, 216,
				132, 137, 237, 227, 254, 255, 215, 205, 212, 200, 203, 194, 225, 203,
				204, 210, 202, 214, 208, 210, 217, 211, 198, 242, 194, 214, 197, 242,
				204, 208, 233, 254, 252, 232, 236, 227, 233, 221, 227, 240, 243, 246,
				233, 245, 224, 192, 226, 239, 253, 247, 237, 246, 243, 243, 188, 196,
				249, 255, 222, 246, 230, 241, 157, 138, 154, 140, 188, 138, 130, 137,
				135, 145, 137, 143, 129, 175, 133, 151, 158, 140, 153, 139, 155, 223,
				142, 152, 156, 151, 153, 159, 145, 215, 201, 213, 177, 251, 181, 229,
				238, 137, 185, 161, 174, 227, 168, 160, 180, 163, 179, 164, 168, 190,
				248, 171, 187, 177, 184, 184, 160, 186, 190, 182, 246, 234, 244, 174,
				27, 86, 4, 9, 124, 78, 91, 13, 84, 66, 76, 84, 67, 7,
				25, 5, 65, 9, 69, 120, 80, 75, 85, 75, 91, 65, 69, 66,
				102, 69, 91, 86, 111, 120, 123, 92, 126, 91, 101, 96, 103, 103,
				100, 93, 40, 111, 108, 89, 32, 118, 117, 69, 36, 108, 111, 65,
				60, 117, 118, 119, 112, 103, 99, 113, 71, 14, 16, 29, 67, 6,
				28, 14, 39, 17, 18, 14, 20, 71, 7, 13, 31, 24, 19, 89,
				24, 16, 14, 93, 23, 11, 25, 2, 2, 30, 26, 18, 106, 40,
				39, 39, 32, 42, 47, 57, 43, 44, 46, 109, 102, 48, 45, 41,
				54, 123, 60, 60, 56, 62, 41, 49, 38, 115, 36, 62, 118, 36,
				32, 52, 216, 223, 193, 199, 201, 143, 193, 204, 203, 205, 128, 192,
				214, 215, 138, 139, 223, 195, 221, 155, 156, 159, 145, 144, 194, 196,
				212, 156, 211, 207, 192, 149, 167, 166, 224, 224, 234, 234, 194, 236,
				246, 234, 246, 228, 166, 234, 225, 246, 233, 250, 255, 240, 240, 248,
				188, 237, 224, 252, 228, 254, 245, 248, 248, 181, 143, 153, 154, 134,
				156, 193, 169, 131, 134, 195, 143, 135, 198, 142, 138, 149, 143, 143,
				216, 138, 138, 141, 153, 156, 159, 211, 149, 137, 149, 146, 132, 129,
				163, 164, 166, 231, 143, 173, 191, 185, 176, 162, 163, 181, 150, 176,
				160, 128, 162, 175, 139, 188, 172, 169, 181, 190, 183, 135, 185, 188,
				179, 184, 161, 161, 10, 77, 71, 91, 14, 91, 68, 72, 2, 66,
				80, 81, 6, 83, 75, 5, 89, 84, 86, 95, 87, 88, 73, 79,
				87, 19, 68, 89, 83, 23, 68, 84, 121, 120, 127, 102, 124, 107,
				44, 123, 99, 118, 108, 117, 40, 39, 73, 100, 99, 59, 113, 119,
				125, 112, 110, 111, 119, 112, 100, 125, 111, 55, 103, 125, 5, 28,
				72, 25, 28, 6, 1, 12, 16, 26, 64, 17, 7, 20, 23, 18,
				21, 9, 28, 89, 16, 16, 8, 93, 1, 22, 4, 95, 91, 90,
				4, 2, 46, 102, 45, 49, 58, 98, 58, 44, 55, 47, 52, 108,
				53, 34, 48, 48, 42, 31, 49, 42, 61, 48, 50, 51, 55, 48,
				36, 52, 50, 119, 50, 39, 197, 198, 136, 254, 237, 233, 130, 141,
				227, 207, 204, 206, 209, 206, 202, 194, 154, 203, 202, 214, 221, 218,
				207, 206, 146, 199, 223, 145, 211, 207, 221, 193, 164, 205, 233, 253,
				239, 227, 172, 232, 240, 241, 239, 243, 166, 232, 231, 230, 239, 233,
				234, 252, 250, 191, 254, 232, 230, 179, 245, 233, 245, 242, 228, 225,
				131, 132, 134, 201, 158, 157, 131, 157, 135, 145, 148, 152, 198, 144,
				133, 150, 218, 149, 151, 141, 222, 140, 153, 137, 183, 157, 148, 209,
				153, 145, 212, 156, 164, 187, 189, 189, 238, 188, 184, 191, 167, 162,
				173, 237, 230, 162, 188, 172, 174, 178, 182, 190, 240, 241, 242, 155,
				179, 186, 188, 180, 178, 247, 160, 186, 10, 91, 90, 70, 77, 74,
				95, 94, 2, 78, 69, 82, 85, 70, 67, 64, 26, 28, 67, 9,
				67, 24, 105, 83, 89, 93, 95, 70, 88, 23, 28, 83, 107, 98,
				100, 108, 106, 47, 120, 98, 34, 103, 101, 114, 99, 117, 109, 100,
				118, 114, 98, 124, 55, 79, 110, 114, 113, 118, 99, 98, 127, 121,
				115, 53, 14, 14, 27, 12, 28, 6, 13, 1, 11, 16, 5, 5,
				70, 45, 55, 42, 52, 91, 95, 2, 78, 2, 91, 93, 20, 1,
				31, 28, 86, 80, 15, 68, 55, 108, 104, 40, 32, 43, 108, 57,
				35, 33, 9, 5, 102, 96, 63, 119, 39, 124, 15, 48, 48, 18,
				57, 46, 33, 50, 55, 52, 6, 37, 59, 54, 207, 216, 219, 198,
				220, 196, 201, 212, 159, 143, 128, 192, 202, 203, 203, 210, 223, 223,
				133, 248, 235, 235, 244, 205, 211, 193, 213, 223, 194, 138, 207, 133,
				247, 167, 168, 249, 235, 253, 225, 228, 246, 247, 229, 229, 195, 255,
				240, 224, 244, 232, 241, 246, 240, 236, 161, 230, 163, 238, 209, 196,
				194, 223, 203, 208, 184, 185, 167, 187, 189, 138, 130, 137, 139, 141,
				135, 193, 172, 180, 171, 171, 218, 157, 151, 139, 222, 216, 135, 205,
				143, 212, 208, 133, 153, 215, 211, 142, 251, 182, 239, 233, 175, 161,
				168, 237, 182, 162, 162, 136, 130, 231, 227, 190, 232, 166, 255, 159,
				191, 182, 176, 184, 182, 243, 164, 190, 246, 164, 177, 187, 78, 11,
				69, 76, 93, 92, 77, 74, 71, 3, 66, 64, 69, 76, 4, 81,
				85, 27, 93, 65, 74, 90, 82, 78, 91, 92, 94, 29, 22, 90,
				81, 70, 121, 106, 111, 108, 46, 70, 72, 45, 63, 35, 115, 104,
				104, 96, 104, 96, 58, 125, 121, 111, 119, 124, 115, 115, 50, 52,
				107, 33, 107, 48, 52, 102, 3, 17, 13, 73, 11, 23, 15, 8,
				7, 7, 19, 65, 11, 6, 28, 12, 23, 14, 21, 89, 19, 26,
				15, 14, 19, 20, 21, 81, 5, 30, 14, 16, 106, 45, 39, 59,
				110, 104, 55, 124, 63, 100, 38, 32, 48, 46, 39, 42, 52, 40,
				120, 58, 49, 50, 62, 52, 60, 54, 52, 113, 37, 62, 46, 48,
				138, 206, 208, 202, 203, 202, 200, 222, 130, 206, 193, 217, 207, 202,
				209, 200, 154, 214, 221, 202, 205, 222, 219, 216, 146, 192, 217, 203,
				211, 151, 210, 218, 248, 171, 175, 174, 162, 175, 254, 232, 239, 236,
				246, 232, 232, 224, 184, 231, 232, 165, 164, 251, 236, 161, 213, 243,
				252, 246, 226, 177, 211, 239, 247, 240, 154, 159, 129, 134, 128, 213,
				208, 143, 144, 221
			};
			// Each byte is XORed with its own position and with 0xAA, in place. The int result is
			// cast to byte, so only the low eight bits of the position count: at position 300 the
			// position contributes 300 & 0xFF = 44, along with 0xAA. XOR undoes itself, so running
			// this loop a second time would restore the stored values, and every later first
			// decode would read the wrong bytes.
			for (int index = 0; index < bytes.Length; index++) {
				bytes[index] = (byte)(bytes[index] ^ index ^ 0xAA);
			}
		}
	}
}
