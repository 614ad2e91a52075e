using System;
using System.Runtime.InteropServices;
using System.Security;

namespace LaunchCCS
{
    /// <summary>
    /// Starts a program in the active console session on a chosen desktop, using the token of that
    /// session's explorer.exe, and reads the name of the current input desktop.
    /// </summary>
    public class ApplicationLauncher
    {
        private const int UOI_FLAGS = 1;
        private const int UOI_NAME = 2;
        private const int UOI_TYPE = 3;
        private const int UOI_USER_SID = 4;
        private const int UOI_HEAPSIZE = 5;
        private const int UOI_IO = 6;

        /// <summary>
        /// Access bits for opening a desktop. GENERIC_ALL ORs all nine bits, 0x001 through 0x100,
        /// which gives 0x1FF.
        /// </summary>
        private enum DESKTOP_ACCESS : uint
        {
            DESKTOP_NONE = 0
            , DESKTOP_READOBJECTS = 0x0001
            , DESKTOP_CREATEWINDOW = 0x0002
            , DESKTOP_CREATEMENU = 0x0004
            , DESKTOP_HOOKCONTROL = 0x0008
            , DESKTOP_JOURNALRECORD = 0x0010
            , DESKTOP_JOURNALPLAYBACK = 0x0020
            , DESKTOP_ENUMERATE = 0x0040
            , DESKTOP_WRITEOBJECTS = 0x0080
            , DESKTOP_SWITCHDESKTOP = 0x0100
            , GENERIC_ALL = (DESKTOP_READOBJECTS | DESKTOP_CREATEWINDOW | DESKTOP_CREATEMENU |
                              DESKTOP_HOOKCONTROL | DESKTOP_JOURNALRECORD | DESKTOP_JOURNALPLAYBACK |
                              DESKTOP_ENUMERATE | DESKTOP_WRITEOBJECTS | DESKTOP_SWITCHDESKTOP),
        }

        public const int READ_CONTROL = 0x00020000;
        public const int STANDARD_RIGHTS_REQUIRED = 0x000f0000;

        public const int STANDARD_RIGHTS_READ = READ_CONTROL;
        public const int STANDARD_RIGHTS_WRITE = READ_CONTROL;
        public const int STANDARD_RIGHTS_EXECUTE = READ_CONTROL;
        public const int STANDARD_RIGHTS_ALL = 0x001F0000;

        public const int SPECIFIC_RIGHTS_ALL = 0x0000FFFF;

        public const int TOKEN_ASSIGN_PRIMARY = 0x00000001;
        public const int TOKEN_DUPLICATE = 0x00000002;
        public const int TOKEN_IMPERSONATE = 0x00000004;
        public const int TOKEN_QUERY = 0x00000008;
        public const int TOKEN_QUERY_SOURCE = 0x00000010;
        public const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        public const int TOKEN_ADJUST_GROUPS = 0x00000040;
        public const int TOKEN_ADJUST_DEFAULT = 0x00000080;
        public const int TOKEN_ADJUST_SESSIONID = 0x00000100;

        /// <summary>
        /// This value leaves out TOKEN_ADJUST_SESSIONID: 0xF0000 | 0xFF = 0xF00FF. TOKEN_ALL_ACCESS
        /// adds 0x100 to make 0xF01FF.
        /// </summary>
        public const int TOKEN_ALL_ACCESS_P = (STANDARD_RIGHTS_REQUIRED	|
            TOKEN_ASSIGN_PRIMARY |
            TOKEN_DUPLICATE |
            TOKEN_IMPERSONATE |
            TOKEN_QUERY |
            TOKEN_QUERY_SOURCE |
            TOKEN_ADJUST_PRIVILEGES	|
            TOKEN_ADJUST_GROUPS |
            TOKEN_ADJUST_DEFAULT);

        public const int TOKEN_ALL_ACCESS = (TOKEN_ALL_ACCESS_P |
            TOKEN_ADJUST_SESSIONID);

        /// <summary>
        /// READ_CONTROL | TOKEN_QUERY = 0x20008.
        /// </summary>
        public const int TOKEN_READ = (STANDARD_RIGHTS_READ |
            TOKEN_QUERY);

        public const int TOKEN_WRITE = (STANDARD_RIGHTS_WRITE|
            TOKEN_ADJUST_PRIVILEGES |
            TOKEN_ADJUST_GROUPS |
            TOKEN_ADJUST_DEFAULT);

        public const int TOKEN_EXECUTE = (STANDARD_RIGHTS_EXECUTE);

        public const uint MAXIMUM_ALLOWED = 0x2000000;

