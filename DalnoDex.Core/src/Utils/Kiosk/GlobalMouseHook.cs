/*
 * Installs a system-wide low-level mouse hook that, while IsHooking is set, swallows right-button
 * press and release events and passes every other mouse event on. Create builds the Current
 * instance with the hook installed but inactive. StartHooking and StopHooking only flip IsHooking,
 * which CallNextHook reads on each event. The finalizer frees the delegate handle and removes the
 * hook.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DalnoDex.Core.Utils.Kiosk
{
    public class GlobalMouseHook
    {
        private delegate int MouseHookDelegate(int code, IntPtr wParam, ref MSLLHOOKSTRUCT lParam);

        private GCHandle hookDelegate;
        public const int WH_MOUSE_LL = 14;

        // Structure contain information about low-level mouse input event
        // https://msdn.microsoft.com/en-us/library/windows/desktop/ms644970(v=vs.85).aspx
        [StructLayout(LayoutKind.Sequential)]
        public struct MSLLHOOKSTRUCT
        {
            /// <summary>
            /// The field order must follow the native layout because the struct is passed by
            /// reference from native code; reordering the fields would shift every value read from
            /// it.
            /// </summary>
            public POINT pt;
            public int mouseData;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        // System level structure define x and y coordinates of cursor relative to screen
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int hookType, MouseHookDelegate hookDelegate, IntPtr hInstance, uint threadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int CallNextHookEx(IntPtr hook, int code, IntPtr wParam, ref MSLLHOOKSTRUCT lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hook);

        private IntPtr hHook;

        public static void Create(Type type, string appName)
        {
            // The hook is live but inactive after this, so right clicks pass until StartHooking is
            // called.
            Current = new GlobalMouseHook(type.Assembly.GetModules().First(),appName);
            Current.StopHooking();
        }

        public static GlobalMouseHook Current { get; set; }


        public GlobalMouseHook(Module m, string appName)
        {
            var hook = new MouseHookDelegate(CallNextHook);
            // The handle keeps the delegate alive for as long as the native hook may call it.
            hookDelegate = GCHandle.Alloc(hook);

            IntPtr hInstance = Marshal.GetHINSTANCE(m);
            // Thread id 0 makes the hook global. On failure the Win32 error is thrown and no
            // instance is returned.
            hHook = SetWindowsHookEx(WH_MOUSE_LL, hook, hInstance, 0);
            if (hHook == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            IsHooking = true;
        }

        ~GlobalMouseHook()
        {
            if (hookDelegate.IsAllocated)
            {
                hookDelegate.Free();
                UnhookWindowsHookEx(hHook);
                hHook = IntPtr.Zero;
            }
        }

        private int CallNextHook(int code, IntPtr wParam, ref MSLLHOOKSTRUCT lParam)
        {
            // While inactive, every event passes on unchanged, whatever its code.
            if (!IsHooking)
            {
                return CallNextHookEx(hHook, code, wParam, ref lParam);
            }

            if (code >= 0)
            {
                Int32 wNum = wParam.ToInt32();
                // Example: wParam 0x0204 returns 1 and the right click reaches no window, while a
                // left-button message falls through to CallNextHookEx.
                switch (wNum)
                {
                    case 0x0204:    //wm_RbuttonDown
                    case 0x0205:    //wm_RbuttonUp
                        return 1;
                    default:
                        break;
                }
            }
            return CallNextHookEx(hHook, code, wParam, ref lParam);
        }

        public void StartHooking()
        {
            IsHooking = true;
        }

        public bool IsHooking { get; set; }

        public void StopHooking()
        {
            IsHooking = false;
        }
    }
}
