using System;
using System.Windows.Forms;

namespace Commons {
    public static class FormUtils {
        /// <summary>
        /// Runs the action on the control's UI thread, waiting for it when called from another
        /// thread.
        /// </summary>
        public static void InvokeIfRequired<T>(this T control, Action<T> action) where T : Control {
            if (control.InvokeRequired) {
                control.Invoke(action, control);
            } else {
                action(control);
            }
        }

        /// <summary>
        /// Brings an open form to the front of all windows and activates it.
        /// </summary>
        public static void PlaceOnTop(this Form form) {
            form.InvokeIfRequired(f => {
                if (f.WindowState == FormWindowState.Minimized) {
                    f.WindowState = FormWindowState.Normal;
                }
                f.TopMost = true;
                f.BringToFront();
                f.Activate();
                f.TopMost = false;
            });
        }
    }
}
