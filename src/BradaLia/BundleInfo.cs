/*
 * Plain holder that carries a bundle's three version numbers, the encrypted-state flag and the
 * bytes between header, packer and unpacker.
 */
using UnityEngine;

namespace BradaLia
{
    internal class BundleInfo
    {
        public uint MajorVersion;
        public uint MinorVersion;
        public uint ExtrasVersion;
        public bool IsDataEncrypted;
        public byte[] BundleData;
    }
}
