namespace ObreLor
{
	///<summary>
	/// Specifies the barcode format
	///</summary>
	public enum EnumBarcodeFormat_2
	{
        DPS_BF2_NULL = 0x00000000,
        /// <summary>
        /// This is the union of the bits 0x00100000 to 0x01000000. It leaves out
        /// NONSTANDARD_BARCODE and DOTCODE.
        /// </summary>
        DPS_BF2_POSTALCODE = DPS_BF2_USPSINTELLIGENTMAIL | DPS_BF2_POSTNET | DPS_BF2_PLANET | 
		DPS_BF2_AUSTRALIANPOST | DPS_BF2_RM4SCC ,
		DPS_BF2_NONSTANDARD_BARCODE = 0x00000001,		// Non-standard barcode
		DPS_BF2_USPSINTELLIGENTMAIL = 0x00100000,		// USPS Intelligent Mail
		DPS_BF2_POSTNET = 0x00200000,					// POSTNET
		DPS_BF2_PLANET = 0x00400000,					// PLANET
		DPS_BF2_AUSTRALIANPOST  = 0x00800000,			// Australian Post
		DPS_BF2_RM4SCC = 0x01000000,					// RM4SCC (Royal Mail 4-State Customer Code)
        DPS_BF2_DOTCODE = 0x00000002,//DotCode
	}
}
