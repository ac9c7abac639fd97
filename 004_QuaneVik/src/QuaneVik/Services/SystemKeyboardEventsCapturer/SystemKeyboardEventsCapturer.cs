using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.ViewModels;
using Win32 = QuaneVik.Services.NativeMethods.NativeMethods;

namespace QuaneVik.Services.SystemKeyboardEventsCapturer
{
    /// <summary>
    /// Low-level keyboard hook that is attached while the screen is shared: keys pressed while the streamer is in front
    /// (system keys included) are sent to the remote machine through <see cref="MainViewModel.HandleKeyboardEvent"/>.
    /// </summary>
    public static class SystemKeyboardEventsCapturer
    {
        private static IntPtr KeyboardHookHandle = IntPtr.Zero;

        // Kept in a field so that the delegate handed to Windows is not garbage collected
        private static readonly Win32.LowLevelKeyboardProc KeyboardHookCallback = KeyboardHookProc;

        public static void InitSystemKeyboardEventsCapturer()
        {
            try
            {
                if (KeyboardHookHandle != IntPtr.Zero)
                {
                    return;
                }

                using (Process CurrentProcess = Process.GetCurrentProcess())
                using (ProcessModule CurrentModule = CurrentProcess.MainModule)
                {
                    KeyboardHookHandle = Win32.SetWindowsHookEx(Win32.WH_KEYBOARD_LL, KeyboardHookCallback, Win32.GetModuleHandle(CurrentModule.ModuleName), 0);
                }
                Logger.Instance?.Info("System keyboard events capturer attached");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        public static void DetachKeyboardHook()
        {
            try
            {
                if (KeyboardHookHandle != IntPtr.Zero)
                {
                    Win32.UnhookWindowsHookEx(KeyboardHookHandle);
                    KeyboardHookHandle = IntPtr.Zero;
                    Logger.Instance?.Info("System keyboard events capturer detached");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private static IntPtr KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                MainViewModel MainViewModel = Application.Current?.MainWindow?.DataContext as MainViewModel;
                if (nCode >= 0 && MainViewModel != null && MainViewModel.ShouldWeProcessKeyboardEvent())
                {
                    Win32.KBDLLHOOKSTRUCT KeyDetails = (Win32.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32.KBDLLHOOKSTRUCT));
                    bool IsKeyUp = (int)wParam == Win32.WM_KEYUP || (int)wParam == Win32.WM_SYSKEYUP;

                    if (MainViewModel.HandleKeyboardEvent(KeyDetails.vkCode, GetUnicode(KeyDetails), (int)Keyboard.Modifiers, CultureInfo.CurrentCulture.Name, IsKeyUp,
                                                          KeyDetails.vkCode == Win32.VK_CAPITAL, Keyboard.IsKeyToggled(Key.CapsLock)).GetAwaiter().GetResult())
                    {
                        // Sent to the remote machine: not passed on to the local system
                        return (IntPtr)1;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
            return Win32.CallNextHookEx(KeyboardHookHandle, nCode, wParam, lParam);
        }

        private static int GetUnicode(Win32.KBDLLHOOKSTRUCT KeyDetails)
        {
            var KeyState = new byte[256];
            var Character = new StringBuilder(2);
            Win32.GetKeyboardState(KeyState);
            IntPtr KeyboardLayout = Win32.GetKeyboardLayout(Win32.GetWindowThreadProcessId(Win32.GetForegroundWindow(), out int _));
            return Win32.ToUnicodeEx((uint)KeyDetails.vkCode, (uint)KeyDetails.scanCode, KeyState, Character, Character.Capacity, 0, KeyboardLayout) > 0 ? Character[0] : 0;
        }
    }
}
