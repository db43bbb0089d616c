/*
 * Writes and reads the fixed-size header placed in front of a packed bundle's payload, in two
 * layouts. New headers always use the 14-byte 2_0 layout: eight 0xff marker bytes, one byte each
 * for major and minor version, then a 4-byte little-endian extras version. The older 128-byte 1_0
 * layout stores a single enum index for the whole version, then a generation index.
 * ExtractBundleHeader tries 2_0 first and falls back to 1_0. Either way it returns a BundleInfo
 * whose BundleData is everything after the header, or null when neither layout matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BradaLia
{
    internal class BundleHeader
    {
        /// <summary>
        /// The declaration order sets each value: Ver_1_0_0 is 0 and Ver_2_1_3 is 5. That index is
        /// what a 1_0 header stores, so entries can only be appended.
        /// </summary>
        private enum Version_1_0 
        {
            Ver_1_0_0,
            Ver_2_0_0,
            Ver_2_1_0,
            Ver_2_1_1,
            Ver_2_1_2,
            Ver_2_1_3,
            Ver_2_1_4,
            Ver_2_1_5,
            Ver_2_1_6,
            Ver_2_1_7,
            Ver_2_1_8,
            Ver_2_1_9,
        }

        /// <summary>
        /// Indexed by the minor version: minor 0 maps to Gen_0 and minor 1 to Gen_1.
        /// </summary>
        private enum Generation_1_0
        {
            Gen_0,
            Gen_1,
        }

        /// <summary>
        /// The result has to match a Version_1_0 member name exactly, or Enum.Parse throws.
        /// </summary>
        private static readonly string Ver_1_0_Format = "Ver_{0}_{1}_{2}";
        private static readonly string Gen_1_0_Format = "Gen_{0}";

        /*bundle header Ver_1_0:

                                                    Ver_1_0_0     Ver_2_x_x          Header Size
            -------------------------------------------------------------------------------------
            | 4 bytes bundle version | 4 bytes generation | 120 bytes empty bytes |  128 bytes 
            -------------------------------------------------------------------------------------

        */
        private static readonly int Ver_1_0_Bundle_Version_Length = 4;
        private static readonly int Ver_1_0_Bundle_Version_Offset = 0;

        private static readonly int Ver_1_0_Generation_Length = 4;
        private static readonly int Ver_1_0_Generation_Offset = Ver_1_0_Bundle_Version_Offset + Ver_1_0_Bundle_Version_Length;

        private static readonly int Ver_1_0_Placehold_Length = 120;
        private static readonly int Ver_1_0_Placehold_Offset = Ver_1_0_Generation_Offset + Ver_1_0_Generation_Length;

        /// <summary>
        /// Fixed total size. Extraction slices the payload off at this offset even though only the
        /// first 8 bytes carry data.
        /// </summary>
        private static readonly int Ver_1_0_Header_Length = 128;
        
        /*bundle header Ver_2_0:

                          Ver_1_0_0      Ver_2_x_x           Ver_2_x_x Info              Ver_2_x_x Info        
            ------------------------------------------------------------------------------------------------
            | 8 bytes empty bytes | 1 bytes major version | 1 bytes minor version | 4 bytes extras version |
            ------------------------------------------------------------------------------------------------
        */

        private static readonly int Ver_2_0_Placehold_Length = 8;
        /// <summary>
        /// These eight bytes are all 0xff in every 2_0 header, and the extractor checks for that to
        /// tell the layouts apart.
        /// </summary>
        private static readonly int Ver_2_0_Placehold_Offset = 0;

        private static readonly int Ver_2_0_Major_Version_Length = sizeof(byte);
        private static readonly int Ver_2_0_Major_Version_Offset = Ver_2_0_Placehold_Offset + Ver_2_0_Placehold_Length;

        private static readonly int Ver_2_0_Minor_Version_Length = sizeof(byte);
        private static readonly int Ver_2_0_Minor_Version_Offset = Ver_2_0_Major_Version_Offset + Ver_2_0_Major_Version_Length;

        private static readonly int Ver_2_0_Extras_Version_Length = sizeof(uint);
        private static readonly int Ver_2_0_Extras_Version_Offset = Ver_2_0_Minor_Version_Offset + Ver_2_0_Minor_Version_Length;

        /// <summary>
        /// 8 + 1 + 1 + 4 = 14, which matches the running offsets above.
        /// </summary>
        private static readonly int Ver_2_0_Header_length = 14;

        /// <summary>
        /// When bytes is given, it is written into and must hold at least 8 bytes. Otherwise a
        /// fresh 128-byte zeroed buffer is used.
        /// </summary>
        private static byte[] GenerateHeader_1_0(BundleInfo info,byte[] bytes = null)
        {
            byte[] header = bytes == null ? new byte[Ver_1_0_Header_Length] : bytes;

            //set bundle version
            string versionString = string.Format(Ver_1_0_Format, info.MajorVersion, info.MinorVersion, info.ExtrasVersion);
            // Example: major 2, minor 1, extras 3 give "Ver_2_1_3". That parses to 5 and is stored
            // as bytes 05 00 00 00. A version absent from the enum makes Enum.Parse throw.
            byte[] versionBytes = UintToBytes((uint)Enum.Parse(typeof(Version_1_0), versionString));
            versionBytes.CopyTo(header, Ver_1_0_Bundle_Version_Offset);

            //set genertaion
            string genString = string.Format(Gen_1_0_Format, info.MinorVersion);
            // Only minor versions 0 and 1 parse. Minor 2 gives "Gen_2", which throws.
            byte[] genBytes = UintToBytes((uint)Enum.Parse(typeof(Generation_1_0), genString));
            genBytes.CopyTo(header, Ver_1_0_Generation_Offset);

            return header;
        }

        /// <summary>
        /// Returns null when data is shorter than 128 bytes or the stored index is not a
        /// Version_1_0 member. Only a newly created info gets its BundleData; a passed-in info
        /// keeps its own.
        /// </summary>
        private static BundleInfo ExtractHeader_1_0(byte[] data,BundleInfo info = null)
        {
            if (data.Length < Ver_1_0_Header_Length)
            {
                return null;
            }

            byte[] versionBytes = GetSubBytes(data, Ver_1_0_Bundle_Version_Offset, Ver_1_0_Bundle_Version_Length);
            uint version = BytesToUint(versionBytes);
            if (!Enum.IsDefined(typeof(Version_1_0), (int)version))
            {
                return null;
            }

            if (info == null)
            {
                info = new BundleInfo();
                info.BundleData = GetSubBytes(data, Ver_1_0_Header_Length, data.Length - Ver_1_0_Header_Length);
            }
            // The enum name is turned back into numbers: "Ver_2_1_3" splits into "Ver", "2", "1",
            // "3", and elements 1 to 3 fill the three versions.
            string[] versionString = ((Version_1_0)version).ToString().Split('_');
            info.MajorVersion = uint.Parse(versionString[1]);
            info.MinorVersion = uint.Parse(versionString[2]);
            info.ExtrasVersion = uint.Parse(versionString[3]); ;

            return info;
        }

        /// <summary>
        /// Major and minor are cut to their low byte, so a minor of 257 is stored as 1. Extras
        /// keeps all four bytes.
        /// </summary>
        private static byte[] GenerateHeader_2_0(BundleInfo info, byte[] bytes = null)
        {
            byte[] header = bytes == null ? new byte[Ver_2_0_Header_length] : bytes;

            for (int i = Ver_2_0_Placehold_Offset; i < Ver_2_0_Placehold_Length; ++i)
            {
                header[i] = 0xff;
            }

            byte major = (byte)(0x000000ff & info.MajorVersion);
            header[Ver_2_0_Major_Version_Offset] = major;

            byte minor = (byte)(0x000000ff & info.MinorVersion);
            header[Ver_2_0_Minor_Version_Offset] = minor;

            byte[] extrasBytes = UintToBytes(info.ExtrasVersion);
            extrasBytes.CopyTo(header, Ver_2_0_Extras_Version_Offset);

            return header;
        }

        /// <summary>
        /// Any of the eight marker bytes differing from 0xff means the data is not a 2_0 header,
        /// and the method returns null. A 1_0 header opens with an index below 12, so its first
        /// byte is never 0xff.
        /// </summary>
        private static BundleInfo ExtractHeader_2_0(byte[] data,BundleInfo info = null) 
        {
            if (data.Length < Ver_2_0_Header_length)
            {
                return null;
            }

            byte[] header = GetSubBytes(data, Ver_2_0_Placehold_Offset, Ver_2_0_Placehold_Length);

            for(int i = 0;i < header.Length; ++i)
            {
                if (header[i] != 0xff)
                {
                    return null;
                }
            }

            if (info == null)
            {
                info = new BundleInfo();
                // The payload starts right after the 14 header bytes. A 14-byte input gives an
                // empty payload.
                info.BundleData = GetSubBytes(data, Ver_2_0_Header_length, data.Length - Ver_2_0_Header_length);
            }

            info.MajorVersion = data[Ver_2_0_Major_Version_Offset];
            info.MinorVersion = data[Ver_2_0_Minor_Version_Offset];
            info.ExtrasVersion = BytesToUint(GetSubBytes(data, Ver_2_0_Extras_Version_Offset, Ver_2_0_Extras_Version_Length));

            return info;
        }

        /// <summary>
        /// Little-endian: 0x01020304 becomes 04 03 02 01.
        /// </summary>
        private static byte[] UintToBytes(uint i)
        {
            byte[] bytes = new byte[4];
            bytes[0] = (byte)(0x000000ff & i);
            bytes[1] = (byte)((0x0000ff00 & i) >> 8);
            bytes[2] = (byte)((0x00ff0000 & i) >> 16);
            bytes[3] = (byte)((0xff000000 & i) >> 24);

            return bytes;
        }

        /// <summary>
        /// Reverses UintToBytes. It reads exactly four bytes, so a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static uint BytesToUint(byte[] bytes)
        {
            uint ret = bytes[0] & (0x000000ffu);
            ret |= (uint)(bytes[1] << 8) & 0x0000ff00u;
            ret |= (uint)(bytes[2] << 16) & 0x00ff0000u;
            ret |= (uint)(bytes[3] << 24) & 0xff000000u;

            return ret;
        }

        /// <summary>
        /// Returns null instead of throwing when the range runs past the end. It does not check for
        /// a negative start.
        /// </summary>
        private static byte[] GetSubBytes(byte[] data, int startIndex, int length)
        {
            if (startIndex + length > data.Length)
            {
                return null;
            }

            byte[] subBytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                subBytes[i] = data[startIndex + i];
            }

            return subBytes;
        }

        /// <summary>
        /// Packing always writes the 2_0 layout.
        /// </summary>
        internal static byte[] GenerateBundleHeader(BundleInfo info)
        {
            return GenerateHeader_2_0(info);
        }

        internal static BundleInfo ExtractBundleHeader(byte[] data)
        {
            BundleInfo header = null;

            // The 2_0 check must run first. A 2_0 bundle of 128 bytes or more could otherwise have
            // its first four bytes misread by the 1_0 path.
            header = ExtractHeader_2_0(data);
            if (header != null)
            {
                return header;
            }

            header = ExtractHeader_1_0(data);
            if (header != null)
            {
                return header;
            }

            return null;
        }
    }
}
