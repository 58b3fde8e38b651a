/*
 * Checks that FormPositionKeeper and ListViewKeeper write a control's layout to a file named after
 * the control and later put it back. Each test gets a fresh folder from
 * SettingsFileTests.TempFile, so files saved by other runs cannot affect the result.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FentaTra.Tests
{
    public class KeeperTests
    {
        [Fact]
        public void FormPositionIsKeptAndRestoredOnlyOnScreen()
        {
            // Only the unique folder that TempFile creates is used; the file name x is thrown
            // away.
            string folder = Path.GetDirectoryName(SettingsFileTests.TempFile("x"));
            FormPositionKeeper keeper = new FormPositionKeeper(folder);

            using (Form form = new Form { Name = "MainForm", StartPosition = FormStartPosition.Manual })
            {
                form.SetBounds(10, 20, 300, 200);
                keeper.Regist(form);
                Assert.True(File.Exists(Path.Combine(folder, "MainForm.keep")));

                form.SetBounds(50, 60, 400, 250);
                // The form was moved to 50,60,400,250, so getting 10,20,300,200 back proves the
                // saved bounds were applied.
                keeper.Restore(form);
                Assert.Equal(new System.Drawing.Rectangle(10, 20, 300, 200), form.Bounds);

                // At -5000,-5000 the form is on no screen; the test expects the later Restore to
                // leave the current bounds alone instead of moving the window there.
                form.SetBounds(-5000, -5000, 300, 200);
                keeper.Regist(form);
                form.SetBounds(50, 60, 400, 250);
                keeper.Restore(form);
                Assert.Equal(new System.Drawing.Rectangle(50, 60, 400, 250), form.Bounds);
            }
        }

        [Fact]
        public void ListViewColumnWidthsAreKeptAndRestored()
        {
            string folder = Path.GetDirectoryName(SettingsFileTests.TempFile("x"));
            ListViewKeeper keeper = new ListViewKeeper(folder);

            using (ListView list = new ListView { Name = "Files", View = View.Details })
            {
                list.Columns.Add("A", 120);
                list.Columns.Add("B", 80);
                keeper.Regist(list);
                Assert.True(File.Exists(Path.Combine(folder, "Files.keep")));

                // Both columns are shrunk to 10 so that any width restored from the file is
                // clearly visible.
                list.Columns[0].Width = 10;
                list.Columns[1].Width = 10;
                keeper.Restore(list);
                Assert.Equal(120, list.Columns[0].Width);
                Assert.Equal(80, list.Columns[1].Width);

                // Two widths are saved but only one column is left; Restore must still give the
                // first column its 120 and not fail on the extra width.
                list.Columns.RemoveAt(1);
                list.Columns[0].Width = 10;
                keeper.Restore(list);
                Assert.Equal(120, list.Columns[0].Width);
            }
        }
    }
}
