namespace InstallCheck
{
    public static class DCT
    {
        public const ushort SIZEOF_USERID = 8; // Max. size of user ID
        public const ushort SIZEOF_DATE = 5; // sizeof(DCTDATE)
        /// <summary>
        /// This excludes the NUL, so a terminated buffer needs one more byte, for example 9 here
        /// and 11 for field names.
        /// </summary>
        public const ushort SIZEOF_TABLENAME = 8; // Max. size of table name excl. NUL
        public const ushort SIZEOF_FIELDNAME = 10; // Max. size of field name excl. NUL
        public const ushort MAX_KEYS = 15; // Number of key definitions
        public const ushort MAX_SEGMENTS_PER_KEY = 10; // Number of segments in a key
        public const ushort FLG_AUDIT_STAMP = 1; // Maintain audit fields for this table
        public const ushort FLG_MP_RECORD = 2; // Use msg pack for this tables record
        /// <summary>
        /// Field type codes are distinct values, not bits; never OR them.
        /// </summary>
        public const ushort FT_CHAR = 1;
        public const ushort FT_BYTE = 2; // unsigned char
        public const ushort FT_DATE = 3;
        public const ushort FT_TIME = 4;
        public const ushort FT_REAL = 5;
        public const ushort FT_BCD = 6;
        public const ushort FT_INT = 7;
        public const ushort FT_LONG = 8;
        public const ushort FT_BOOL = 9; // char
        /// <summary>
        /// Key flags are powers of two, so they combine with bitwise OR. They reuse the table flag
        /// values, so never test a key's flags against FLG_ table constants.
        /// </summary>
        public const ushort FLG_KEY_DUPLICATES = 1; // Duplicates allowed
        public const ushort FLG_KEY_MODIFIABLE = 2; // Key value may be modified
        public const ushort FLG_KEY_CLUSTERED = 4; // Clustered index (SQL Only)
    }
}
