/*
 * Keeps text constants in one XOR-masked byte array and hands each one out by decoding a slice on
 * first request. The static constructor unmasks the whole array once, before any member is used.
 * Each numbered getter then maps to a fixed offset and length, decodes that slice as UTF-8, and
 * stores the result in CachedStrings so later calls skip decoding. The slices lie end to end, each
 * starting where the previous one stops.
 */
namespace StringResources
{

    internal class StringTable
    {

        /// <summary>
        /// After the static constructor runs, this array holds the unmasked bytes, so nothing may
        /// mask it again. It must be at least 372 bytes long, the end of GetString47's slice (362
        /// plus 10), or that getter throws.
        /// </summary>
        internal static byte[] EncryptedBytes = { 201, 196, 198, 221, 203, 193, 216, 196, 198, 199, 197, 210, 197, 213, 205, 213, 206, 210, 215, 215, 216, 214, 208, 216, 220, 210, 221, 212, 215, 195, 192, 212, 233, 227, 229, 236, 224, 251, 255, 238, 237, 239, 239, 243, 242, 238, 240, 233, 255, 238, 234, 245, 247, 242, 253, 250, 247, 231, 248, 228, 251, 245, 250, 244, 131, 135, 134, 136, 131, 138, 154, 140, 142, 150, 133, 136, 136, 139, 141, 139, 159, 157, 145, 156, 146, 155, 143, 137, 151, 139, 132, 151, 153, 152, 128, 144, 184, 174, 165, 171, 171, 171, 191, 171, 173, 177, 173, 236, 162, 166, 176, 164, 170, 186, 161, 181, 177, 190, 184, 130, 184, 160, 191, 191, 183, 167, 164, 185, 67, 72, 73, 93, 71, 64, 66, 2, 72, 80, 79, 79, 71, 83, 80, 68, 89, 83, 85, 92, 80, 75, 6, 18, 29, 85, 89, 93, 83, 68, 111, 104, 42, 38, 83, 87, 32, 63, 33, 52, 95, 93, 40, 93, 98, 45, 44, 89, 52, 71, 124, 51, 55, 32, 53, 65, 60, 57, 52, 32, 77, 73, 36, 56, 83, 54, 12, 12, 24, 66, 25, 3, 1, 12, 13, 17, 15, 11, 1, 1, 15, 21, 27, 22, 19, 15, 21, 17, 23, 23, 0, 3, 25, 19, 1, 22, 62, 34, 39, 39, 42, 42, 58, 44, 46, 51, 40, 32, 36, 34, 48, 36, 47, 53, 51, 55, 49, 40, 50, 115, 114, 49, 37, 56, 58, 51, 116, 117, 130, 130, 228, 192, 205, 202, 194, 222, 199, 235, 193, 211, 194, 208, 197, 215, 223, 242, 252, 245, 215, 220, 217, 211, 193, 214, 246, 216, 218, 210, 248, 208, 237, 234, 235, 240, 198, 238, 254, 233, 245, 226, 242, 228, 207, 195, 247, 237, 238, 239, 232, 234, 164, 176, 179, 252, 231, 231, 248, 191, 245, 248, 237, 250, 158, 142, 133, 128, 138, 134, 194, 142, 141, 142, 207, 222, 148, 130, 149, 144, 159, 136, 140, 196, 146, 150, 159, 152, 156, 128, 149, 174, 128, 150, 152, 156, 174, 170, 188, 160, 161, 161, 174, 162, 166, 186, 140, 168, 165, 162, 170, 182, 191, 144, 189, 160 };

        /// <summary>
        /// Indexed by getter number, with 48 slots for GetString0 through GetString47. A null slot
        /// means the string is not yet decoded, so adding a getter needs a larger array.
        /// </summary>
        internal static string[] CachedStrings = new string[48];

        static StringTable()
        {
            // Runs exactly once, before the first access to any StringTable member, so every
            // getter reads unmasked bytes.
            for (int i = 0; i < EncryptedBytes.Length; i++)
            {
                // Each byte is XORed with its own position and with 170. XOR undoes itself, so the
                // same two masks restore the stored byte. For example, the byte at index 3 is
                // XORed with 3 and then with 170.
                EncryptedBytes[i] = (byte)(EncryptedBytes[i] ^ i ^ 170);
            }
        }
        
        /// <summary>
        /// Decodes length bytes starting at startIndex and caches the text under index. The index
        /// must be below 48 and the slice must lie inside EncryptedBytes.
        /// </summary>
        private static string GetLocalString(int index, int startIndex, int length)
        {
            string stringVal = System.Text.Encoding.UTF8.GetString(EncryptedBytes, startIndex, length);
            // Later calls find this slot non-null and return it without decoding again.
            CachedStrings[index] = stringVal;
            return stringVal;
        } 

        public static string GetString0() { return CachedStrings[0] ?? GetLocalString(0, 0, 0); }

        /// <summary>
        /// Every getter follows this pattern: the ?? returns the cached text when present and
        /// otherwise decodes the slice. For example, GetString1 reads 7 bytes from offset 0, and
        /// GetString2 starts at 7, where that slice ends.
        /// </summary>
        public static string GetString1() { return CachedStrings[1] ?? GetLocalString(1, 0, 7); }

        public static string GetString2() { return CachedStrings[2] ?? GetLocalString(2, 7, 2); }

