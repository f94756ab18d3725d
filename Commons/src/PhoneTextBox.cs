/*
 * A text box that, when read-only, draws a phone entry over its own client area after every normal
 * paint. It shows either a contact's name, formatted number and phone type in shrinking fonts, or
 * just a formatted number. SetContactPhone and SetPhone store the value in fields and invalidate
 * the control. WndProc then lets the base control paint, draws on the window device context, and
 * passes a shared pen position through drawString so the pieces sit side by side on one baseline.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

using log4net;

namespace Commons
{
    public class PhoneTextBox : TextBox
    {
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern IntPtr GetWindowDC(IntPtr hwnd);

        [DllImport("user32")]
        private static extern IntPtr ReleaseDC(IntPtr hwnd, IntPtr hdc);

        /// <summary>
        /// Shared by drawing and measuring so that measured widths match the drawn text, including
        /// trailing spaces such as those in ", ".
        /// </summary>
        StringFormat m_StringFormat = null;

        bool m_ReadOnly = false;
        Contact m_Contact = null;
        int m_ContactPhoneIdx = -1;
        string m_PhoneNumber = null;

        ILog m_Logger = LogManager.GetLogger(typeof(PhoneTextBox));

        public PhoneTextBox()
        {
            // needed to fully measure trailing spaces
            m_StringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
            m_StringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        }

        /// <summary>
        /// Only switches the custom painting on or off; the base text box's own ReadOnly is not set
        /// here.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_ReadOnly;
            }

            set
            {
                if (m_ReadOnly != value)
                {
                    m_ReadOnly = value;
                    Invalidate(true);       // redraw client area
                }
            }
        }

        public Contact Contact { get { return m_Contact; } }
        public int ContactPhoneIdx { get { return m_ContactPhoneIdx; } }

        /// <summary>
        /// phoneIdx must index contact.Phones, because painting reads that entry again. A null
        /// contact keeps the previous m_PhoneNumber, so the bare-number branch then draws it.
        /// </summary>
        public void SetContactPhone(Contact contact, int phoneIdx)
        {
            m_Contact = contact;
            m_ContactPhoneIdx = phoneIdx;

            if (contact != null)
            {
                m_PhoneNumber = StringUtils.FormatPhone(contact.Phones[phoneIdx].Number);
            }

            Invalidate();
        }

        public void SetPhone(string number)
        {
            m_PhoneNumber = StringUtils.FormatPhone(number);
            m_Contact = null;
            m_ContactPhoneIdx = -1;

            Invalidate();
        }

        protected override void WndProc(ref Message m)
        {
            const Int32 WM_PAINT = 0xF;

            base.WndProc(ref m);

            // Runs after the base paint so the custom drawing covers the text box's own text.
            if (m.Msg == WM_PAINT && m_ReadOnly)
            {
                IntPtr hDC = GetWindowDC(Handle);
                Rectangle rc;

                using (Graphics grp = Graphics.FromHdc(hDC))
                {
                    rc = new Rectangle(ClientRectangle.Location, ClientRectangle.Size);
                    grp.FillRectangle(Brushes.White, rc);

                    // ptDraw is a baseline 5 pixels above the bottom; drawString turns it into a
                    // top edge by subtracting the font ascent.
                    Point ptDraw = new Point(rc.Left, rc.Bottom - 5);

                    if (m_Contact != null)
                    {
                        drawString(grp, Font, ref ptDraw, ref rc, m_Contact.Name + ", ");

                        // The number and type use fonts smaller by 1.2 and 2.1 size units than the
                        // control font.
                        using (Font font = new Font(Font.FontFamily, Font.Size - 1.2f))
                        {
                            drawString(grp, font, ref ptDraw, ref rc, m_PhoneNumber + " - ");
                        }

                        using (Font font = new Font(Font.FontFamily, Font.Size - 2.1f, FontStyle.Italic))
                        {
                            // The last piece is not measured because nothing is drawn after it.
                            drawString(grp, font, ref ptDraw, ref rc, m_Contact.Phones[m_ContactPhoneIdx].TypeName, false);
                        }
                    }

                    else if (!string.IsNullOrWhiteSpace(m_PhoneNumber))
                    {
                        drawString(grp, Font, ref ptDraw, ref rc, m_PhoneNumber, false);
                    }
                }

                // Released only after the Graphics built on this DC has been disposed.
                ReleaseDC(Handle, hDC);
            }
        }

        private int measureString(Graphics grp, Font font, Rectangle bounds, string text)
        {
            CharacterRange[] stringRanges = new CharacterRange[]{ new CharacterRange (0, text.Length) };
            m_StringFormat.SetMeasurableCharacterRanges (stringRanges);
            Region[] stringRegions = grp.MeasureCharacterRanges (text, font, bounds, m_StringFormat);
            RectangleF measuredWidth = stringRegions [0].GetBounds (grp);
            stringRegions [0].Dispose ();

            // A width of 37.5 becomes 38 and 37.4 becomes 37.
            return (int)(measuredWidth.Width + 0.5f);      // round to nearest
        }

        private void drawString(Graphics grp, Font font, ref Point pt, ref Rectangle bounds, string text, bool measure=true) 
        {
            // Empty text draws nothing and leaves pt unchanged.
            if (text.Length > 0)
            {
                // Ascent in points is the size scaled by cell ascent over em height. For example,
                // 12 × 1854 / 2048 ≈ 10.86 points, which at 96 DPI is ≈ 14.48 pixels, so the
                // text's top is drawn 14 pixels above pt.Y.
                float ascentPoints = font.SizeInPoints * font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetEmHeight(font.Style);
                float ascentPixels = (grp.DpiY * ascentPoints) / 72.0f;

                grp.DrawString(text, font, Brushes.Black, new PointF(pt.X, pt.Y - (int)(ascentPixels + 0.5f)), m_StringFormat);

                if (measure)
                {
                    pt.X += measureString(grp, font, bounds, text);
                }
            }
        }
    }
}
