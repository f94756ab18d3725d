/*
 * Draws grid cells whose value is a contact list item: either a formatted phone number alone, or a
 * contact name followed by a smaller phone number and an italic phone type. The base paint draws
 * the cell with empty text, and then the text pieces are drawn left to right. Each drawString
 * moves the shared bounds rectangle right by the measured width of the piece it drew.
 * drawFilteredString splits a string into a prefix, a bold match and a suffix. For phone numbers,
 * the match start and length are first moved from trimmed-digit positions to positions in the
 * formatted string.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Commons
{
    public class DataGridViewContactColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewContactColumn()
        {
            // Every cell in the column is cloned from this template, so all of them paint through
            // DataGridViewContactCell.
            this.CellTemplate = new DataGridViewContactCell();
        }
    }

    class DataGridViewContactCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// Used by both drawString and measureString, so measured widths match drawn widths;
        /// MeasureTrailingSpaces keeps the trailing space of pieces like "Name, " in the width, so
        /// the next piece does not overlap it.
        /// </summary>
        StringFormat m_StringFormat = null;

        public DataGridViewContactCell()
        {
            this.ValueType = typeof(ContactsPopUpForm.ListItem);
            m_StringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
            m_StringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // Passing empty value and formatted value lets the base class paint background,
            // selection and borders without text, since this method draws the text itself.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, "", "", errorText, cellStyle, advancedBorderStyle, paintParts);

            // A null value leaves only the base-painted cell.
            if (value == null) return;

            Rectangle bounds = new Rectangle(cellBounds.Location, cellBounds.Size);

            // drawString puts each piece's baseline at bounds.Bottom, so this lifts the text
            // baseline 7 pixels above the cell's bottom edge.
            bounds.Offset(0, -7);

            var item = (ContactsPopUpForm.ListItem)value;

            if (item.GetContact() == null)
            {
                // A negative number index means the match is not in the number, so the number is
                // drawn without bold.
                if (item.GetNumberIdx() < 0)
                {
                    drawString(graphics, cellStyle.Font, ref bounds, StringUtils.FormatPhone(item.GetPhoneNumber()));
                }
                else
                {
                    // The match position counts trimmed digits, so the number is trimmed before
                    // formatting to map that position.
                    string tnum = StringUtils.TrimPhone(item.GetPhoneNumber());
                    string fnum = StringUtils.FormatPhone(tnum);

                    int nidx = item.GetNumberIdx();
                    int patlen = item.GetPatternLen();

                    // Moves the match from trimmed-digit positions to formatted positions. The
                    // leading 1 of an 11-digit number is dropped first, so the thresholds count
                    // the ten digits that FormatPhone lays out. The start shifts past the
                    // separators before it, and the length grows by the separators inside it.
                    // With nidx 1 and patlen 4 in an 11-digit number, nidx becomes 2 and patlen 6.
                    if (tnum.Length == 11 && tnum[0] == '1') nidx--;

                    // The copies keep the starting values, so each threshold test below uses the
                    // original start and length while nidx and patlen change.
                    int _nidx = nidx;
                    int _patlen = patlen;

                    if (fnum.StartsWith("1("))
                    {
                        nidx += 2;
                        // Tracing _nidx 4 and _patlen 3: nidx gains 2 and then 2 more to reach 8;
                        // 4 is not above 5, but 4 + 3 is above 6, so patlen becomes 4.
                        if (_nidx > 2)
                        {
                            nidx += 2;
                            if (_nidx > 5)
                                nidx += 1;
                            else if (_nidx + _patlen > 6)
                                patlen += 1;
                        }
                        else if (_nidx + _patlen > 3)
                        {
                            patlen += 2;
                            if (_nidx + _patlen > 6)
                                patlen += 1;
                        }
                    }

                    drawFilteredString(graphics, cellStyle.Font, ref bounds, fnum, nidx, patlen);
                }
            }
            else
            {
                int patlen = item.GetPatternLen();
                int nidx = item.GetNumberIdx();

                // The same pattern length is used for the name match and for the number match.
                drawFilteredString(graphics, cellStyle.Font, ref bounds, item.GetContact().Name + ", ", item.GetNameIdx(), patlen);

                if (nidx >= 0)
                {
                    // Same position mapping as in the branch without a contact.
                    string tnum = StringUtils.TrimPhone(item.GetPhoneNumber());
                    string fnum = StringUtils.FormatPhone(tnum);

                    if (tnum.Length == 11 && tnum[0] == '1') nidx--;

                    int _nidx = nidx;
                    int _patlen = patlen;

                    if (fnum.StartsWith("1("))
                    {
                        nidx += 2;
                        if (_nidx > 2)
                        {
                            nidx += 2;
                            if (_nidx > 5)
                                nidx += 1;
                            else if (_nidx + _patlen > 6)
                                patlen += 1;
                        }
                        else if (_nidx + _patlen > 3)
                        {
                            patlen += 2;
                            if (_nidx + _patlen > 6)
                                patlen += 1;
                        }
                    }
                    // The number is drawn one point smaller than the cell font, and each temporary
                    // font is disposed after its piece is drawn.
                    using (Font font = new Font(cellStyle.Font.FontFamily, cellStyle.Font.Size - 1f))
                        drawFilteredString(graphics, font, ref bounds, fnum + " - ", nidx, patlen);

                }
                else
                {
                    using (Font font = new Font(cellStyle.Font.FontFamily, cellStyle.Font.Size - 1f))
                        drawString(graphics, font, ref bounds, StringUtils.FormatPhone(item.GetPhoneNumber()) + " - ");
                }

                // Passing false skips measuring because the type name is the last piece, so bounds
                // need not move on.
                using (Font smallFont = new Font(cellStyle.Font.FontFamily, cellStyle.Font.Size - 2f, FontStyle.Italic))
                    drawString(graphics, smallFont, ref bounds, item.GetContact().Phones[item.GetContactPhoneIdx()].TypeName, false);

            }

        }

        /// <summary>
        /// Gets the width in whole pixels, rounded, by measuring one character range that covers
        /// the whole string with the shared format; the region is disposed once its bounds are
        /// read.
        /// </summary>
        private int measureString(Graphics grp, Font font, Rectangle bounds, string text)
        {
            CharacterRange[] ranges = new CharacterRange[] { new CharacterRange(0, text.Length) };
            m_StringFormat.SetMeasurableCharacterRanges(ranges);
            Region[] regions = grp.MeasureCharacterRanges(text, font, bounds, m_StringFormat);

            RectangleF rect = regions[0].GetBounds(grp);
            regions[0].Dispose();
            return (int)(rect.Width + 0.5f);
        }

        private void drawString(Graphics grp, Font font, ref Rectangle bounds, string text, bool measure = true)
        {
            // Empty text draws nothing and leaves bounds where they were.
            if (text.Length > 0)
            {
                // Font size times cell ascent over em height gives the ascent in points, and
                // DpiY/72 turns it into pixels. For example, 9 points with em 2048 and ascent 1854
                // gives about 8.15 points, or 11 pixels at 96 dpi. Pieces in different fonts
                // therefore share one baseline.
                float ascentPoints = font.SizeInPoints / font.FontFamily.GetEmHeight(font.Style) * font.FontFamily.GetCellAscent(font.Style);
                float ascentPix = (grp.DpiY / 72) * ascentPoints;

                grp.DrawString(text, font, Brushes.Black, new Point(bounds.Left, bounds.Bottom - (int)(ascentPix + 0.5f)), m_StringFormat);
                if (measure)
                    bounds.X += measureString(grp, font, bounds, text);
            }

        }

        private void drawFilteredString(Graphics grp, Font font, ref Rectangle bounds, string text, int patternIdx, int patternLen)
        {
            // -1 means no match, so the whole string is drawn in the given font.
            if (patternIdx == -1)
            {
                drawString(grp, font, ref bounds, text);
            }
            else
            {
                if (patternIdx > 0)
                    drawString(grp, font, ref bounds, text.Substring(0, patternIdx));

                // For "Smith, " with index 0 and length 2, "Sm" is drawn bold and then "ith, ";
                // each piece moves bounds right, so the pieces sit side by side.
                using (Font boldFont = new Font(font, FontStyle.Bold))
                    drawString(grp, boldFont, ref bounds, text.Substring(patternIdx, patternLen));

                drawString(grp, font, ref bounds, text.Substring(patternIdx + patternLen));
            }
        }
    }
}
