using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Cvi.VS2008
{
    #region COM declarations
    /// <summary>
    /// Interface IDExplore: exposing methods to access help in VS builds.
    /// </summary>
    [ComImport]
    [Guid("4A791148-19E4-11D3-B86B-00C04F79F802")][InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IDExplore
    {
        /// <summary>
        /// These placeholders keep DisplayTopicFromF1Keyword in the tenth slot of the COM vtable.
        /// Adding, removing or reordering stubs makes the call reach a different method.
        /// </summary>
        void Stub1();
        void Stub2();
        void Stub3();
        void Stub4();
        void Stub5();
        void Stub6();
        void Stub7();
        void Stub8();
        void Stub9();
        void DisplayTopicFromF1Keyword([MarshalAs(UnmanagedType.BStr)] string pszKeyword); 
        void Stub10();
        void Stub11();
        void Stub12();
        void Stub13();
        void Stub14();
        void Stub15();
        void Stub16();
        void Stub17();
        void Stub18();
        void Stub19();
        void Stub20();
        void Stub21();
        void Stub22();
        void Stub23();
        void Stub24();
        void Stub25();
        void Stub26();
        void Stub27();
        void Stub28();
    }

    /// <summary>
    /// IServiceProvider is re-declared here, because including stdole2 interop assemblies presents a problem
    /// on customer machines,
    /// </summary>
    [ComImport]
    [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IComServiceProvider
    {
        /// <summary>
        /// Member order and signature must match the COM IServiceProvider layout, since calls go
        /// through the vtable.
        /// </summary>
        void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    } // interface IComServiceProvider

    /// <summary>
    /// Interface IVsHelp is not standard to VS, but is necessary for SendF1Keyword to function with VS
    /// in the DTE2 model.
    /// </summary>
    [ComImport]
    [Guid("4A791148-19E4-11d3-B86B-00C04F79F802")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface IVsHelp
    {
        /// <summary>
        /// Same interface GUID as IDExplore, declared as IDispatch. The nine stubs put the method
        /// in the same position.
        /// </summary>
        void Stub1();
        void Stub2();
        void Stub3();
        void Stub4();
        void Stub5();
        void Stub6();
        void Stub7();
        void Stub8();
        void Stub9();
        void DisplayTopicFromF1Keyword([MarshalAs(UnmanagedType.BStr)] string pszKeyword);
    }   
    #endregion COM declarations
    
    #region CVI externals
    /// <summary>
    /// Target option
    /// </summary>
    internal enum TargetOption
    {
        /// <summary>
        /// Member names reach the templates as the Target parameter.
        /// </summary>
        Exe,
        Dll,
        Lib
    }

    internal enum RtSupportOption
    {
        None,
        Full,
        InstrDriver,
        LvRt,
    }

    internal enum CodeGenOption
    {
        /// <summary>
        /// None generates no source or header file.
        /// </summary>
        None,
        CppFile,
        CFile
    }
    #endregion CVI externals
}
