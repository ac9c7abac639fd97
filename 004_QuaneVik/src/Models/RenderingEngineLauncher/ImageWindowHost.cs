/*
 * Embeds the rendering engine's existing top-level window in WPF: when WPF asks this HwndHost to
 * build its window, the code strips the frame styles from the view model's handle, makes it a
 * child of the parent WPF supplies, and returns that handle. The handle must already be non-zero
 * at that moment; otherwise an empty handle is returned and nothing is embedded.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using QuaneVik.Services.NativeMethods;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.RenderingEngineLauncher
{
    public class ImageWindowHost : HwndHost
    {
        private MainViewModel MainViewModel { get; set; }

        public ImageWindowHost(MainViewModel MainViewModel)
        {
            try
            {
                this.MainViewModel = MainViewModel;
            }
            catch (System.Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            try
            {
                // With no engine window yet, a zero handle is handed back to WPF, and the styles
                // and parent are left untouched.
                if (MainViewModel.RenderingEngineHandle == IntPtr.Zero)
                {
                    return new HandleRef(this, IntPtr.Zero);
                }

                Logger.Instance?.Info("RE process obtained");
                uint current_style = NativeMethods.GetWindowLong(MainViewModel.RenderingEngineHandle, NativeMethods.GWL_STYLE);
				
                // Removing the title bar and resizable border lets the window fill the host area
                // without its own chrome.
                current_style &= (~NativeMethods.WS_CAPTION & ~NativeMethods.WS_THICKFRAME);
                current_style |= NativeMethods.WS_CHILD;

                // A window cannot be both a popup and a child, so the popup bit is cleared before
                // reparenting.
                if ((current_style & NativeMethods.WS_POPUP) != 0)
                {
                    current_style &= ~NativeMethods.WS_POPUP;
                }

                NativeMethods.SetWindowLong(MainViewModel.RenderingEngineHandle, NativeMethods.GWL_STYLE, current_style);
				
                // The style change comes first so the window already behaves as a child when it
                // moves under the WPF parent.
                NativeMethods.SetParent(MainViewModel.RenderingEngineHandle, hwndParent.Handle);
                this.InvalidateVisual();
                return new HandleRef(this, MainViewModel.RenderingEngineHandle);
            }
            catch (System.Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return new HandleRef(this, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Destroys the view model's engine handle rather than the hwnd argument WPF passes in.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            try
            {
                NativeMethods.DestroyWindow(MainViewModel.RenderingEngineHandle);
                Logger.Instance?.Info("RE process destroyed");
            }
            catch (System.Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
