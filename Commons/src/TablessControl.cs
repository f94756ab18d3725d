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

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Mono sends no TCM_ADJUSTRECT and draws the headers, whose strip would push a page's
            // last rows out of sight; at one pixel high they take no room there.
            if (!DesignMode)
            {
                SizeMode = TabSizeMode.Fixed;
                ItemSize = new System.Drawing.Size(0, 1);
            }
        }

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
