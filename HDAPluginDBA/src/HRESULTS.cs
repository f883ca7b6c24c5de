/*
 * Result codes that the plugin's methods return as plain ints, plus sign-based success tests.
 * Codes with the high bit set come out negative and count as failures. Ok, False and the other
 * positive codes count as successes, so a caller that must tell Ok from False compares the value
 * directly instead of using Succeeded.
 */
using System;

namespace HDAPluginDBA
{
	/// <summary> Summary for HRESULTS.
	/// </summary>
	public class HRESULTS
	{
		/// <summary>
		/// Both codes succeed; False marks a partial or empty result, as in CreateBrowser and
		/// GetEnum.
		/// </summary>
		public const int Ok = 0;
		public const int False = 1;
		
		/// <summary>
		/// These hex literals exceed int.MaxValue and are typed uint, so the unchecked cast is
		/// needed to keep the same 32 bits as a negative int, which Failed then reports as a
		/// failure.
		/// </summary>
		public const int OpcInvalidHandle = unchecked((int)0xC0040001);
		public const int OpcBadType = unchecked((int)0xC0040004);
		public const int OpcPublic = unchecked((int)0xC0040005);
		public const int OpcBadRights = unchecked((int)0xC0040006);
		public const int OpcUnknownItemId = unchecked((int)0xC0040007);
		public const int OpcInvalidItemId = unchecked((int)0xC0040008);
        public const int OpcInvalidFilter = unchecked((int)0xC0040009);
        public const int OpcUnknownPath = unchecked((int)0xC004000A);
        public const int OpcRange = unchecked((int)0xC004000B);
        public const int OpcDuplicateName = unchecked((int)0xC004000C);
        public const int OpcUnsupportedRate = unchecked((int)0x0004000D);
        public const int OpcClamp = unchecked((int)0x0004000E);
        public const int OpcInUse = unchecked((int)0x0004000F);
        public const int OpcInvalidConfigFile = unchecked((int)0xC0040010);
        public const int OpcNotFound = unchecked((int)0xC0040011);
        public const int OpcInvalidPID = unchecked((int)0xC0040203);	

		public const int OpcNotImplemented = unchecked((int)0x80004001);
		
        public const int NoInterface = unchecked((int)0x80004002);
		public const int Abort = unchecked((int)0x80004004);
        public const int Fail = unchecked((int)0x80004005);
		public const int OutOfMemory = unchecked((int)0x8007000E);
		public const int InvalidArgument = unchecked((int)0x80070057);
        public const int Exception = unchecked((int)0x80010105);
        public const int NoConnection = unchecked((int)0x80040200);
        public const int AdviseLimit = unchecked((int)0x80040201);

        public const int NoData = unchecked((int)0x40041002);
        public const int Inserted = unchecked((int)0x4004100E);
        public const int Replaced = unchecked((int)0x4004100F);
        public const int NoFilter = unchecked((int)0x80041007);
        
        public const int MaximumExceeded = unchecked((int)0xC0041001);
        public const int OpcUnknownAttribute = unchecked((int)0xC0041008);
        public const int OpcNotAvailable = unchecked((int)0xC0041009);
        public const int OpcInvalidDataType = unchecked((int)0xC004100A);
        public const int OpcDataExists = unchecked((int)0xC004100B);
        public const int OpcInvalidAttributeId = unchecked((int)0xC004100C);
        public const int OpcNoDataExists = unchecked((int)0xC004100D);
        public const int OpcInvalidAggregate = unchecked((int)0xC0041004);
        public const int OpcMoreData = unchecked((int)0x40041003);
        public const int OpcCurrentValue = unchecked((int)0x40041005);
        public const int OpcExtraData = unchecked((int)0x40041006);

        /// <summary> Summary for HRESULT functions></summary>
        public static bool Failed(int hresultcode)
	    {
            // Tests only the sign: Fail is negative and fails, while NoData and OpcMoreData are
            // positive and succeed.
            return ( hresultcode < 0 );
	    }
	    public static bool Succeeded(int hresultcode)
	    {
            return ( hresultcode >= 0 );
	    }
	}
}
