/*
 * Draws a phone entry inside a Label by custom painting. A contact phone is shown as the formatted
 * number, a dash, and then the phone type in a smaller italic font; a bare number is shown
 * formatted on its own. The pieces are drawn one after another, each shifted right by the measured
 * width of the one before. One shared bottom-aligned StringFormat makes pieces of different sizes
 * line up along the bottom edge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Commons
{
  public class ContactPhoneLabel : Label
  {
    private Contact.Phone m_ContactPhone = null;
    private string m_PhoneNumber = null;
    private float m_TypeFontSizeDelta = 2.0f;
    private StringFormat m_StringFormat = null;

    public ContactPhoneLabel()
    {
      // MeasureTrailingSpaces counts the space after the dash, so the type name starts past it
      // instead of touching it.
      m_StringFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);
      m_StringFormat.LineAlignment = StringAlignment.Far;
      m_StringFormat.Alignment = StringAlignment.Near;
    }

    public float TypeFontSizeDelta
    {
      get { return m_TypeFontSizeDelta; }
      set
      {
        m_TypeFontSizeDelta = value;
        Invalidate();
      }
    }

    public void SetContactPhone(Contact contact, int phoneIdx)
    {
      // Clears any bare number; in OnPaint a contact phone is drawn in preference to it anyway.
      m_ContactPhone = contact.Phones[phoneIdx];
      m_PhoneNumber = null;
      Invalidate();
    }
    public void SetContactPhone(Contact.Phone phone)
    {
      m_ContactPhone = phone;
      Invalidate();
    }
    public void SetPhoneNumber(string number)
    {
      m_PhoneNumber = number;
      m_ContactPhone = null;
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      var r = this.ClientRectangle;
      if (m_ContactPhone != null)
      {
        drawString(e.Graphics, Font, ref r, StringUtils.FormatPhone(m_ContactPhone.Number) + " - ");
        // The type font shrinks by the delta but never below 1 point, e.g. size 9 with delta 2
        // gives 7, while size 2 gives 1.
        using (var font = new Font(Font.FontFamily, Math.Max(1, Font.Size - m_TypeFontSizeDelta), FontStyle.Italic))
          drawString(e.Graphics, font, ref r, m_ContactPhone.TypeName, false);
      }
      else if (!string.IsNullOrWhiteSpace(m_PhoneNumber))
        drawString(e.Graphics, this.Font, ref r, StringUtils.FormatPhone(m_PhoneNumber), false);
    }
    private int measureString(Graphics grp, Font font, Rectangle bounds, string text)
    {
      var ranges = new CharacterRange[] { new CharacterRange(0, text.Length) };
      m_StringFormat.SetMeasurableCharacterRanges(ranges);
      var regions = grp.MeasureCharacterRanges(text, font, bounds, m_StringFormat);
      var rect = regions[0].GetBounds(grp);
      regions[0].Dispose();
      // The width is rounded to the nearest pixel, e.g. 42.5 becomes 43.
      return (int)(rect.Width + 0.5f);
    }
    private void drawString(Graphics grp, Font font, ref Rectangle bounds, string text, bool measure = true)
    {
      grp.DrawString(text, font, Brushes.Black, bounds, m_StringFormat);
      if (measure)
        bounds.X += measureString(grp, font, bounds, text);
    }
  }
}
