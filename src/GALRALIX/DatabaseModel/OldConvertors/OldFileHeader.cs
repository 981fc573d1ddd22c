/*
 * Reads the variable-length header at the start of an old backup stream: a 5-byte code trimmed to
 * four characters, a 4-byte version, then blocks whose presence depends on that code and version,
 * and last the entry count. head keeps the trimmed code for comparison against MyConvert's header
 * constants.
 */
using System.IO;

namespace GALRALIX.DatabaseModel.OldConvertors
{
    public class OldFileHeader
    {
        public const int FILE_VERSION = 10;

        public string head = "";
        public uint version;

        public byte[] pilotUser;
        public byte[] sysTime;
        public byte[] deviceTime;
        public byte[] deviceTimeStamp;
        public byte[] ci1;
        public byte[] ci2;
        public byte[] ci3;

        public uint count;

        public string deviceName = "";

        public OldFileHeader()
        {
            // The buffer widths are fixed. readFromStream fills them in place, and a block the
            // header does not carry leaves its buffer zeroed.
            this.pilotUser  = new byte[ 280 ];
            this.sysTime    = new byte[ 16 ];
            this.deviceTime = new byte[ 16 ];
            this.deviceTimeStamp = new byte[ 16 ];

            this.ci1        = new byte[ 284 ];
            this.ci2        = new byte[ 284 ];
            this.ci3        = new byte[ 284 ];
        }

        /// <summary>
        /// For example, a PALM_HEADER file of version 10 takes 5+4+280+16+32+852+4 = 1193 bytes,
        /// and a WINCE_HEADER file of version 10 with an n-byte device name takes 631+n.
        /// </summary>
        public void readFromStream(System.IO.Stream stream, bool crypted)
        {
            byte[] headerData = new byte[5];
            byte[] versionData = new byte[4];
            byte[] countData = new byte[4];

            stream.Read(headerData, 0, 5);
            this.head = MyConvert.convertBytesToString(headerData);
            // The fifth byte is dropped, leaving the four-character code.
            this.head = head.Remove(4,1);

            stream.Read(versionData, 0, 4);
            this.version = MyConvert.convertBytesToInt32(versionData);

            if (this.head == MyConvert.PALM_HEADER)
            {
                stream.Read(this.pilotUser,0,280);
            }

            stream.Read(this.sysTime, 0, 16);

            // Only a version exactly equal to FILE_VERSION carries the two device time blocks.
            if (this.version == FILE_VERSION)
            {
                stream.Read(this.deviceTime, 0, 16);
                stream.Read(this.deviceTimeStamp, 0, 16);
            }

            if (this.head == MyConvert.PALM_HEADER)
            {
                stream.Read(this.ci1, 0, 284);
                stream.Read(this.ci2, 0, 284);
                stream.Read(this.ci3, 0, 284);
            }

            // For WinCE from version 6 on, a 2-byte little-endian length comes first, then that
            // many single-byte name chars, then two 284-byte blocks read into ci1 and ci2. ci3
            // stays zero.
            if ((this.head == MyConvert.WINCE_HEADER) && (this.version > 5))
            {
                int len = MyConvert.readInt16(stream);
                this.deviceName = MyConvert.readString(stream, len);
                
                stream.Read(this.ci1, 0, 284);
                stream.Read(this.ci2, 0, 284);
            }

            // The entry count comes last, so it is correct only if every optional block above was
            // read in full. The blocks are read in order from one in-memory stream, so a header
            // cut short anywhere leaves fewer than 4 bytes here.
            if (stream.Read(countData, 0, 4) != 4)
                throw new EndOfStreamException("Backup file header is truncated");
            this.count = MyConvert.convertBytesToInt32(countData);
        }

    }
}
