namespace CDRDATALib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Embedded interop type; sixteen unused slots precede GetPatient.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("10f972b4-4235-4609-8b20-9a1806c02fdd")]
    public interface ICDRStudy
    {
        [SpecialName]
        void _VtblGap1_16();
        [DispId(0x3f2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)]
        ICDRPatient GetPatient();
        [SpecialName]
        void _VtblGap2_1();
        /// <summary>
        /// Returns false on failure without throwing, so the result must be checked.
        /// </summary>
        [DispId(0x44d), MethodImpl(MethodImplOptions.InternalCall)]
        bool Update();
        [DispId(0x458), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)]
        ICDRSeries CreateSeries();
    }
}