        public enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation
        }
        public enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation
        }

        public const int CREATE_NEW_PROCESS_GROUP = 0x00000200;
        public const int CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        public const int DETACHED_PROCESS = 0x00000008;
        public const int CREATE_NO_WINDOW = 0x08000000;

        public const int IDLE_PRIORITY_CLASS = 0x40;
        public const int NORMAL_PRIORITY_CLASS = 0x20;
        public const int HIGH_PRIORITY_CLASS = 0x80;
        public const int REALTIME_PRIORITY_CLASS = 0x100;
        public const int CREATE_NEW_CONSOLE = 0x00000010;

        public const string SE_DEBUG_NAME = "SeDebugPrivilege";
        public const string SE_RESTORE_NAME = "SeRestorePrivilege";
        public const string SE_BACKUP_NAME = "SeBackupPrivilege";

        public const int SE_PRIVILEGE_ENABLED = 0x00000002;
        public const int ERROR_NOT_ALL_ASSIGNED = 1300;
        public static int INVALID_HANDLE_VALUE = -1;
        private const UInt32 TH32CS_SNAPPROCESS = 0x00000002;

        private const UInt32 STARTF_USESHOWWINDOW = 0x00000001;
        private const Int16 SW_HIDE = 0;
        private const Int16 SW_SHOWNORMAL = 1;
        private const Int16 SW_NORMAL = 1;
        private const Int16 SW_SHOWMINIMIZED = 2;
        private const Int16 SW_SHOWMAXIMIZED = 3;
        private const Int16 SW_MAXIMIZE = 3;
        private const Int16 SW_SHOWNOACTIVATE = 4;
        private const Int16 SW_SHOW = 5;
        private const Int16 SW_MINIMIZE = 6;
        private const Int16 SW_SHOWMINNOACTIVE = 7;
        private const Int16 SW_SHOWNA = 8;
        private const Int16 SW_RESTORE = 9;
        private const Int16 SW_SHOWDEFAULT = 10;
        private const Int16 SW_FORCEMINIMIZE = 11;
        private const Int16 SW_MAX = 11;

        /// <summary>
        /// Layout must match the native ANSI entry. szExeFile is a fixed 260-character buffer, so
        /// the dwSize taken from Marshal.SizeOf includes it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESSENTRY32
        {
            public UInt32 dwSize;
            public readonly UInt32 cntUsage;
            public readonly UInt32 th32ProcessID;
            public readonly IntPtr th32DefaultHeapID;
            public readonly UInt32 th32ModuleID;
            public readonly UInt32 cntThreads;
            public readonly UInt32 th32ParentProcessID;
            public readonly Int32 pcPriClassBase;
            public readonly UInt32 dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public readonly string szExeFile;
        }

        /// <summary>
        /// CreateProcessAsUser below passes this with ANSI strings, and cb must equal the
        /// marshalled size.
        /// </summary>
        public struct STARTUPINFO
        {
            public Int32 cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public UInt32 dwX;
            public UInt32 dwY;
            public UInt32 dwXSize;
            public UInt32 dwYSize;
            public UInt32 dwXCountChars;
            public UInt32 dwYCountChars;
            public UInt32 dwFillAttribute;
            public UInt32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }
        public enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId,
            TokenGroupsAndPrivileges,
            TokenSessionReference,
            TokenSandBoxInert,
            TokenAuditPolicy,
            TokenOrigin,
            MaxTokenInfoClass
        }

        /// <summary>
        /// Privileges is a flat array of three ints: two for one LUID and one for its attributes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct TOKEN_PRIVILEGES
        {
            internal Int32 PrivilegeCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal Int32[] Privileges;
        }

        public struct LUID
        {
            public Int32 LowPart;
            public Int32 HighPart;
        }
        public struct LUID_AND_ATRIBUTES
        {
            public LUID Luid;
            public Int32 Attributes;
        }

        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        public struct SECURITY_ATTRIBUTES
        {
            public Int32 Length;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeValue", SetLastError = true)]
        public static extern bool LookupPrivilegeValue(
            IntPtr lpSystemName,
            string lpname,
            [MarshalAs(UnmanagedType.Struct)] ref LUID lpLuid
            );

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool CreateProcessAsUser(
            IntPtr hToken,
            string lpApplicationName,
            string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandle,
            Int32 dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DuplicateToken(
            IntPtr ExistingTokenHandle,
            int SECURITY_IMPERSONATION_LEVEL,
            ref IntPtr DuplicateTokenHandle);

        [DllImport("advapi32.dll")]
        public static extern bool DuplicateTokenEx(
            IntPtr ExistingTokenHandle,
            uint dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            Int32 TokenType,
            Int32 ImpersonationLevel,
            ref IntPtr DuplicateTokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool AdjustTokenPrivileges(IntPtr TokenHandle,
           bool DisableAllPrivileges,
           ref TOKEN_PRIVILEGES NewState,
           Int32 BufferLength,
           IntPtr PreviousState,
           IntPtr ReturnLength);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool SetTokenInformation(
            IntPtr TokenHandle,
            TOKEN_INFORMATION_CLASS TokenInformationClass,
            ref UInt32 TokenInformation,
            UInt32 TokenInformationLength
            );

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool CreateEnvironmentBlock(ref IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("kernel32.dll")]
        public static extern int Process32First(UInt32 hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll")]
        public static extern int Process32Next(UInt32 hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern UInt32 CreateToolhelp32Snapshot(UInt32 dwFlags, UInt32 th32ProcessID);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hSnapshot);

        [DllImport("kernel32.dll")]
        public static extern UInt32 WTSGetActiveConsoleSessionId();

        [DllImport("Wtsapi32.dll")]
        public static extern UInt32 WTSQueryUserToken(UInt32 SessionId, ref IntPtr phToken);

        [DllImport("kernel32.dll")]
        public static extern bool ProcessIdToSessionId(UInt32 dwProcessId, ref UInt32 pSessionId);

        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        [DllImport("advapi32", SetLastError = true), SuppressUnmanagedCodeSecurityAttribute]
        public static extern bool OpenProcessToken(
            IntPtr ProcessHandle, // handle to process
            Int32 DesiredAccess, // desired access to process
            ref IntPtr TokenHandle // handle to open access token
            );

        /// <summary>
        /// Returns the new process id, or 0 on any failure so the caller can fall back to an
        /// ordinary start. strExePath is the whole command line, arguments included.
        /// </summary>
        public static UInt32 CreateProcessAsUser(string strDesktopName, string strExePath)
        {
            PROCESS_INFORMATION pi;
            STARTUPINFO si;

            UInt32 dwSessionId = 0;
            UInt32 dwProcessId = 0;
            IntPtr hProcess = IntPtr.Zero;
            IntPtr hToken = IntPtr.Zero;
            IntPtr hDupedToken = IntPtr.Zero;
            IntPtr hProcessHandle = IntPtr.Zero;

            try
            {
                // The session attached to the physical console; the explorer.exe search below must
                // match it.
                dwSessionId = WTSGetActiveConsoleSessionId();

                PROCESSENTRY32 procEntry = new PROCESSENTRY32();

                var s = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
                // The handle is held as UInt32, so the invalid value -1 compares as 0xFFFFFFFF.
                if (s == (uint)INVALID_HANDLE_VALUE)
                {
                    return 0;
                }
                // Process32First fails unless dwSize is set first.
                procEntry.dwSize = (UInt32)Marshal.SizeOf(procEntry);

                if (Process32First(s, ref procEntry) == 0)
                {
                    return 0;
                }

                String strProcessToSpawnInto = "explorer.exe";
                // Looks for an explorer.exe entry whose session equals the console session, since
                // its token belongs to the user signed in there. If nothing matches, dwProcessId
                // stays 0.
                do
                {
                    if (strProcessToSpawnInto.IndexOf(procEntry.szExeFile) == 0)
                    {
                        UInt32 dwTargetSessionId = 0;
                        if (ProcessIdToSessionId(procEntry.th32ProcessID, ref dwTargetSessionId) && dwTargetSessionId == dwSessionId)
                        {
                            dwProcessId = procEntry.th32ProcessID;
                            break;
                        }
                    }

                } while (Process32Next(s, ref procEntry) != 0);


                WTSQueryUserToken(dwSessionId, ref hProcess);
                si = new STARTUPINFO();
                si.cb = Marshal.SizeOf(si);
                // With "default" this gives "Winsta0\default", the interactive window station and
                // its desktop, so the program's windows can be seen by the user.
                string strWinsta0 = "Winsta0\\";
                si.lpDesktop = strWinsta0 + strDesktopName;
                // 1 is STARTF_USESHOWWINDOW, which makes wShowWindow take effect; 1 there is
                // SW_SHOWNORMAL.
                si.dwFlags = 1;
                si.wShowWindow = 1;

                SECURITY_ATTRIBUTES saProcess, saThread;

                LUID luid;

                luid = new LUID();

                hProcessHandle = OpenProcess(MAXIMUM_ALLOWED, false, dwProcessId);

                // The rights are distinct bits, so adding them equals OR-ing them: 0x20008 + 0x1E3
                // = 0x201EB. A failure here is only logged; DuplicateTokenEx below is the step
                // that returns early.
                if (!OpenProcessToken(hProcessHandle, TOKEN_READ + (TOKEN_ASSIGN_PRIMARY + TOKEN_DUPLICATE + TOKEN_ADJUST_DEFAULT + TOKEN_ADJUST_PRIVILEGES + TOKEN_ADJUST_GROUPS + TOKEN_ADJUST_SESSIONID), ref hToken))
                {
                    Logger.WriteToLog(String.Format("CreateProcessAsUser OpenProcessToken strDesktopName ={0}, strExePath={1}, error: {2}",
                        strDesktopName, strExePath, Marshal.GetLastWin32Error()));
                }

                if (!LookupPrivilegeValue(IntPtr.Zero, SE_DEBUG_NAME, ref luid))
                {
                    Logger.WriteToLog(String.Format("CreateProcessAsUser LookupPrivilegeValue strDesktopName ={0}, strExePath={1}, error: {2}",
                        strDesktopName, strExePath, Marshal.GetLastWin32Error()));
                }

                saProcess = new SECURITY_ATTRIBUTES();
                saProcess.Length = Marshal.SizeOf(saProcess);

                saThread = new SECURITY_ATTRIBUTES();
                saThread.Length = Marshal.SizeOf(saThread);

                // The fourth argument evaluates to 1, which as a TOKEN_TYPE is TokenPrimary, the
                // kind of token CreateProcessAsUser takes. On failure the handles opened so far
                // are closed and 0 is returned.
                if (!DuplicateTokenEx(hToken, MAXIMUM_ALLOWED, ref saThread, (Int32)SECURITY_IMPERSONATION_LEVEL.SecurityIdentification, 1, ref hDupedToken))
                {
                    Logger.WriteToLog(String.Format("CreateProcessAsUser DuplicateTokenEx [Token does not have the privilege] strDesktopName ={0}, strExePath={1}, error: {2} ",
                        strDesktopName, strExePath, Marshal.GetLastWin32Error()));
                    CloseHandle(hProcessHandle);
                    CloseHandle(hProcess);
                    CloseHandle(hToken);
                    return 0;
                }

                // 0x20 | 0x10 = 0x30. When the environment block below is built, 0x400 is added
                // for 0x430.
                UInt32 dwCreationFlags = NORMAL_PRIORITY_CLASS | CREATE_NEW_CONSOLE;

                IntPtr pEnv = IntPtr.Zero;
                // The block is built from the user's token, so the child sees that user's
                // variables. CreateEnvironmentBlock yields a Unicode block, hence the flag. On
                // failure pEnv is null and the child gets this process's environment.
                if (CreateEnvironmentBlock(ref pEnv, hDupedToken, true))
                {
                    dwCreationFlags |= CREATE_UNICODE_ENVIRONMENT;
                }
                else
                {
                    pEnv = IntPtr.Zero;
                }


                // Create process as user in session
                bool bResult = CreateProcessAsUser(hDupedToken, null, strExePath, ref saProcess, ref saThread, false, (int)dwCreationFlags, pEnv,
                null, ref si, out pi);
                // Read before CloseHandle, which can overwrite the last error.
                var lastError = Marshal.GetLastWin32Error();



                // Close handles.
                CloseHandle(hProcessHandle);
                CloseHandle(hProcess);
                CloseHandle(hDupedToken);
                CloseHandle(hToken);

                if (bResult)
                {
                    Logger.WriteToLog(String.Format("CreateProcessAsUser created strDesktopName ={0}, strExePath={1} status = OK", strDesktopName, strExePath));
                    return pi.dwProcessId;
                }
                else
                {
                    Logger.WriteToLog(String.Format("CreateProcessAsUser failed strDesktopName ={0}, strExePath={1} errorCode={2}", strDesktopName, strExePath, lastError));

                }
            }
            catch (Exception err)
            {
                Logger.WriteToLog(String.Format("Exception in CreateProcessAsUser strDesktopName ={0}, strExePath={1}, err={2}", strDesktopName, strExePath, err.Message));
            }
            return 0;
        }

        /// <summary>
        /// Name of the desktop currently receiving input, or an empty string if it cannot be opened
        /// or read.
        /// </summary>
        public static string DesktopName()
        {
            var strDesktopName = string.Empty;
            IntPtr hdesk = PInvoke.OpenInputDesktop(0, false, (uint)ApplicationLauncher.DESKTOP_ACCESS.GENERIC_ALL);
            if (hdesk != IntPtr.Zero)
            {
                int dwLenNeeded = 0;

                // This first call passes no buffer and only reports the needed size in
                // dwLenNeeded.
                PInvoke.GetUserObjectInformation(hdesk, UOI_NAME, IntPtr.Zero, 0, ref dwLenNeeded);

                IntPtr pProcessInfo = Marshal.AllocHGlobal(dwLenNeeded);

                if (PInvoke.GetUserObjectInformation(hdesk, UOI_NAME, pProcessInfo, dwLenNeeded, ref dwLenNeeded))
                {
                    strDesktopName = Marshal.PtrToStringAnsi(pProcessInfo);
                    Marshal.FreeHGlobal(pProcessInfo);
                }
            }
            return strDesktopName;
        }
    }
}
