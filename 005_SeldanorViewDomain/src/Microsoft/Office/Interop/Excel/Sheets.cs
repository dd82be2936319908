/*
 * Declares a local COM interface for Excel's worksheet collection. The combination of ComImport,
 * TypeIdentifier and the Guid lets the runtime treat this interface as equivalent to Excel's own
 * Sheets interface. Callers can reach only the members declared here: Add, Count and the default
 * indexer. Enumeration through IEnumerable walks the sheets in the collection.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Microsoft.Office.Interop.Excel
{
    [Guid("000208D7-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface Sheets : IEnumerable
    {
        /// <summary>
        /// Every argument is optional and marshalled as a VARIANT, and LCIDConversion(4) inserts
        /// the locale id as the fifth COM argument, after the four shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [LCIDConversion(4)]
        [DispId(181)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Add([In][Optional][MarshalAs(UnmanagedType.Struct)] object Before, [In][Optional][MarshalAs(UnmanagedType.Struct)] object After, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Count, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Type);

        [DispId(118)]
        int Count
        {
            [DispId(118)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// DispId 0 is the COM default member, and because the index is passed as a VARIANT, it can
        /// be a number or a sheet name.
        /// </summary>
        [IndexerName("_Default")]
        [DispId(0)]
        object this[[In][MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }
}
