/*
 * Runs a one-window example with a details-view list. The window title and the list colour come
 * from a settings object kept in example.xml beside the executable, and the window bounds and
 * column widths are kept in a keep subfolder across runs. The constructor only builds the controls
 * and the three helpers. Saved values are applied on Load and stored again on FormClosing, so
 * restoring happens once the window exists and saving happens before it closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FentaTra.Example
{
    /// <summary>
    /// Its constructor sets the values a new settings file starts with.
    /// </summary>
    public class ExampleSetting
    {
        public string Title { get; set; }
        /// <summary>
        /// Held as SerializableColor rather than Color so it can be written to the settings file;
        /// Value gives the Color back.
        /// </summary>
        public SerializableColor BackColor { get; set; }

        public ExampleSetting()
        {
            this.Title = "FentaTra example";
            this.BackColor = new SerializableColor(Color.LightYellow);
        }
    }

    public class ExampleForm : Form
    {
        #region データメンバ

        private readonly ListView listView;
        private readonly FentaTra<ExampleSetting> settings;
        private readonly FormPositionKeeper formKeeper;
        private readonly ListViewKeeper listViewKeeper;

        #endregion データメンバ

        #region public メソッド

        public ExampleForm()
        {
            string folder = Application.StartupPath;

            // The keepers name their files after the control's Name (a form named MainForm gives
            // MainForm.keep), so this Name and the list's Name must stay the same between runs and
            // differ from each other.
            this.Name = "ExampleForm";
            // Manual placement makes Windows Forms use the Location that the restore sets instead
            // of choosing its own.
            this.StartPosition = FormStartPosition.Manual;
            this.listView = new ListView { Name = "ExampleList", View = View.Details, Dock = DockStyle.Fill };
            this.listView.Columns.Add("Name", 150);
            this.listView.Columns.Add("Value", 100);
            this.Controls.Add(this.listView);

            this.settings = new FentaTra<ExampleSetting>(Path.Combine(folder, "example.xml"));
            // Both keepers share one folder; their files are kept apart only by the differing
            // control names.
            this.formKeeper = new FormPositionKeeper(Path.Combine(folder, "keep"));
            this.listViewKeeper = new ListViewKeeper(Path.Combine(folder, "keep"));

            this.Load += this.onLoad;
            this.FormClosing += this.onFormClosing;
        }

        #endregion public メソッド

        #region イベント処理

        /// <summary>
        /// Runs before the form is first shown, so the restored title, colour, bounds and widths
        /// are in place when it appears.
        /// </summary>
        private void onLoad(object sender, EventArgs e)
        {
            this.Text = this.settings.Data.Title;
            this.listView.BackColor = this.settings.Data.BackColor.Value;
            this.formKeeper.Restore(this);
            this.listViewKeeper.Restore(this.listView);
        }

        /// <summary>
        /// Saves at closing, while the form and list still hold the bounds and widths the user left
        /// them with.
        /// </summary>
        private void onFormClosing(object sender, FormClosingEventArgs e)
        {
            this.formKeeper.Regist(this);
            this.listViewKeeper.Regist(this.listView);
        }

        #endregion イベント処理

        /// <summary>
        /// Windows Forms needs the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }
}
