/*
 * Declares the subset of Excel's worksheet COM interface that this code uses: the sheet's
 * position, its name and cell ranges. Like Sheets, it depends on ComImport, TypeIdentifier and a
 * Guid that matches Excel's, so only these members are callable.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Microsoft.Office.Interop.Excel
{
    [Guid("000208D8-0000-0000-C000-000000000046")]
    [ComImport]
    [TypeIdentifier]
    public interface _Worksheet
    {
        /// <summary>
        /// LCIDConversion(0) on the getter means the locale id is passed as the first COM argument,
        /// since the getter has no other arguments.
        /// </summary>
        [DispId(486)]
        int Index
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [LCIDConversion(0)]
            [DispId(486)]
            get;
        }

        [DispId(110)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(110)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(110)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// IndexerName makes this indexer the Range property, and because Cell2 is optional, one
        /// argument gives a single address while two give the corner cells.
        /// </summary>
        [DispId(197)]
        [IndexerName("Range")]
        Range this[[In][MarshalAs(UnmanagedType.Struct)] object Cell1, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Cell2]
        {
            [DispId(197)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
