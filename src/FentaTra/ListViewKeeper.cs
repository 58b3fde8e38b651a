/*
 * Saves and restores the column widths of a ListView in one XML file per control, named after its
 * Name, inside a folder that the constructor creates. The widths travel as one comma-separated
 * string. Regist builds it from the columns and writes it, and Restore splits it and applies each
 * value to the column at the same index. A folder that cannot be created leaves KeepFolder null,
 * which turns both methods into no-ops; exceptions are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace FentaTra
{
    public class ListViewKeeper
    {
        protected String KeepFolder;

        public ListViewKeeper(string keep_folder)
        {
            try
            {
                if (!Directory.Exists(keep_folder))
                {
                    Directory.CreateDirectory(keep_folder);
                }
                this.KeepFolder = keep_folder;
            }
            catch ( Exception )
            {
                this.KeepFolder = null;
            }
        }

        private string getSettingFileName(ListView list_view)
        {
            string filename = null;

            try
            {
                filename = Path.Combine(this.KeepFolder, list_view.Name + ".keep");
            }
            catch
            {
                filename = null;
            }

            return filename;
        }

        public void Restore(ListView list_view)
        {
            try
            {
                if (this.KeepFolder != null)
                {
                    string filename = this.getSettingFileName(list_view);

                    if (filename != null && File.Exists(filename) == true)
                    {
                        ListViewKeeperSettings lvkeepersettings = new ListViewKeeperSettings(filename);

                        SecListViewColumnWidth cols = lvkeepersettings.Data.ListViewColumns;
                        // Nothing is applied when no widths were stored, for example in a fresh
                        // default file.
                        if ( (string.IsNullOrEmpty(cols.Widths) == false))
                        {
                            string[] widths_str = cols.Widths.Split(',');

                            for ( int index = 0; index < widths_str.Length; ++index )
                            {
                                string wid = widths_str[index];
                                int width = 0;
                                // An entry that is not numeric leaves width at 0, so that column
                                // is set to zero width.
                                int.TryParse( wid, out width );

                                // Example: stored "120,80,200" on a two-column view sets 120 and
                                // 80 and ignores 200; on a view with more columns, the extra ones
                                // keep their widths.
                                if ( index < list_view.Columns.Count )
                                {
                                    list_view.Columns[index].Width = width;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void Regist(ListView list_view)
        {
            try
            {
                if (this.KeepFolder != null)
                {
                    ListViewKeeperSettings settings = new ListViewKeeperSettings(this.getSettingFileName(list_view));

                    SecListViewColumnWidth cols = new SecListViewColumnWidth();

                    List<string> widths = new List<string>();
                    foreach ( ColumnHeader col in list_view.Columns )
                    {
                        widths.Add(col.Width.ToString());
                    }
                    // Three columns of 120, 80 and 200 give "120,80,200".
                    string widths_str = string.Join(",", widths);

                    // With no columns the string is empty, and neither Data nor the file is
                    // touched.
                    if (string.IsNullOrEmpty(widths_str) == false)
                    {
                        cols.Widths = widths_str;

                        // Reading Data here may first create the file with defaults if it is
                        // missing; Write then saves the widths.
                        settings.Data.ListViewColumns = new SecListViewColumnWidth(cols);

                        settings.Write();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    [Serializable]
    public class SecListViewColumnWidth
    {
        public string Widths { get; set; }

        public SecListViewColumnWidth()
        { }

        public SecListViewColumnWidth(SecListViewColumnWidth src)
        {
            this.Widths = src.Widths;
        }
    }

    [Serializable]
    public class ListViewKeeperSetting
    {
        public SecListViewColumnWidth ListViewColumns { get; set; }

        public ListViewKeeperSetting()
        {
            // Starts with null Widths, which Restore treats as nothing to apply.
            this.ListViewColumns = new SecListViewColumnWidth();
        }
    }

    public class ListViewKeeperSettings : FentaTra<ListViewKeeperSetting>
    {
        public ListViewKeeperSettings(string filename)
            : base(filename)
        { }
    }
}
