/*
 * Helpers and entity classes for reading entries out of an old device backup format. MyConvert
 * turns raw bytes into little-endian integers, strings, dates and hash text, and its read methods
 * pull fixed-width fields straight from a stream. LoadedEntity.GetInstance uses those readers to
 * parse one entry record field by field, in a fixed order, given the 4-character header code.
 * GetFileLocation then derives a location label from that code. Later, LoadData reopens the
 * storage stream named in the record to fetch the entry's bytes. DeviceEntity carries the
 * attributes shared by entries and can also be filled from an unmanaged DEI structure through
 * Update and UpdateData.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace GALRALIX.DatabaseModel.OldConvertors {

    public class MyConvert {

        /// <summary>
        /// Four-character codes compared against the header read from a backup; they choose the
        /// name width in GetInstance and the rules in GetFileLocation.
        /// </summary>
        public const string PALM_HEADER = "PDAS";
        public const string WINCE_HEADER = "PDAW";
        public const string BLACKBERRY_HEADER = "PDAB";
        public const string PALM_DEMO_HEADER = "PDPD";
        public const int MAX_NAME_LENGTH = 260;
        /// <summary>
        /// Name field width, in bytes, of an entry record under PALM_HEADER; every other header
        /// uses MAX_NAME_LENGTH.
        /// </summary>
        public const int PALM_HEADER_LENGTH = 34;
        /// <summary>
        /// A backup date field equal to this value is stored as DateTime(0) in GetInstance instead
        /// of being converted.
        /// </summary>
        public const uint NO_BACKUP = 2212036096;
        public const uint TIME_DIST = 978296400;

        /// <summary>
        /// GetFileLocation tests INROM against an entry's type word and ROMMODULE against its
        /// location word.
        /// </summary>
        public const int FILE_ATTRIBUTE_INROM = 0x40;
        public const int FILE_ATTRIBUTE_ROMSTATICREF = 0x1000;
        public const int FILE_ATTRIBUTE_ROMMODULE = 0x2000;

        /// <summary>
        /// MASK_RAM selects bit 0 of an entry's more word, which GetFileLocation maps to "Card";
        /// MASK_DATABASE has the same value.
        /// </summary>
        public const int MASK_RAM = 1;
        public const int MASK_DATABASE = 1;

        /// <summary>
        /// Epoch for convertIntToDateTime, which counts seconds from it; timeConversionFactor turns
        /// one second into 100 ns ticks.
        /// </summary>
        public static readonly System.DateTime datetTime1970 = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
        public static long timeConversionFactor = 10000000;

        static System.Text.Encoding encoding;

        /// <summary>
        /// Runs once, on first use of the class, so readStringLocale decodes with the ANSI code
        /// page of the culture current at that moment; a later culture change has no effect.
        /// </summary>
        static MyConvert()
        {
            ushort codePage = (ushort)System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage;
            encoding = System.Text.Encoding.GetEncoding(codePage);
        }

        /// <summary>
        /// Maps each byte to the char with the same code, so 0x41 gives 'A' and 0xE9 gives U+00E9;
        /// NULs are kept, which is why callers pass results through CleanString.
        /// </summary>
        public static string convertBytesToString( byte[] value )
        {
            string result = "";
            for ( int i = 0; i < value.Length; i++ )
            {
                result += (char) value[ i ];
            }
            return result;
        }

        /// <summary>
        /// Decodes with the code page fixed in the static constructor, so a byte above 0x7F can
        /// give a different char than convertBytesToString does.
        /// </summary>
        public static string convertBytesToStringLocale( byte[] value )
        {
            return encoding.GetString(value, 0, value.Length);
        }

        /// <summary>
        /// Printable view: bytes from 33 to 127 pass through and every other byte, space included,
        /// becomes '.', so {0x41, 0x20, 0x00} gives "A..".
        /// </summary>
        public static string convertBytesToStringAsc( byte[] value )
        {
            string result = "";
            for ( int i = 0; i < value.Length; i++ )
            {
                result += (char) ((value[ i ] > 32) && (value[ i ] <= 127) ? (char) value[ i ] : '.');
            }
            return result;
        }

        public static string convertDateIntToString( uint iD )
        {
            // The subtraction is done in uint before widening, so a value below TIME_DIST wraps to
            // a large positive number instead of going negative. The difference is in seconds and
            // is scaled to 100 ns ticks counted from 1 January 2001, the moment TIME_DIST stands
            // for (its seconds from 1970 at UTC+3).
            long l = (((long) (iD - TIME_DIST)) * timeConversionFactor);
            System.DateTime dt = new System.DateTime(2001, 1, 1).AddTicks(l);
            // Formatted with the current culture's date and time pattern.
            return dt.ToString();
        }

        /// <summary>
        /// Compares lengths first, then byte by byte, returning at the first difference; a null
        /// argument throws.
        /// </summary>
        public static bool isEqualBytes(byte[] dataA, byte[] dataB)
        {
            if(dataA.Length != dataB.Length)
            {
                return false;
            }
            for(int i = 0; i < dataA.Length; ++i)
            {
                if(dataA[i] != dataB[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Little-endian: b[0] is the lowest byte, so {0x01, 0x02, 0x00, 0x00} gives 0x0201 = 513.
        /// At least four bytes are needed; any past the fourth are ignored.
        /// </summary>
        public static uint convertBytesToInt32( byte[] b )
        {
            uint value = 0;

            value = ((uint) b[ 0 ]) + ((uint) (b[ 1 ]) << 8) + ((uint) (b[ 2 ]) << 16) + ((uint) (b[ 3 ]) << 24);

            return value;
        }

        /// <summary>
        /// Inverse of convertBytesToInt32: 513 gives {0x01, 0x02, 0x00, 0x00}.
        /// </summary>
        public static byte[] convertInt32ToBytes( uint i )
        {
            byte[] b = new byte[ 4 ];

            b[ 3 ] = (byte) ((i & (uint) 0xff000000) >> 24);
            b[ 2 ] = (byte) ((i & (uint) 0x00ff0000) >> 16);
            b[ 1 ] = (byte) ((i & (uint) 0x0000ff00) >> 8);
            b[ 0 ] = (byte) ((i & (uint) 0x000000ff));

            return b;
        }

        /// <summary>
        /// Little-endian over the first two bytes: {0x34, 0x12} gives 0x1234.
        /// </summary>
        public static ushort convertBytesToInt16( byte[] b )
        {
            ushort value = 0;

            value = (ushort) ((b[ 0 ]) + ((b[ 1 ]) << 8));

            return value;
        }

        /// <summary>
        /// Treats the value as whole seconds from the 1970 epoch in UTC; the uint is widened to
        /// long before multiplying, so the tick count cannot overflow. The result is shifted into
        /// the machine's local zone, so 86400 gives one day after the epoch as local time.
        /// </summary>
        public static System.DateTime convertIntToDateTime( uint dosTime )
        {
            System.DateTime result;
            result = new System.DateTime(MyConvert.datetTime1970.Ticks + (dosTime * MyConvert.timeConversionFactor));
            result = TimeZone.CurrentTimeZone.ToLocalTime(result);

            return result;
        }

        /// <summary>
        /// Joins two bytes little-endian, b0 low and b1 high.
        /// </summary>
        private static ushort Convert2bToInt16( byte b0, byte b1 )
        {
            return (ushort) (((((ushort) b1) << 8) | b0) & 0xffff);
        }

        /// <summary>
        /// Four bytes are read as epoch seconds through convertIntToDateTime. Sixteen bytes are
        /// read as eight little-endian 16-bit fields in the order year, month, day of week, day,
        /// hour, minute, second, millisecond. Any other length gives MinValue.
        /// </summary>
        public static System.DateTime convertBytesToDateTime( byte[] dosTime )
        {
            if ( dosTime.Length == 4 )
            {
                return convertIntToDateTime(convertBytesToInt32(dosTime));
            }

            if (dosTime.Length == 16)
            {
                int i;
                // Checks the year, month and day fields; the day of week (0 on a Sunday) is
                // skipped. Any zero among them means no date was stored, so MinValue is returned
                // instead of letting the DateTime constructor throw.
                for (i = 0; i < 4; ++i)
                {
                    if ((i != 2) && (dosTime[i * 2] == 0)
                            && (dosTime[i * 2 + 1] == 0))
                    {
                        return System.DateTime.MinValue;
                    }
                }

                // The day of week in bytes 4 and 5 is passed over; day comes from bytes 6 and 7.
                int year = Convert2bToInt16(dosTime[0],  dosTime[1]);
                int month = Convert2bToInt16(dosTime[2], dosTime[3]);
                int day = Convert2bToInt16(dosTime[6], dosTime[7]);
                int hour = Convert2bToInt16(dosTime[8], dosTime[9]);
                int min = Convert2bToInt16(dosTime[10], dosTime[11]);
                int sec = Convert2bToInt16(dosTime[12], dosTime[13]);
                int ms = Convert2bToInt16(dosTime[14], dosTime[15]);

                // An out-of-range hour, minute, second or millisecond still throws
                // ArgumentOutOfRangeException, because only year, month and day are checked
                // above.
                System.DateTime dateTime = new System.DateTime(year, month, day, hour, min, sec, ms);
                return dateTime;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// The count returned by Read is not checked, so bytes a short read leaves unfilled stay
        /// zero and are used in the value. The same holds for the other readInt and readString
        /// overloads.
        /// </summary>
        public static ushort readInt16( GALRALIX.DatabaseModel.Storage.FileObject md )
        {
            byte[] b = new byte[ 2 ];
            md.FileStream.Read( b, 0, b.Length );
            return convertBytesToInt16( b );
        }

        public static ushort readInt16( System.IO.Stream stream )
        {
            byte[] b = new byte[ 2 ];
            stream.Read( b, 0, 2 );
            return convertBytesToInt16( b );
        }

        public static uint readInt32( GALRALIX.DatabaseModel.Storage.FileObject md )
        {
            byte[] b = new byte[ 4 ];
            md.FileStream.Read( b, 0, b.Length );
            return convertBytesToInt32( b );
        }

        public static uint readInt32(System.IO.Stream stream)
        {
            byte[] b = new byte[ 4 ];
            stream.Read(b, 0, b.Length);
            return convertBytesToInt32( b );
        }

        /// <summary>
        /// Reads len bytes as one char per byte; NULs are kept for CleanString to cut.
        /// </summary>
        public static string readString( GALRALIX.DatabaseModel.Storage.FileObject md,int len )
        {
            byte[] b = new byte[ len ];
            md.FileStream.Read( b, 0, len );
            return convertBytesToString( b );
        }

        public static string readString( System.IO.Stream stream, int length )
        {
            byte[] data = new byte[length];
            stream.Read(data, 0, length);
            return convertBytesToString(data);
        }

        /// <summary>
        /// Same as readString but decodes with the code page chosen in the static constructor.
        /// </summary>
        public static string readStringLocale( GALRALIX.DatabaseModel.Storage.FileObject md, int len )
        {
            byte[] b = new byte[ len ];
            md.FileStream.Read( b, 0, len );
            return convertBytesToStringLocale( b );
        }

        public static string readStringLocale( System.IO.Stream stream, int length )
        {
            byte[] data = new byte[length];
            stream.Read( data, 0, length );
            return convertBytesToStringLocale( data );
        }

        /// <summary>
        /// Allocates size bytes and returns the count Read reports, which can be less than size;
        /// the rest of the buffer stays zero. An exception thrown by the read is caught and
        /// returned as 0, with the zeroed buffer left in b.
        /// </summary>
        public static int readByteStream( GALRALIX.DatabaseModel.Storage.FileObject md, uint size, out byte[] b )
        {
            b = new byte[ size ];
            try
            {
                return md.FileStream.Read( b, 0, (int) size );
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same as the FileObject overload, but exceptions from Read reach the caller.
        /// </summary>
        public static int readByteStream( System.IO.Stream stream, uint size, out byte[] buffer )
        {
            buffer = new byte[size];
            return stream.Read(buffer, 0, (int) size);
        }

        /// <summary>
        /// Cuts a string at its first NUL: "abc\0xyz" gives "abc" and a leading NUL gives "". Null
        /// gives "", and a string with no NUL is returned unchanged.
        /// </summary>
        public static string CleanString( string str )
        {
            if ( str == null )
            {
                str = "";
            }

            int idx = str.IndexOf('\0');
            if ( idx > 0 )
            {
                str = str.Substring( 0, idx );
            }

            if ( idx == 0 )
            {
                str = "";
            }

            return str;
        }

        /// <summary>
        /// Parses the first 32 characters as 16 hex pairs, so "0A1B..." gives 0x0A, 0x1B and so on;
        /// characters past the 32nd are ignored. If the string is null, shorter than 32 characters
        /// or holds a non-hex pair, every byte is reset to zero.
        /// </summary>
        public static byte[] ConvertHashStringToBytes( string hash )
        {
            byte[] bytes = new byte[ 16 ];
            string result = System.String.Empty;

            try
            {
                for ( int i = 0; i < 16; ++i )
                {
                    result = hash.Substring( i * 2, 2 );
                    bytes[ i ] = System.Convert.ToByte( result, 0x10 );
                }
            }
            catch
            {
                for ( int i = 0; i < bytes.Length; i++ )
                {
                    bytes[ i ] = 0;
                }
            }
            return bytes;
        }

        /// <summary>
        /// Writes two hex digits per byte, padding a single digit with a leading 0, then uppercases
        /// the whole string, so {0x0A, 0xFF} gives "0AFF". An empty array gives "".
        /// </summary>
        public static string ConvertHashBytesToString( byte[] hash )
        {
            string result = System.String.Empty;
            string tmp = System.String.Empty;

            for ( int i = 0; i < hash.Length; i++ )
            {
                tmp = System.Convert.ToString( hash[ i ], 16 );
                if ( tmp.Length == 1 )
                {
                    tmp = "0" + tmp;
                }
                result += tmp;
            }

            result = result.ToUpper();

            return result;
        }

    }

    /// <summary>
    /// Attributes of one backed-up entry, kept in protected internal fields that subclasses and
    /// code in the assembly set directly. Every property is a plain accessor except Hash and Data.
    /// </summary>
    public class DeviceEntity
    {
        protected internal int		index_ = 0;
        protected internal int		size_ = 0;
        protected internal int		records_ = 0;

        protected internal DeviceEntityType	_type;

        protected internal string 	path_ = "";
        protected internal string 	locs_ = "";
        protected internal string	name_ = "";
        protected internal string	desc_ = "";

        /// <summary>
        /// DateTime(0) stands for a date that has not been set.
        /// </summary>
        protected internal System.DateTime	create_ = new DateTime(0);
        protected internal System.DateTime	modify_ = new DateTime(0);
        protected internal System.DateTime	backup_ = new DateTime(0);

        /// <summary>
        /// Null until Update, GetInstance or the setter assigns it.
        /// </summary>
        protected internal System.Version	version_;

        protected internal byte[]	data_;
        /// <summary>
        /// Hash computes an MD5 only when this field is null.
        /// </summary>
        protected internal byte[]	hash_ = new byte[ 0 ];

        /* Structures */

        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public struct DEI
        {
            /// <summary>
            /// Filled by Marshal.PtrToStructure in Update(IntPtr) from fields in declaration order.
            /// With CharSet.Unicode, each string field is read as a pointer to a NUL-terminated
            /// UTF-16 string.
            /// </summary>
            public int		nEntityType;
            public int		nIndex;
            public int		nSize;
            public int		nRecords;

            public int		nPathSize;
            public string	szPath;
            public int		nLocationSize;
            public string	szLocation;
            public int		nNameSize;
            public string	szName;

            /// <summary>
            /// Seconds from the 1970 epoch, which Update(DEI) adds without any time-zone shift.
            /// </summary>
            public int		nCreateDate;
            public int		nModifyDate;
            public int		nBackupDate;
            public byte		nVersionFormat;
            public int		nVersion;

            public int		nDescriptionSize ;
            public string	szDescription;
        };

        /* Methods */

        public static IntPtr		ShiftIntPtr( IntPtr ptr, int size )
        {
            // The address is widened to long before the offset is added, so it holds for 32-bit
            // and 64-bit processes alike.
            return (IntPtr) ((long)ptr + size) ;
        }

        /// <summary>
        /// Advances by the unmanaged size that Marshal.SizeOf reports, which can differ from the
        /// managed size of the type.
        /// </summary>
        public static IntPtr		ShiftIntPtr( IntPtr ptr, Type type )
        {
            return ShiftIntPtr( ptr, System.Runtime.InteropServices.Marshal.SizeOf( type ) );
        }
        public static IntPtr		ShiftIntPtr( IntPtr ptr, object structure )
        {
            return ShiftIntPtr( ptr, System.Runtime.InteropServices.Marshal.SizeOf( structure ) );
        }

        /// <summary>
        /// Each ReadValue overload reads one value at buffer and leaves the address unchanged;
        /// ShiftIntPtr moves it on.
        /// </summary>
        public static void		ReadValue( IntPtr buffer, ref int value )
        {
            value = System.Runtime.InteropServices.Marshal.ReadInt32( buffer );
        }

        public static void		ReadValue( IntPtr buffer, ref long value )
        {
            value = System.Runtime.InteropServices.Marshal.ReadInt64( buffer );
        }

        /// <summary>
        /// Reads a 4-byte int; any nonzero value is true.
        /// </summary>
        public static void		ReadValue( IntPtr buffer, ref bool value )
        {
            int temp = 0;
            ReadValue( buffer, ref temp );
            value = (temp != 0) ? true : false;
        }

        /// <summary>
        /// Reads UTF-16 chars up to the first NUL.
        /// </summary>
        public static void		ReadValue( IntPtr buffer, ref string value )
        {
            value = System.Runtime.InteropServices.Marshal.PtrToStringUni( buffer );
        }

        public static void		ReadValue( IntPtr buffer, ref IntPtr value )
        {
            value = System.Runtime.InteropServices.Marshal.ReadIntPtr( buffer );
        }

        /* Creators */

        public static DeviceEntity GetInstance( IntPtr buffer )
        {
            return null;
        }

        /* Calculators */

        protected virtual void CalculateHash()
        {
            // Computes at most once: a hash already present, or no data, leaves hash_ as it is.
            if(hash_ != null)
            {
                return;
            }

            if(data_ == null)
            {
                return;
            }

            // MD5 over the whole data_ array gives 16 bytes, the same width that
            // ConvertHashStringToBytes produces.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            hash_ = md5.ComputeHash(data_);
        }

        /* Patch methods */

        public virtual void Update( IntPtr buffer )
        {
            // Copies the unmanaged DEI at buffer into a managed struct, then applies it through
            // the protected overload, which subclasses can override.
            DEI dei = (DEI) System.Runtime.InteropServices.Marshal.PtrToStructure( buffer, typeof( DEI ) );
            this.Update( dei );
        }

        /// <summary>
        /// Index and Type are not touched here; every other attribute is refreshed from dei.
        /// </summary>
        protected virtual void Update( DEI dei )
        {
            // Size and record count always end up equal to the dei values.
            if ( this.size_ != dei.nSize )
            {
                this.size_ = dei.nSize;
            }

            if ( this.records_ != dei.nRecords )
            {
                this.records_ = dei.nRecords;
            }

            // A null string in dei keeps the current value, so path, location, name and
            // description are replaced only by strings that are present.
            if ( this.path_ != dei.szPath )
            {
                if ( dei.szPath != null )
                {
                    this.path_ = dei.szPath;
                }
            }

            if ( this.locs_ != dei.szLocation )
            {
                if ( dei.szLocation != null )
                {
                    this.locs_ = dei.szLocation;
                }
            }

            if ( this.name_ != dei.szName )
            {
                if ( dei.szName != null )
                {
                    this.name_ = dei.szName;
                }
            }

            // Each date is the dei seconds added to the 1970 epoch with no zone shift, unlike
            // convertIntToDateTime, which shifts to local time. A count of 0 gives the epoch
            // itself, and a negative count lands before it.
            this.create_ = new System.DateTime( 1970, 1, 1, 0, 0, 0, 0 );
            this.create_ = this.create_.AddSeconds( (double) dei.nCreateDate );
            this.modify_ = new System.DateTime( 1970, 1, 1, 0, 0, 0, 0 );
            this.modify_ = this.modify_.AddSeconds( (double) dei.nModifyDate );
            this.backup_ = new System.DateTime( 1970, 1, 1, 0, 0, 0, 0 );
            this.backup_ = this.backup_.AddSeconds( (double) dei.nBackupDate );

            this.version_ = new System.Version( 1, 0, 0, 0);

            if ( this.desc_ != dei.szDescription )
            {
                if ( dei.szDescription != null )
                {
                    this.desc_ = dei.szDescription;
                }
            }
        }

        /// <summary>
        /// Replaces data_ with a managed copy of size bytes read from data; the unmanaged memory
        /// stays with the caller.
        /// </summary>
        public virtual void UpdateData( IntPtr data, int size )
        {
            this.data_ = new byte[ size ];
            System.Runtime.InteropServices.Marshal.Copy( data, this.data_, 0, size );
        }

        /* Root attributes */

        public int  	Index
        {
            get { return this.index_; }
            set { this.index_ = value; }
        }
        public int  	Size
        {
            get { return this.size_; }
            set { this.size_ = value; }
        }
        public int  	RecordCount
        {
            get { return this.records_; }
            set { this.records_ = value; }
        }

        public DeviceEntityType				Type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        /* Attributes */

        public string	Path
        {
            get { return this.path_; }
            set { this.path_ = value; }
        }
        public string	Location
        {
            get { return this.locs_; }
            set { this.locs_ = value; }
        }
        public string	Name
        {
            get { return this.name_; }
            set { this.name_ = value; }
        }
        public string	Description
        {
            get { return this.desc_; }
            set { this.desc_ = value; }
        }
        public DateTime	Created
        {
            get { return this.create_; }
            set { this.create_ = value; }
        }
        public DateTime	Modified
        {
            get { return this.modify_; }
            set { this.modify_ = value; }
        }
        public DateTime	Backup
        {
            get { return this.backup_; }
            set { this.backup_ = value; }
        }

        public System.Version	Version
        {
            get { return this.version_; }
            set { this.version_ = value; }
        }

        public byte[]	Hash
        {
            get
            {
                // A null hash_ makes the read call CalculateHash; with no data_ as well, null is
                // returned.
                if(this.hash_ == null)
                {
                    CalculateHash();
                }
                return this.hash_;
            }
            set { this.hash_ = value; }
        }

        /// <summary>
        /// Virtual so subclasses can return another buffer; LoadedEntity returns its _binary.
        /// </summary>
        public virtual byte[]	Data
        {
            get { return this.data_; }
        }
    }

    /// <summary>
    /// An entry parsed from an old backup stream. Record fields that DeviceEntity has no slot for
    /// are kept as public fields here.
    /// </summary>
    public class LoadedEntity : DeviceEntity
    {
        protected byte[] _binary;

        public string fileWord;
        public uint more;
        public ushort flags;
        public ushort miscFlags;
        public uint creator;

        public uint modNum;

        public string hash;
        public string streamName;
        public string identifier;
        public uint streamOffset;
        public short card;
        public int locationType;
        public int dwType;
        public bool needToRead;

        /// <summary>
        /// Returns _binary, not the data_ that UpdateData fills.
        /// </summary>
        public override byte[] Data
        {
            get { return this._binary; }
        }

        /// <summary>
        /// Private, so instances come only from GetInstance(Stream, string, bool).
        /// </summary>
        private LoadedEntity() {}

        /// <summary>
        /// Reads this entry's bytes from the storage stream named by streamName, starting at
        /// position. It reads size bytes, or the stream's full length when isFull is set.
        /// </summary>
        public byte[] LoadData(GALRALIX.DatabaseModel.Storage.IWrapper istorageWrapper, uint size, uint position, bool isFull)
        {
            byte[] data = null;

            // Uses the first FileObject whose name equals streamName. If none matches, an empty
            // array is returned and size_ is left as it was.
            for(int i = 0; i < istorageWrapper.FileObjectsCollection.Count; ++i)
            {
                if(istorageWrapper.FileObjectsCollection.Item(i).FileName == this.streamName)
                {
                    // Every load reopens the named stream and closes it again before returning, so
                    // FileStream is null between calls and must not be kept by callers.
                    istorageWrapper.FileObjectsCollection.Item(i).FileStream = 
                        istorageWrapper.Storage.OpenStream(
                            istorageWrapper.FileObjectsCollection.Item(i).FileName, 
                            (uint)(Win32.STGM.STGM_READWRITE | Win32.STGM.STGM_SHARE_EXCLUSIVE));

                    istorageWrapper.FileObjectsCollection.Item(i).FileStream.Position = (long)position;

                    // With isFull, the buffer is the whole stream length even though reading
                    // starts at position. For example, length 100 and position 40 give a 100-byte
                    // array with 60 bytes read and 40 trailing zeros.
                    uint bufferSize = isFull ? (uint)istorageWrapper.FileObjectsCollection.Item(i).FileStream.Length : size;

                    // size_ becomes the count actually read, not the buffer length.
                    this.size_ = MyConvert.readByteStream(
                        istorageWrapper.FileObjectsCollection.Item(i), 
                        bufferSize, 
                        out data);

                    istorageWrapper.FileObjectsCollection.Item(i).FileStream.Close();
                    istorageWrapper.FileObjectsCollection.Item(i).FileStream = null;

                    break;
                }
            }

            if(data == null)
            {
                data = new byte[0];
            }

            return data;
        }

        public static DeviceEntityType GetType( int iType )
        {
            return null;
        }

        /// <summary>
        /// Reads one record in this fixed order: 5-byte word, more, flags, miscFlags, type,
        /// creator, 2-byte version, modNum, three dates, 2-byte index, name, card, location type,
        /// 40-byte hash text, 12-byte identifier, size, 10-byte stream name, stream offset. That is
        /// 117 bytes plus the name: 151 for PALM_HEADER and 377 for any other header.
        /// </summary>
        public static LoadedEntity GetInstance(System.IO.Stream stream, string head, bool crypted)
        {
            LoadedEntity bin = new LoadedEntity();
            bin.fileWord = MyConvert.readString(stream, 5);
            bin.more = MyConvert.readInt32(stream);
            bin.flags = MyConvert.readInt16(stream);
            bin.miscFlags = MyConvert.readInt16(stream);
            int type = (int) MyConvert.readInt32( stream );
            bin.dwType = type;

            bin.creator = MyConvert.readInt32(stream);

            // The record holds only a major version number; the minor is set to 0.
            bin.version_ = new System.Version( MyConvert.readInt16( stream ), 0 );
            bin.modNum = MyConvert.readInt32(stream);
            bin.create_ = MyConvert.convertIntToDateTime(MyConvert.readInt32( stream));
            bin.modify_ = MyConvert.convertIntToDateTime(MyConvert.readInt32( stream));
            uint backup = MyConvert.readInt32( stream );
            bin.backup_ = ((backup == MyConvert.NO_BACKUP)) ? new DateTime(0) : MyConvert.convertIntToDateTime( backup );
            bin.index_ = MyConvert.readInt16(stream);

            // Name width is 34 bytes for PALM_HEADER and 260 for every other header, including
            // PALM_DEMO_HEADER. The name is decoded with the ANSI code page and cut at its first
            // NUL.
            int lenName = MyConvert.MAX_NAME_LENGTH;

            if(head == MyConvert.PALM_HEADER)
            {
                lenName = MyConvert.PALM_HEADER_LENGTH;
            }
            string nameTemp = MyConvert.readStringLocale(stream, lenName);
                        
            string name = MyConvert.CleanString(nameTemp);
            string path = "";

            // The device's separator, a backslash on every platform, splits the name into a path
            // that keeps its trailing separator and a bare name. For example, "a\b\c.txt" gives
            // path "a\b\" and name "c.txt".
            int index = name.LastIndexOf('\\');
            if( index != -1) 
            {
                path = name.Substring(0, index + 1);
                name = name.Substring(index + 1, name.Length - index - 1);
            }

            bin.name_ = name;
            bin.path_ = path;
            bin.card  = (short) MyConvert.readInt16(stream);
            bin.locationType = (int) MyConvert.readInt32(stream);
            // 40 single-byte chars; only the first 32 are parsed into hash_ below.
            bin.hash = MyConvert.readString(stream, 40);
            bin.identifier = MyConvert.CleanString(MyConvert.readString(stream, 12));
            bin.size_ = (int) MyConvert.readInt32(stream);
            // streamName is the value LoadData matches against FileObject names.
            bin.streamName = MyConvert.CleanString(MyConvert.readString(stream, 10));
            bin.streamOffset = MyConvert.readInt32(stream);
            bin.locs_ = LoadedEntity.GetFileLocation(bin.locationType, bin.more, bin.dwType, head);
            // Under WINCE_HEADER, an entry whose identifier begins with "Fail" is marked not to be
            // read; entries under any other header always are.
            bin.needToRead = (head == MyConvert.WINCE_HEADER) ? (!bin.identifier.StartsWith("Fail")) : true;
            bin.desc_ = "";
            bin.hash_ = MyConvert.ConvertHashStringToBytes(bin.hash);
            
            return bin;
        }

        /// <summary>
        /// Starts from "RAM" and overrides it by header: WINCE_HEADER tests attribute bits,
        /// PALM_HEADER and PALM_DEMO_HEADER test the parity of locationType, and any other header
        /// keeps "RAM".
        /// </summary>
        public static string GetFileLocation(int locationType, uint more, int dwType, string head)
        {
            string location = "RAM";

            if(head == MyConvert.WINCE_HEADER)
            {
                // ROM takes precedence over the more bits: dwType 0x41 has bit 0x40 set and gives
                // "ROM" whatever more holds.
                if (((dwType & MyConvert.FILE_ATTRIBUTE_INROM) != 0) ||
                    ((locationType & MyConvert.FILE_ATTRIBUTE_ROMMODULE) != 0))
                {
                    location = "ROM";
                }
                else
                {
                    // Bit 0 of more is tested before bit 1, so more = 3 gives "Card".
                    if((more & MyConvert.MASK_RAM) != 0)
                    {
                        location = "Card";
                    }
                    else if((more & 2) != 0)
                    {
                        location = "Database";
                    }
                    else if (dwType != 0)
                    {
                        location = "RAM";
                    }
                }
            }

            // Even locationType means "ROM" and odd means "RAM". A negative odd value has
            // remainder -1 and also gives "RAM".
            if((head == MyConvert.PALM_HEADER) || (head == MyConvert.PALM_DEMO_HEADER))
            {
                if(locationType % 2 == 0)
                {
                    location = "ROM";
                }
                else
                {
                    location = "RAM";
                }
            }

            return location;
        }
    }
}
