/*
 * Appends a 12-byte block to the end of a bundle file and reads it back. The block holds a CRC, a
 * packed version number and a revision number, each a four-byte uint in the byte order
 * BitConverter uses on the running machine. AddCrcToBundle packs a dotted version plus build
 * number into decimal digits with FormatVersionToBytes and appends the block with InsertFooter.
 * ReadCrcFromFooter reads the last HEADER_SIZE bytes and unpacks the version with
 * GetVersionFromBytes. ReadRevisionFromFooter reads only the final four bytes.
 */
using System;
using System.IO;

 public class AssetBundleHeader
{
		private static readonly int HEADER_SIZE = 12;

        public static void AddCrcToBundle(string bundlePath, uint crc, string bundleVersion, int buildVersion, string revision)
        {
            // For version "1.4" and build 7 this yields "010407", which Convert.ToUInt32 turns
            // into 10407, dropping the leading zero that GetVersionFromBytes later restores.
            string revisionString = FormatVersionToBytes(bundleVersion, buildVersion);
            byte[] crcHeader = BitConverter.GetBytes(crc);
            uint revisionNumber = Convert.ToUInt32(revisionString);
            byte[] versionHeader = BitConverter.GetBytes(revisionNumber);

            // serialize revision info
            uint rev = Convert.ToUInt32(revision);
            byte[] revisionHeader = BitConverter.GetBytes(rev);

            // complete header
            byte[] header = new byte[crcHeader.Length + versionHeader.Length + revisionHeader.Length];
            // Fields sit at offsets 0, 4 and 8 in the order CRC, version, revision; both readers
            // depend on exactly these offsets.
            Buffer.BlockCopy(crcHeader, 0, header, 0, crcHeader.Length);
            Buffer.BlockCopy(versionHeader, 0, header, crcHeader.Length, versionHeader.Length);
            Buffer.BlockCopy(revisionHeader, 0, header, crcHeader.Length + versionHeader.Length, revisionHeader.Length);

            InsertFooter(bundlePath, header);
            
        }

        private static void InsertHeader(string bundlePath, byte[] header)
        {
            byte[] bundleData = File.ReadAllBytes(bundlePath);

            byte[] fullBundle = new byte[header.Length + bundleData.Length];
            Buffer.BlockCopy(header, 0, fullBundle, 0, header.Length);
            Buffer.BlockCopy(bundleData, 0, fullBundle, header.Length, bundleData.Length);

            File.WriteAllBytes(bundlePath, fullBundle);
        }
        /// <summary>
        /// Rewrites the whole file with the block after the existing bytes, so the bundle's own
        /// content keeps its offsets; a second call appends a second block and the readers see only
        /// the last.
        /// </summary>
        private static void InsertFooter(string bundlePath, byte[] header)
        {
            byte[] bundleData = File.ReadAllBytes(bundlePath);

            byte[] fullBundle = new byte[header.Length + bundleData.Length];
            Buffer.BlockCopy(bundleData, 0, fullBundle, 0, bundleData.Length);
            Buffer.BlockCopy(header, 0, fullBundle, bundleData.Length, header.Length);

            File.WriteAllBytes(bundlePath, fullBundle);
        }

        public static uint ReadCrcFromFooter(string bundleUrl, out string version, out uint revision)
        {
            
            byte[] header = null;

            long fileSize = 0;

            using (BinaryReader reader = new BinaryReader(File.Open(bundleUrl, FileMode.Open, FileAccess.Read)))
            {
                fileSize = reader.BaseStream.Length;
                // A file shorter than HEADER_SIZE makes this position negative, which the stream
                // rejects with an exception.
                reader.BaseStream.Position = fileSize - HEADER_SIZE;
                header = new byte[HEADER_SIZE];

                reader.Read(header, 0, HEADER_SIZE);
            }


            uint crc = BitConverter.ToUInt32(header, 0);
            uint serialized_version = BitConverter.ToUInt32(header, 4);

            version = GetVersionFromBytes(serialized_version);

            revision = BitConverter.ToUInt32(header, 8);

            return crc;
        }

        public static uint ReadRevisionFromFooter(string bundleUrl)
        {

            byte[] header = null;

            long fileSize = 0;

            using (BinaryReader reader = new BinaryReader(File.Open(bundleUrl, FileMode.Open, FileAccess.Read)))
            {
                fileSize = reader.BaseStream.Length;
                // Revision is the last field of the block, so the final four bytes hold it without
                // reading the rest.
                reader.BaseStream.Position = fileSize - 4;
                header = new byte[4];

                reader.Read(header, 0, 4);
            }


            uint revision = BitConverter.ToUInt32(header, 0);


            return revision;
        }

        private static string GetVersionFromBytes(uint version)
        {
            string serialized = Convert.ToString(version);

            // A major version below 10 loses its leading zeros in the number, so fewer digits are
            // padded back to six, e.g. 10407 becomes "010407" and decodes to "1.4.7".
            if (serialized.Length < 6)
            {
                serialized = serialized.PadLeft(6, '0');
            }
            // Major comes from the first two digits, minor and build from the last four, e.g.
            // 120305 gives "12.3.5"; Convert.ToInt32 drops leading zeros such as "03".
            int MAJOR = Convert.ToInt32(serialized.Substring(0, 2));
            int MINOR = Convert.ToInt32(serialized.Substring(serialized.Length-4, 2));
            int BUILD = Convert.ToInt32(serialized.Substring(serialized.Length-2, 2));


            return MAJOR + "." + MINOR + "." + BUILD;
        }

        private static string FormatVersionToBytes(string bundleVersion, int buildVersion)
        {
            // Only the first two parts of bundleVersion are used; a missing or non-numeric part
            // throws.
            string formatedBuildVersion = buildVersion.ToString("D2");

            string[] versionParts = bundleVersion.Split('.');

            return string.Format("{0:D2}{1:D2}{2:D2}",
                Convert.ToInt32(versionParts[0]).ToString("D2"),
                Convert.ToInt32(versionParts[1]).ToString("D2"),
                formatedBuildVersion);
        }
}
