using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows.Forms;
using Commons;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Windows API stand-in (stubs/win32): the named-pipe search and the painted face of the
    /// number field.
    /// </summary>
    public class Win32Tests
    {
        [Fact]
        public void RegisteredIpcChannelIsFoundByItsPortNameUntilItIsGone()
        {
            var channel = new IpcServerChannel(new Hashtable { { "portName", "dorvilor-test:4242" }, { "name", "dorvilor-test" } }, null);
            ChannelServices.RegisterChannel(channel, false);
            try
            {
                // The name is registered in lower case, so this lookup passes only if port names
                // are matched case-insensitively.
                Assert.True(SystemUtils.RemoteServiceExists("Dorvilor-Test:4242"));
            }
            finally
            {
                ChannelServices.UnregisterChannel(channel);
            }
            // After unregistering, the same name must no longer be found; the lookup must not
            // cache a hit.
            Assert.False(SystemUtils.RemoteServiceExists("dorvilor-test:4242"));
        }

        [Fact]
        public void ReadOnlyNumberFieldPaintsTheContactNameNumberAndType()
        {
            var contact = new Contact { EntryId = "c1", Name = "Jane Sample", Phones = { new Contact.Phone("5555550181", Contact.Phone.PhoneType.MOBILE) } };
            int contactWidth = paintedWidth(combo => combo.SetContactPhone(contact, 0));
            int numberWidth = paintedWidth(combo => combo.SetPhoneNumber("5555550181"));
            Assert.True(numberWidth > 20, "the number is painted");
            // Name and type stand on both sides of the number.
            Assert.True(contactWidth > numberWidth + 40, contactWidth + " <= " + numberWidth + " + 40");
        }

        /// <summary>
        /// How far to the right the read-only field is painted, in pixels of dark ink.
        /// </summary>
        private static int paintedWidth(Action<ContactsCombo> set)
        {
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(420, 60) })
            {
                var combo = new ContactsCombo { Location = new Point(10, 10), Width = 400 };
                form.Controls.Add(combo);
                combo.DropDownOnly = true;
                form.Show();
                set(combo);
                // Pumps messages for about a second so the field has painted before the screen is
                // copied.
                for (int i = 0; i < 20; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
                // CopyFromScreen reads what is on screen, so the form must be shown at a fixed
                // place and not covered.
                var origin = combo.PointToScreen(Point.Empty);
                using (var shot = new Bitmap(combo.Width, combo.Height))
                {
                    using (var g = Graphics.FromImage(shot))
                        g.CopyFromScreen(origin, Point.Empty, shot.Size);
                    int right = 0;
                    // The scan skips 3 px on the left, 4 px at top and bottom, and the rightmost
                    // 70 px. Pixels with brightness under 0.4 count as ink. The result is 0 when
                    // no ink is found.
                    for (int x = 3; x < shot.Width - 70; x++)
                        for (int y = 4; y < shot.Height - 4; y++)
                            if (shot.GetPixel(x, y).GetBrightness() < 0.4f)
                                right = x;
                    return right;
                }
            }
        }
    }
}