        public static string GetString3() { return CachedStrings[3] ?? GetLocalString(3, 9, 11); }

        public static string GetString4() { return CachedStrings[4] ?? GetLocalString(4, 20, 8); }

        public static string GetString5() { return CachedStrings[5] ?? GetLocalString(5, 28, 11); }

        public static string GetString6() { return CachedStrings[6] ?? GetLocalString(6, 39, 5); }

        public static string GetString7() { return CachedStrings[7] ?? GetLocalString(7, 44, 5); }

        public static string GetString8() { return CachedStrings[8] ?? GetLocalString(8, 49, 3); }

        public static string GetString9() { return CachedStrings[9] ?? GetLocalString(9, 52, 5); }

        public static string GetString10() { return CachedStrings[10] ?? GetLocalString(10, 57, 9); }

        public static string GetString11() { return CachedStrings[11] ?? GetLocalString(11, 66, 4); }

        public static string GetString12() { return CachedStrings[12] ?? GetLocalString(12, 70, 5); }

        public static string GetString13() { return CachedStrings[13] ?? GetLocalString(13, 75, 6); }

        public static string GetString14() { return CachedStrings[14] ?? GetLocalString(14, 81, 6); }

        public static string GetString15() { return CachedStrings[15] ?? GetLocalString(15, 87, 4); }

        public static string GetString16() { return CachedStrings[16] ?? GetLocalString(16, 91, 6); }

        public static string GetString17() { return CachedStrings[17] ?? GetLocalString(17, 97, 6); }

        public static string GetString18() { return CachedStrings[18] ?? GetLocalString(18, 103, 9); }

        public static string GetString19() { return CachedStrings[19] ?? GetLocalString(19, 112, 12); }

        public static string GetString20() { return CachedStrings[20] ?? GetLocalString(20, 124, 16); }

        public static string GetString21() { return CachedStrings[21] ?? GetLocalString(21, 140, 13); }

        public static string GetString22() { return CachedStrings[22] ?? GetLocalString(22, 153, 6); }

        /// <summary>
        /// A one-byte slice decodes to a single character only when that character is ASCII,
        /// because UTF-8 uses more bytes for other characters.
        /// </summary>
        public static string GetString23() { return CachedStrings[23] ?? GetLocalString(23, 159, 1); }

        public static string GetString24() { return CachedStrings[24] ?? GetLocalString(24, 160, 1); }

        public static string GetString25() { return CachedStrings[25] ?? GetLocalString(25, 161, 1); }

        public static string GetString26() { return CachedStrings[26] ?? GetLocalString(26, 162, 7); }

        public static string GetString27() { return CachedStrings[27] ?? GetLocalString(27, 169, 17); }

        public static string GetString28() { return CachedStrings[28] ?? GetLocalString(28, 186, 2); }

        public static string GetString29() { return CachedStrings[29] ?? GetLocalString(29, 188, 6); }

        public static string GetString30() { return CachedStrings[30] ?? GetLocalString(30, 194, 14); }

        public static string GetString31() { return CachedStrings[31] ?? GetLocalString(31, 208, 10); }

        public static string GetString32() { return CachedStrings[32] ?? GetLocalString(32, 218, 10); }

        public static string GetString33() { return CachedStrings[33] ?? GetLocalString(33, 228, 3); }

        public static string GetString34() { return CachedStrings[34] ?? GetLocalString(34, 231, 5); }

        public static string GetString35() { return CachedStrings[35] ?? GetLocalString(35, 236, 4); }

        public static string GetString36() { return CachedStrings[36] ?? GetLocalString(36, 240, 7); }

        public static string GetString37() { return CachedStrings[37] ?? GetLocalString(37, 247, 1); }

        public static string GetString38() { return CachedStrings[38] ?? GetLocalString(38, 248, 7); }

        public static string GetString39() { return CachedStrings[39] ?? GetLocalString(39, 255, 2); }

        public static string GetString40() { return CachedStrings[40] ?? GetLocalString(40, 257, 1); }

        /// <summary>
        /// Slices 41 to 44 supply the JSON keys of the request body built in ValidateOnline.
        /// </summary>
        public static string GetString41() { return CachedStrings[41] ?? GetLocalString(41, 258, 7); }

        /// <summary>
        /// Also used by ReadLicenseKey as the XML element name, so the JSON key and the element
        /// share this text.
        /// </summary>
        public static string GetString42() { return CachedStrings[42] ?? GetLocalString(42, 265, 10); }

        public static string GetString43() { return CachedStrings[43] ?? GetLocalString(43, 275, 11); }

        public static string GetString44() { return CachedStrings[44] ?? GetLocalString(44, 286, 17); }

        /// <summary>
        /// The longest slice, 55 bytes from offset 303, is the request URI passed to PostAsync.
        /// </summary>
        public static string GetString45() { return CachedStrings[45] ?? GetLocalString(45, 303, 55); }

        /// <summary>
        /// The node path that both ReadLicenseName and ReadLicenseKey select.
        /// </summary>
        public static string GetString46() { return CachedStrings[46] ?? GetLocalString(46, 358, 4); }

        /// <summary>
        /// The last slice, ending at byte 372, names the child element read as the license name.
        /// </summary>
        public static string GetString47() { return CachedStrings[47] ?? GetLocalString(47, 362, 10); }

    }

}
