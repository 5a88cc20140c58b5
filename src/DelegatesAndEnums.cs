using System;
using System.Runtime.InteropServices;

namespace ObreLor
{
    #region Delegates

    /*
    * <summary>
    * Panorama error code callback function.
    * </summary>
    * <param name="errorCode">
    * The error code.
    * </param>
    * <param name="pUser">
    * Customize data for Registering Callback Function.
    * </param>
   */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CB_PanoramaErrorCode(int errorCode, IntPtr pUser);

    /*
    * <summary>
    * Panorama result callback function.
    * </summary>
    * <param name="result">
    * return the panorama results.
    * </param>
    * <param name="pUser">
    * Customize data for Registering Callback Function.
    * </param>
   */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CB_PanoramaResult(ref PanoramaResult[] result, IntPtr pUser);

    #endregion

}
