using System;
using System.Runtime.InteropServices;

namespace AAMCSLibrary
{
    /// <summary>
    /// Starts a program from a service on the interactive desktop (winsta0\default) of a user
    /// session, with the token of the user logged on to that session.
    /// </summary>
    public class ApplicationLoader
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct SECURITY_ATTRIBUTES
        {
            public int Length;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        const uint MAXIMUM_ALLOWED = 0x2000000;
        const int SecurityIdentification = 1;       // SECURITY_IMPERSONATION_LEVEL
        const int TokenPrimary = 1;                 // TOKEN_TYPE
        const uint NORMAL_PRIORITY_CLASS = 0x20;
        const uint CREATE_NEW_CONSOLE = 0x10;
        const uint INFINITE = 0xFFFFFFFF;

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSQueryUserToken(uint SessionId, out IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, ref SECURITY_ATTRIBUTES lpTokenAttributes,
            int ImpersonationLevel, int TokenType, out IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandle,
            uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// commandLine is the program followed by its arguments, as Windows parses it. With bWait
        /// the call returns only once the started process has exited. The handles in procInfo are
        /// closed before returning; the ids stay valid.
        /// </summary>
        public static bool StartProcessAndBypassUAC(uint sessionId, string commandLine, out PROCESS_INFORMATION procInfo, bool bWait = false)
        {
            procInfo = new PROCESS_INFORMATION();
            IntPtr hUserToken = IntPtr.Zero;
            IntPtr hPrimaryToken = IntPtr.Zero;

            try
            {
                if (!WTSQueryUserToken(sessionId, out hUserToken))
                {
                    Func.WriteLog(Func.LV_ERR, "{0} WTSQueryUserToken session {1} error {2}", Func.LogPos("AAMCSLibrary"), sessionId, Marshal.GetLastWin32Error());
                    return false;
                }

                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                sa.Length = Marshal.SizeOf(sa);
                if (!DuplicateTokenEx(hUserToken, MAXIMUM_ALLOWED, ref sa, SecurityIdentification, TokenPrimary, out hPrimaryToken))
                {
                    Func.WriteLog(Func.LV_ERR, "{0} DuplicateTokenEx error {1}", Func.LogPos("AAMCSLibrary"), Marshal.GetLastWin32Error());
                    return false;
                }

                // 사용자 세션의 대화형 데스크톱에서 실행
                STARTUPINFO si = new STARTUPINFO();
                si.cb = Marshal.SizeOf(si);
                si.lpDesktop = @"winsta0\default";

                if (!CreateProcessAsUser(hPrimaryToken, null, commandLine, ref sa, ref sa, false,
                    NORMAL_PRIORITY_CLASS | CREATE_NEW_CONSOLE, IntPtr.Zero, null, ref si, out procInfo))
                {
                    Func.WriteLog(Func.LV_ERR, "{0} CreateProcessAsUser [{1}] error {2}", Func.LogPos("AAMCSLibrary"), commandLine, Marshal.GetLastWin32Error());
                    return false;
                }

                if (bWait)
                {
                    WaitForSingleObject(procInfo.hProcess, INFINITE);
                }

                CloseHandle(procInfo.hThread);
                CloseHandle(procInfo.hProcess);
                return true;
            }
            finally
            {
                if (hPrimaryToken != IntPtr.Zero) CloseHandle(hPrimaryToken);
                if (hUserToken != IntPtr.Zero) CloseHandle(hUserToken);
            }
        }
    }
}
