/*
 * Declares COM interop views of the Visual Studio setup configuration API for enumerating
 * installed instances and reading their paths, versions, packages and properties. Each interface
 * is ComImport with a fixed GUID and an IUnknown layout, so the runtime calls methods by vtable
 * slot. Declaration order must therefore match the native interface exactly: reordering or
 * dropping a method makes calls land on the wrong slot. The types chain together:
 * ISetupConfiguration2 yields an IEnumSetupInstances, Next pulls instances from it, and those are
 * cast to ISetupInstance2 for the richer queries.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace VisualStudioConfiguration
{
    [ComImport]
    [Guid("6380BCFF-41D3-4B2E-8B2E-BF8A6810C848")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumSetupInstances
    {
        /// <summary>
        /// Fills rgelt with up to celt instances and reports the count in pceltFetched. Without
        /// PreserveSig, a success code such as S_FALSE at the end does not throw, so callers stop
        /// when pceltFetched is 0. Failure HRESULTs surface as COMException.
        /// </summary>
        void Next(
            [In, MarshalAs(UnmanagedType.U4)] int celt,
            [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface)] ISetupInstance[] rgelt,
            [MarshalAs(UnmanagedType.U4)] out int pceltFetched);

        void Skip([In, MarshalAs(UnmanagedType.U4)] int celt);

        void Reset();

        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumSetupInstances Clone();
    }

    /// <summary>
    /// In .NET, methods of a base ComImport interface are not part of the derived interface's
    /// vtable. Every slot the native object exposes, including inherited ones, has to be declared
    /// here in native order before the new members.
    /// </summary>
    [ComImport]
    [Guid("26AAB78C-4A60-49D6-AF3B-3C35BC93365D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupConfiguration2 : ISetupConfiguration
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumSetupInstances EnumInstances();

        [return: MarshalAs(UnmanagedType.Interface)]
        ISetupInstance GetInstanceForCurrentProcess();

        [return: MarshalAs(UnmanagedType.Interface)]
        ISetupInstance GetInstanceForPath([In, MarshalAs(UnmanagedType.LPWStr)] string path);

        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumSetupInstances EnumAllInstances();
    }

    /// <summary>
    /// The same redeclaration rule applies: the leading methods fill the base interface's slots in
    /// order, and the later ones extend it.
    /// </summary>
    [ComImport]
    [Guid("89143C9A-05AF-49B0-B717-72E218A2185C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupInstance2 : ISetupInstance
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstanceId();

        /// <summary>
        /// FILETIME holds 100-nanosecond ticks since 1601 UTC, split into two 32-bit halves.
        /// DateTime.FromFileTimeUtc needs them combined as ((long)high &lt;&lt; 32) | (uint)low.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        FILETIME GetInstallDate();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationName();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationPath();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationVersion();

        /// <summary>
        /// lcid is a Windows locale identifier that selects the language of the returned text.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDisplayName([In, MarshalAs(UnmanagedType.U4)] int lcid);

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDescription([In, MarshalAs(UnmanagedType.U4)] int lcid);

        [return: MarshalAs(UnmanagedType.BStr)]
        string ResolvePath([In, MarshalAs(UnmanagedType.LPWStr)] string pwszRelativePath);

        [return: MarshalAs(UnmanagedType.U4)]
        InstanceState GetState();

        /// <summary>
        /// The SAFEARRAY of IUnknown pointers is marshaled into a managed array of package
        /// references.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
        ISetupPackageReference[] GetPackages();

        ISetupPackageReference GetProduct();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetProductPath();

        /// <summary>
        /// VariantBool maps a COM VARIANT_BOOL, where true is -1, onto a .NET bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool IsLaunchable();

        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool IsComplete();

        [return: MarshalAs(UnmanagedType.Interface)]
        ISetupPropertyStore GetProperties();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetEnginePath();
    }

    [ComImport]
    [Guid("DA8D8A16-B2B6-4487-A2F1-594CCCCD6BF5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupPackageReference
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetId();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetVersion();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetChip();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetLanguage();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetBranch();

        /// <summary>
        /// Through a variable of this interface type, GetType() binds to this COM method and
        /// returns a string, not a System.Type.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetType();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetUniqueId();

        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool GetIsExtension();
    }

    [ComImport]
    [Guid("c601c175-a3be-44bc-91f6-4568d230fc83")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupPropertyStore
    {
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        string[] GetNames();

        /// <summary>
        /// The value arrives as a VARIANT converted to object, so its runtime type depends on the
        /// property and callers must cast or convert it.
        /// </summary>
        object GetValue([In, MarshalAs(UnmanagedType.LPWStr)] string pwszName);
    }

    /// <summary>
    /// Values combine with bitwise OR: Local | Registered | NoRebootRequired | NoErrors is 15.
    /// Complete sets every bit, so state == Complete or HasFlag(Complete) is true only when all 32
    /// bits are set, not just the four named ones.
    /// </summary>
    [Flags]
    public enum InstanceState : uint
    {
        None = 0,
        Local = 1,
        Registered = 2,
        NoRebootRequired = 4,
        NoErrors = 8,
        Complete = uint.MaxValue,
    }
}
