/*
 * Groups the assembly and product description strings as compile-time constants, along with one
 * runtime check of whether the process is 64-bit.
 */
using System;

namespace ObreLor
{
    public class ConstValues
    {
        public const string PRODUCT_NAME =  "ObreLor (.NET Framework 2)";
        public const string CATEGORY_NAME = "ObreLor (.NET Framework 2)";

        /// <summary>
        /// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so this reflects the running
        /// process rather than the OS. It is evaluated once, when the type is first used.
        /// </summary>
        public readonly static bool IsX64 = IntPtr.Size != 4;


        public const string AssemblyTitle = "ObreLor (.NET Framework 2)";
        public const string AssemblyDescription = "An SDK to process panorama";
        public const string AssemblyCompany = "www.dynamsoft.com";
        public const string AssemblyProduct = "ObreLor (.NET Framework 2)";
        public const string AssemblyCopyright = "Copyright 2021 Dynamsoft Corporation. All rights reserved.";

        
        public const string AssemblyVersion = "2.0.0.0";
        public const string AssemblyFileVersion = "2.0.0.0";

        public const string CompanyName = "Dynamsoft";
        public const string ProductName = "Panorama";
    }
}
