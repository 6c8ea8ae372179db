/*
 * Holds the shared integer, string and bool codes of the library: query and object states, result
 * codes for read and store operations, field kinds, column datatypes, operation codes, the key
 * separator, null flags, query limits and database modes. PelteLinObject and SWDataFields compare
 * stored values against these by equality.
 */
namespace PelteLin.NET
{
	/// <summary>
	/// Summary description for PelteLinConstants.
	/// </summary>
	public struct PelteLinConstants
	{
        public const int QRY_NEW = 0;
        public const int QRY_INIT = 1;
        public const int QRY_FREE = 2;
        public const int QRY_USED = 4;
        
        /// <summary>
        /// Object lifecycle used by PelteLinObject: OS_NEW until the first insert, OS_NORM after a
        /// read or store, OS_DELETE once deleteMe marks a stored row, and OS_DELETED after the
        /// DELETE ran or when an object that was never inserted is deleted.
        /// </summary>
        public const int OS_NEW = 1;
		public const int OS_NORM = 0;
		public const int OS_DELETE = 2;
		public const int OS_DELETED = 4;

        // negative values are errors
        public const int INFO_EFGD_FAILED = -107;
		public const int INFO_EFOD_FAILED = -106;
		public const int INFO_READ_FAILED = -105;
		public const int INFO_INSERT_FAILED = -104;
		public const int INFO_UPDATE_FAILED = -103;
		public const int INFO_DELETE_FAILED = -102;
		public const int INFO_INTERNAL_ERROR = -101;

        // positive and zero values are ok
        public const int INFO_NOINFO = 0;
		public const int INFO_NOCONFLICT = 100;
		public const int INFO_RECORD_WAS_DELETED = 101;
		public const int INFO_OTHERUSER_HAS_DATALOSS_DUE_TS = 102;
		public const int INFO_DATALOSS_DUE_TS = 103;
		public const int INFO_OTHERUSER_HAS_DATALOSS_DUE_USER_PRIORITY = 104;
		public const int INFO_DATALOSS_DUE_USER_PRIORITY = 105;
		public const int INFO_OTHERUSER_HAS_DATALOSS_DUE_LOSTUPDATE_POLICY = 106;
		public const int INFO_DATALOSS_DUE_LOSTUPDATE_POLICY = 107;
		public const int INFO_READ_SUCCEEDED = 108;
		public const int INFO_INSERT_SUCCEEDED = 109;
		public const int INFO_UPDATE_SUCCEEDED = 110;
		public const int INFO_DELETE_SUCCEEDED = 111;

		/// <summary>
		/// Field kinds. Inserts and updates write only FT_DATABASE and FT_DBKEY fields. FT_DBKEY
		/// and FT_DBKEYID fields form the key. An FT_DBKEYID field causes the identity value to be
		/// read back after an insert. The shown code tests these values with ==, not with bit
		/// masks.
		/// </summary>
		public const int FT_UNKNOWN = 0x0000;
		public const int FT_DATABASE = 0x0001;
		public const int FT_DBKEY = 0x0002;
		public const int FT_DBKEYID = 0x0004;
		public const int FT_ADD = 0x0008;
		public const int FT_DYNAMIC = 0x0010;
		public const int FT_DBIFEXISTS = 0x0020;

        /// <summary>
        /// Datatype codes are matched against SWDataField.DatatypeFromDef. PelteLinObject.CompareTo
        /// groups them into integer, floating, date and text comparisons.
        /// SWDataFields.CutFieldsToFieldsize acts only on VARCHAR.
        /// </summary>
        public const int BIGINT = 20;
        public const int INTEGER = 3;
        public const int SMALLINT = 2;
        public const int TINYINT = 16;
        public const int CHAR = 129;
        public const int VARCHAR = 200;
        public const int LONGVARCHAR = 201;
        public const int BOOLEAN = 11;
        public const int FLOAT = 4;
        public const int DOUBLE = 5;
        public const int NUMERIC = 131;
        public const int DATE = 133;
        public const int TIME = 134;
        public const int TIMESTAMP = 135;
        public const int OTHER = 13;


        public const int FKTOVERWRITE = 0;
		public const int FKTIGNORE = 1;
		public const int FKTSUM = 2;
		public const int FKTSUB = 3;
		public const int FKTMULT = 4;
		public const int FKTDIV = 5;

		public const string SWDELIMETER = "@@";

		public const bool NOTNULL = false;
		public const bool NULLOK = true;

		public const int MINSJQUERIES = 20;
		public const int MAXSJQUERIES = 100;

        public const int MODE_MSSQL = 1;
        public const int MODE_OLEDB = 2;
	}        
}
