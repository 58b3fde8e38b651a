/*
 * Saves and restores a form's position and size in one XML file per form, named after Form.Name,
 * inside a folder that the constructor creates. Regist writes the form's current bounds through
 * KeeperSettings. Restore reads them back and applies them only if they fit inside the rectangle
 * enclosing all screens. If the folder cannot be created, KeepFolder stays null and both methods
 * do nothing, and they swallow all exceptions.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace FentaTra
{
    public class FormPositionKeeper
    {
        protected String KeepFolder;

        public FormPositionKeeper(string keep_folder)
        {
            try
            {
                if (!Directory.Exists(keep_folder))
                {
                    Directory.CreateDirectory(keep_folder);
                }
                this.KeepFolder = keep_folder;
            }
            catch (Exception)
            {
                this.KeepFolder = null;
            }
        }

        private string getSettingFileName(Form form)
        {
            string filename = null;

            try
            {
                // Forms with the same Name share one file.
                filename = Path.Combine(this.KeepFolder, form.Name + ".keep");
            }
            catch
            {
                filename = null;
            }

            return filename;
        }

        public void Restore(Form form)
        {
            try
            {
                if (this.KeepFolder != null)
                {
                    string filename = this.getSettingFileName(form);

                    if (filename != null && File.Exists(filename) == true)
                    {
                        // Reading Data below loads the file through FentaTra's lazy path; a file
                        // that fails to load yields the defaults, a zero position and size.
                        KeeperSettings keepersettings = new KeeperSettings(filename);

                        SecWindowPosition pos = keepersettings.Data.WindowPosition;
                        Point pos_loc = pos.Position;
                        Size pos_size = pos.Size;

                        if (this.examinePosition(form, ref pos_loc, ref pos_size) == true)
                        {
                            form.Top = pos_loc.Y;
                            form.Left = pos_loc.X;
                            form.Width = pos_size.Width;
                            form.Height = pos_size.Height;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one rectangle around all screens, then accepts the saved bounds only if the
        /// top-left corner lies inside it and the bottom-right corner does not pass its right or
        /// bottom edge.
        /// </summary>
        private bool examinePosition(Form form, ref Point pos, ref Size size)
        {
            bool ret = false;

            try
            {
                // Starting at the origin means X and Y can only move to negative values, and Width
                // and Height hold the largest right and bottom edge coordinates rather than sizes.
                // Example: a 1920x1080 screen at (0,0) and a 1280x1024 screen at (-1280,0) give X
                // -1280, Y 0, Width 1920 and Height 1080.
                Rectangle screensbox = new Rectangle(0, 0, 0, 0);
                foreach (Screen scr in Screen.AllScreens)
                {
                    if (scr.Bounds.Left < screensbox.X)
                    {
                        screensbox.X = scr.Bounds.Left;
                    }
                    if (scr.Bounds.Y < screensbox.Y)
                    {
                        screensbox.Y = scr.Bounds.Y;
                    }
                    int width = scr.Bounds.X + scr.Bounds.Width;
                    if (screensbox.Width < width)
                    {
                        screensbox.Width = width;
                    }
                    int height = scr.Bounds.Y + scr.Bounds.Height;
                    if (screensbox.Height < height)
                    {
                        screensbox.Height = height;
                    }
                }
                ret = true;

                ret &= ((screensbox.Y <= pos.Y) && !(pos.Y > screensbox.Height));
                ret &= ((screensbox.X <= pos.X) && !(pos.X > screensbox.Width));
                // Continuing the example, a window at (-1000,100) sized 800x600 ends at x -200 and
                // y 700, which are within 1920 and 1080, so it is accepted.
                ret &= pos.X + size.Width <= screensbox.Width;
                ret &= pos.Y + size.Height <= screensbox.Height;
            }
            catch
            {
                ret = false;
            }

            return ret;
        }

        public void Regist(Form form)
        {
            try
            {
                if (this.KeepFolder != null)
                {
                    // Reading settings.Data below may first create the file with defaults; Write
                    // then overwrites it with the current bounds.
                    KeeperSettings settings = new KeeperSettings(this.getSettingFileName(form));

                    SecWindowPosition pos = new SecWindowPosition();
                    pos.Position = new Point(form.Left, form.Top);
                    pos.Size = new Size(form.Width, form.Height);

                    settings.Data.WindowPosition = new SecWindowPosition(pos);
                    settings.Write();
                }
            }
            catch (Exception)
            {
            }
        }
    }

    [Serializable]
    public class SecWindowPosition
    {
        public Point Position { get; set; }
        public Size Size { get; set; }

        public SecWindowPosition()
        { }

        public SecWindowPosition(SecWindowPosition src)
        {
            this.Position = new Point(src.Position.X, src.Position.Y);
            this.Size = new Size(src.Size.Width, src.Size.Height);
        }
    }

    [Serializable]
    public class KeeperSetting
    {
        public SecWindowPosition WindowPosition { get; set; }

        /// <summary>
        /// The default is a zero position and a zero size, which is what Restore sees when the file
        /// holds no usable data.
        /// </summary>
        public KeeperSetting()
        {
            this.WindowPosition = new SecWindowPosition();
        }
    }

    public class KeeperSettings : FentaTra<KeeperSetting>
    {
        public KeeperSettings(string filename)
            : base(filename)
        { }
    }
}
