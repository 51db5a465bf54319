using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591 // xml doc comments

namespace StrokeServiceLib
{
    /// <summary>
    /// Values that represent security impersonation levels. Security impersonation levels govern the degree to which a server process can act on behalf of a client process.
    /// </summary>
    enum SECURITY_IMPERSONATION_LEVEL
    {
        /// <summary>
        /// Members take the values 0 to 3 in this order, which native calls expect, so reordering
        /// changes what is sent. The structs in this file use sequential layout, so their field
        /// order must also match the native declarations. SECURITY_ATTRIBUTES.nLength and
        /// STARTUPINFO.cb hold the size of the struct as marshalled.
        /// </summary>
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        /// <summary>
        /// Highest level, value 3.
        /// </summary>
        SecurityDelegation
    }

    /// <summary>
    /// The SECURITY_ATTRIBUTES structure contains the security descriptor for an object and specifies whether the handle retrieved by specifying this structure is inheritable. This structure provides security settings for objects created by various functions, such as CreateFile, CreatePipe, CreateProcess, RegCreateKeyEx, or RegSaveKeyEx.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// The size, in bytes, of this structure.
        /// </summary>
        public uint nLength;
        /// <summary>
        /// A pointer to a  SECURITY_DESCRIPTOR structure that controls access to the object. If the value of this member is NULL, the object is assigned the default security descriptor associated with the access token of the calling process. This is not the same as granting access to everyone by assigning a NULL discretionary access control list (DACL). By default, the default DACL in the access token of a process allows access only to the user represented by the access token.
        /// </summary>
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// A Boolean value that specifies whether the returned handle is inherited when a new process is created. If this member is TRUE, the new process inherits the handle.
        /// </summary>
        public bool bInheritHandle;
    }

    /// <summary>
    /// Contains information about a newly created process and its primary thread. It is used with the CreateProcess, CreateProcessAsUser, CreateProcessWithLogonW, or CreateProcessWithTokenW function.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct PROCESS_INFORMATION
    {
        /// <summary>
        /// A handle to the newly created process. The handle is used to specify the process in all functions that perform operations on the process object.
        /// </summary>
        public IntPtr hProcess;
        /// <summary>
        /// A handle to the primary thread of the newly created process. The handle is used to specify the thread in all functions that perform operations on the thread object.
        /// </summary>
        public IntPtr hThread;
        /// <summary>
        /// A value that can be used to identify a process. The value is valid from the time the process is created until all handles to the process are closed and the process object is freed; at this point, the identifier may be reused.
        /// </summary>
        public uint dwProcessId;
        /// <summary>
        /// A value that can be used to identify a thread. The value is valid from the time the thread is created until all handles to the thread are closed and the thread object is freed; at this point, the identifier may be reused.
        /// </summary>
        public uint dwThreadId;
    }

    /// <summary>
    /// Specifies the window station, desktop, standard handles, and appearance of the main window for a process at creation time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STARTUPINFO
    {
        /// <summary>
        /// The size of the structure, in bytes.
        /// </summary>
        public uint cb;
        /// <summary>
        /// Reserved; must be NULL.
        /// </summary>
        public string lpReserved;
        /// <summary>
        /// The name of the desktop, or the name of both the desktop and window station for this process.
        /// </summary>
        public string lpDesktop;
        /// <summary>
        /// For console processes, this is the title displayed in the title bar if a new console window is created. If NULL, the name of the executable file is used as the window title instead.
        /// </summary>
        public string lpTitle; 
        /// <summary>
        /// If dwFlags specifies STARTF_USEPOSITION, this member is the x offset of the upper left corner of a window if a new window is created, in pixels. Otherwise, this member is ignored.
        /// The offset is from the upper left corner of the screen. For GUI processes, the specified position is used the first time the new process calls CreateWindow to create an overlapped window if the x parameter of CreateWindow is CW_USEDEFAULT.
        /// </summary>
        public uint dwX; 
        /// <summary>
        /// If dwFlags specifies STARTF_USEPOSITION, this member is the y offset of the upper left corner of a window if a new window is created, in pixels. Otherwise, this member is ignored.
        /// The offset is from the upper left corner of the screen. For GUI processes, the specified position is used the first time the new process calls CreateWindow to create an overlapped window if the x parameter of CreateWindow is CW_USEDEFAULT.
        /// </summary>
        public uint dwY;
        /// <summary>
        /// I the dwFlags member specifies STARTF_USESIZE, this member is the width of the window if a new window is created, in pixels. Otherwise, this member is ignored.
        /// dwXSize is used only the first time a new process calls CreateWindow to create an overlapped window if its x parameter is CW_USEDEFAULT.
        /// </summary>
        public uint dwXSize;
        /// <summary>
        /// I the dwFlags member specifies STARTF_USESIZE, this member is the height of the window if a new window is created, in pixels. Otherwise, this member is ignored.
        /// dwYSize is used only the first time a new process calls CreateWindow to create an overlapped window if its y parameter is CW_USEDEFAULT.
        /// </summary>
        public uint dwYSize;
        /// <summary>
        /// If dwFlags specifies STARTF_USECOUNTCHARS, if a new console window is created in a console process, this member specifies the screen buffer width, in character columns. Otherwise, this member is ignored.
        /// </summary>
        public uint dwXCountChars;
        /// <summary>
        /// If dwFlags specifies STARTF_USECOUNTCHARS, if a new console window is created in a console process, this member specifies the screen buffer height, in character rows. Otherwise, this member is ignored.
        /// </summary>
        public uint dwYCountChars;
        /// <summary>
        /// If dwFlags specifies STARTF_USEFILLATTRIBUTE, this member is the initial text and background colors if a new console window is created in a console application. These values are ignored for GUI applications.
        /// </summary>
        public uint dwFillAttribute;
        /// <summary>
        /// A bitfield that determines whether certain STARTUPINFO members are used when the process creates a window.
        /// </summary>
        public uint dwFlags;
        /// <summary>
        /// If dwFlags specifies STARTF_USESHOWWINDOW, this member can be any of the values that can be specified in the nCmdShow parameter for the ShowWindow function, except for SW_SHOWDEFAULT. Otherwise, this member is ignored.
        /// </summary>
        public short wShowWindow; 
        /// <summary>
        /// Reserved; must be zero.
        /// </summary>
        public short cbReserved2; 
        /// <summary>
        /// Reserved; must be NULL.
        /// </summary>
        public IntPtr lpReserved2;
        /// <summary>
        /// If dwFlags specifies STARTF_USESTDHANDLES, this member is the standard input handle for the process. If STARTF_USESTDHANDLES is not specified, the default for standard input is the keyboard buffer.
        /// </summary>
        public IntPtr hStdInput; 
        /// <summary>
        /// If dwFlags specifies STARTF_USESTDHANDLES, this member is the standard output handle for the process. Otherwise, this member is ignored and the default for standard output is the console window's buffer.
        /// </summary>
        public IntPtr hStdOutput; 
        /// <summary>
        /// If dwFlags specifies STARTF_USESTDHANDLES, this member is the standard error handle for the process. Otherwise, this member is ignored and the default for standard error is the console window's buffer.
        /// </summary>
        public IntPtr hStdError;
    }

    /// <summary>
    /// Indicates the type of token: A primary token or an impersonation token.
    /// </summary>
    enum TOKEN_TYPE
    {
        /// <summary>
        /// Starts at 1 rather than 0, so TokenImpersonation is 2.
        /// </summary>
        TokenPrimary = 1,
        TokenImpersonation
    }
}
