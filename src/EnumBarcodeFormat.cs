namespace ObreLor
{
	///<summary>
	///barcode format
	///</summary>
	public enum EnumBarcodeFormat
	{
		/// <summary>
		/// All bits except 0x00100000 through 0x01000000, which are the postal code bits of
		/// EnumBarcodeFormat_2 (for example POSTNET is 0x00200000). Postal formats therefore have
		/// to be requested through barcodeFormatIds_2. The value is above int.MaxValue, so it needs
		/// unchecked to fit the int enum.
		/// </summary>
		DPS_BF_ALL = unchecked((int)0xFE0FFFFF),

        //1D barcode formats (linear barcode formats)
        DPS_BF_ONED = DPS_BF_UPC_A | DPS_BF_UPC_E | DPS_BF_EAN_13 | DPS_BF_EAN_8 | DPS_BF_CODE_39 | DPS_BF_CODE_39_EXTENDED 
         | DPS_BF_CODE_93 | DPS_BF_CODE_128 | DPS_BF_CODABAR 
         | DPS_BF_ITF | DPS_BF_INDUSTRIAL_25,
        /// <summary>
        /// These group masks refer to members declared further down. C# allows this inside an enum,
        /// so adding a new format only requires OR-ing it into the right group.
        /// </summary>
        DPS_BF_GS1_DATABAR = DPS_BF_GS1_DATABAR_LIMITED | DPS_BF_GS1_DATABAR_OMNIDIRECTIONAL | DPS_BF_GS1_DATABAR_TRUNCATED
         | DPS_BF_GS1_DATABAR_STACKED | DPS_BF_GS1_DATABAR_STACKED_OMNIDIRECTIONAL
         | DPS_BF_GS1_DATABAR_EXPANDED | DPS_BF_GS1_DATABAR_EXPANDED_STACKED  ,
		//1D barcode
		DPS_BF_CODE_39 = 0x00000001, //Code 39
		DPS_BF_CODE_128 = 0x00000002, //Code 128
		DPS_BF_CODE_93 = 0x00000004,//Code 93
		DPS_BF_CODABAR = 0x00000008, //Codabar
		DPS_BF_ITF = 0x00000010,//ITF
        DPS_BF_EAN_13 = 0x00000020,//EAN-13
        DPS_BF_EAN_8 = 0x00000040,//EAN-8
        DPS_BF_UPC_A = 0x00000080,//UPCA
        DPS_BF_UPC_E = 0x00000100,//UPCE
        DPS_BF_INDUSTRIAL_25 = 0x00000200,//INDUSTRIAL_25
		DPS_BF_CODE_39_EXTENDED = 0x00000400,//Code 39 Extended
		DPS_BF_GS1_DATABAR_OMNIDIRECTIONAL = 0x00000800, //GS1 DataBar-14
		DPS_BF_GS1_DATABAR_TRUNCATED = 0x00001000, //GS1 DataBar Truncated
		DPS_BF_GS1_DATABAR_STACKED = 0x00002000,   //GS1 DataBar Stacked
		DPS_BF_GS1_DATABAR_STACKED_OMNIDIRECTIONAL = 0x00004000, //GS1 DataBar Stacked Omnidirectional
		DPS_BF_GS1_DATABAR_EXPANDED = 0x00008000,   //GS1 DataBar Expanded
		DPS_BF_GS1_DATABAR_EXPANDED_STACKED = 0x00010000,    //GS1 DataBar Expanded Stacked
		DPS_BF_GS1_DATABAR_LIMITED = 0x00020000,    //GS1 DataBar Limited
		//2D barcode
		DPS_BF_PATCHCODE = 0x00040000, //PatchCode
		DPS_BF_MICRO_PDF417 = 0x00080000, //MicroPDF417
		DPS_BF_PDF417 = 0x02000000, ////PDF417
		DPS_BF_QR_CODE = 0x04000000, //QRCode
		DPS_BF_DATAMATRIX = 0x08000000, //DataMatrix
		DPS_BF_AZTEC = 0x10000000, //AZTEC
        DPS_BF_MAXICODE = 0x20000000,//MAXICODE
        DPS_BF_MICRO_QR = 0x40000000, //MicroQR
        /// <summary>
        /// This is the sign bit, so the member is negative. Test it with a bitwise AND, never with
        /// a greater-than-zero check.
        /// </summary>
        DPS_BF_GS1_COMPOSITE = unchecked((int)0x80000000),   //GS1 Composite Code
        DPS_BF_NULL = 0x00000000,
	}
}
