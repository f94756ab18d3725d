using System;
using System.Windows.Forms;

namespace Commons
{
    /// <summary>
    /// A TabControl whose tab headers are hidden at run time but still shown in the designer, so
    /// pages can only be switched from code.
    /// </summary>
    internal class TablessControl : TabControl
    {
        private const int TCM_ADJUSTRECT = 0x1328;

        protected override void WndProc(ref Message m)
        {
            // hide the tab headers at run time
            if (m.Msg == TCM_ADJUSTRECT && !DesignMode)
            {
                // The message is answered here without base handling, so the page area is not
                // shrunk for the headers.
                m.Result = (IntPtr)1;
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}
