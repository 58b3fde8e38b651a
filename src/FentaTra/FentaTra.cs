/*
 * Loads and saves a settings object of type T as an XML file, and adds helpers that read single
 * values out of XML by hand. FentaTra<T> follows the same lazy path as the binary settings store.
 * The first get of Data reads the file if it exists, discards data that fails Read or Check,
 * substitutes a new T, and creates the file when it is missing. Read falls back to an optional
 * TryDeserialize callback when XmlSerializer rejects the file, Write stops trying after three
 * failed writes per T, and Replace loads from a byte array without touching disk.
 * SerializableColor lets a Color travel through XML as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Drawing;
using System.ComponentModel;

namespace FentaTra
{
    /// <summary>
    /// Carries a message and a flag for SettingEventHandler and SettingFinishedHandler.
    /// </summary>
    public class SettingEventArgs : EventArgs
    {
        public bool Flag { get; set; }
        public string Message { get; set; }

        public SettingEventArgs()
        {
            this.Flag = false;
            this.Message = null;
        }

        public SettingEventArgs(string msg, bool flag = false)
        {
            this.Flag = flag;
            this.Message = msg;
        }
    }
    public delegate void SettingEventHandler(object sender, SettingEventArgs e);
    public delegate void SettingFinishedHandler(object sender, SettingEventArgs e);

    
    [Serializable]
    public class SerializableColor
    {
        /// <summary>
        /// The Color itself is kept out of the XML; only ColorAsString below is written and read.
        /// </summary>
        [XmlIgnore]
        public Color Value { get; set; }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public SerializableColor()
        {
            this.Value = Color.Black;
        }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public SerializableColor(Color color)
        {
            this.Value = color;
        }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public string ColorAsString
        {
            // Goes through the type converter for Color, so Color.Black becomes "Black", and
            // parsing that text gives Black back.
            get { return ConvertToString<Color>(this.Value); }
            set { this.Value = ConvertFromString<Color>(value); }
        }

        public static string ConvertToString<T>(T value)
        {
            return TypeDescriptor.GetConverter(typeof(T)).ConvertToString(value);
        }

        public static T ConvertFromString<T>(string value)
        {
            // Throws if the text cannot be converted; ParseType catches that and returns default.
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(value);
        }
    }

    public class XmlSettings
    {
        #region XmlLoad 関数群
        
        /// <summary>
        /// Returns the whole file text, or null when the file cannot be read for any reason.
        /// </summary>
        public static string ReadAllText(String filename)
        {
            string text = null;

            try
            {
                text = File.ReadAllText(filename);
            }
            catch
            {
                text = null;
            }

            return text;
        }

        /// <summary>
        /// Reads the text of the first node matching tag under xmlNode and converts it to T, for
        /// enums, bool, int, string, SerializableColor, List&lt;string&gt; and List&lt;int&gt;. A
        /// missing node, any other T or a parse error gives default(T). For lists, key selects the
        /// child nodes to collect, and without key the list is empty.
        /// </summary>
        public static T ParseType<T>(XmlNode xmlNode, string tag, string key = null)
        {
            // Held as Object so each branch can assign its own type; default(T) is boxed, so the
            // final cast also works for value types.
            Object obj = default(T);
            try
            {
                XmlNode node = xmlNode.SelectSingleNode(tag);
                if (node != null)
                {
                    string s = node.InnerText;

                    if ( typeof(T).IsEnum == true )
                    {
                        obj = Enum.Parse(typeof(T), s);
                    }
                    else if (typeof(T).Equals(typeof(Boolean)))
                    {
                        obj = Boolean.Parse(s);
                    }
                    else if (typeof(T).Equals(typeof(int)))
                    {
                        obj = Int32.Parse(s);
                    }
                    else  if (typeof(T).Equals(typeof(string)))
                    {
                        obj = s;
                    }
                    else if (typeof(T).Equals(typeof(SerializableColor)))
                    {
                        obj = new SerializableColor(SerializableColor.ConvertFromString<Color>(s));
                    }
                    else if (typeof(T).Equals(typeof(List<String>)))
                    {
                        List<String> ss = new List<string>();

                        if ( key != null )
                        {
                            foreach ( XmlNode keynode in node.SelectNodes(key))
                            {
                                ss.Add(keynode.InnerText);
                            }
                        }
                        obj = ss;
                    }
                    else if (typeof(T).Equals(typeof(List<int>)))
                    {
                        List<int> ss = new List<int>();

                        if (key != null)
                        {
                            foreach (XmlNode keynode in node.SelectNodes(key))
                            {
                                int ival = 0;
                                // Entries that cannot be parsed still add 0, which keeps
                                // positions: tag "Ids" over <Id>3</Id><Id>x</Id> with key "Id"
                                // gives [3, 0].
                                int.TryParse(keynode.InnerText, out ival);
                                ss.Add(ival);
                            }
                        }
                        obj = ss;
                    }
                }
            }
            catch
            {
                obj = default(T);
            }

            return (T)obj;
        }

        /// <summary>
        /// Works like ParseType, but for a node holding a Fixed child and a Value child, and
        /// returns an SsType&lt;T&gt; carrying both, for enums, bool, int, string and
        /// List&lt;string&gt;. Any other T, a missing tag or Value node, or empty Value text gives
        /// null.
        /// </summary>
        public static SsType<T> ParseSsType<T>(XmlNode xmlNode, string tag, string key = null)
        {
            SsType<T> ssType = null;
            try
            {
                XmlNode node = xmlNode.SelectSingleNode(tag);
                if (node != null)
                {
                    bool bFixed = false;
                    // A missing Fixed child makes this line throw, so the whole result becomes
                    // null through the catch.
                    bool.TryParse(node.SelectSingleNode("Fixed").InnerText, out bFixed);

                    XmlNode valNode = node.SelectSingleNode("Value");
                    if (valNode != null)
                    {
                        string s = valNode.InnerText;

                        if (string.IsNullOrEmpty(s) == false)
                        {
                            if (typeof(T).IsEnum == true)
                            {
                                ssType = new SsType<T>(bFixed, (T)Enum.Parse(typeof(T), s));
                            }
                            else if (typeof(T).Equals(typeof(Boolean)))
                            {
                                // T is known to be bool here, but the compiler still needs the
                                // as-cast to turn SsType<Boolean> into SsType<T>.
                                ssType = new SsType<Boolean>(bFixed, Boolean.Parse(s)) as SsType<T>;
                            }
                            else if (typeof(T).Equals(typeof(int)))
                            {
                                ssType = new SsType<int>(bFixed, Int32.Parse(s)) as SsType<T>;
                            }
                            else if (typeof(T).Equals(typeof(string)))
                            {
                                ssType = new SsType<string>(bFixed, s) as SsType<T>;
                            }
                            else if (typeof(T).Equals(typeof(List<String>)))
                            {
                                List<String> ss = new List<string>();

                                if (key != null)
                                {
                                    foreach (XmlNode keynode in valNode.SelectNodes(key))
                                    {
                                        ss.Add(keynode.InnerText);
                                    }
                                }
                                // Here key is looked up under the Value node, not under the tag
                                // node as in ParseType.
                                ssType = new SsType<List<string>>(bFixed, ss) as SsType<T>;
                            }
                        }
                    }
                }
            }
            catch
            {
                ssType = null;
            }

            return ssType;
        }

        #endregion XmlLoad 関数群
    }

    [Serializable]
    public class FentaTra<T> : XmlSettings
        where T : new()
    {
        public String FileName { get; protected set; }
        public String ErrorMessage { get; protected set; }
        /// <summary>
        /// Backing value; getData treats null as not loaded, so assigning through Data stops any
        /// later read of the file.
        /// </summary>
        protected T data { get; set; }

        public T Data
        {
            get
            {
                return this.getData();
            }
            set
            {
                this.setData(value);
            }
        }

        public FentaTra()
        {
            this.FileName = null;
            this.data = default(T);
        }
        
        /// <summary>
        /// tryDeserialize is kept for Read, which calls it when the XML cannot be read directly; it
        /// may be null.
        /// </summary>
        public FentaTra(String filename, FTryDeserialize tryDeserialize = null)
        {
            this.FileName = filename;
            this.TryDeserialize = tryDeserialize;
        }

        /// <summary>
        /// Only replaces the value in memory; the file stays unchanged until Write.
        /// </summary>
        private void setData(T value)
        {
            try
            {
                this.data = value;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Override to validate freshly read data; returning false makes getData drop it and use a
        /// new T.
        /// </summary>
        public virtual bool Check()
        {
            return true;
        }

        private T getData()
        {
            try
            {
                // Reads only while nothing is held, so the file is loaded at most once unless data
                // becomes null again.
                if (this.data == null && File.Exists(this.FileName))
                {
                    if (this.Read() == false)
                    {
                        this.data = default(T);
                    }
                    else if (this.Check() == false)
                    {
                        this.data = default(T);
                    }
                }
            }
            catch (Exception)
            {
                this.data = default(T);
            }

            try
            {
                if (this.data == null)
                {
                    this.data = new T();
                }

                // A missing file is created here with the current value; on a first run that is
                // the defaults of new T. The failure limit in Write still applies.
                if (File.Exists(FileName) == false)
                {
                    this.Write();
                }
            }
            catch
            {
                this.data = default(T);
            }

            return data;
        }

        protected virtual void BeforeRead()
        { }

        /// <summary>
        /// Changes FileName for this instance before reading, so later Write and XmlString calls
        /// also use the new name.
        /// </summary>
        public bool Read(String filename)
        {
            bool bRet = false;

            try
            {
                this.FileName = filename;
                bRet = this.Read();
            }
            catch
            {
            }

            return bRet;
        }

        public virtual bool Read()
        {
            bool bRet = true;

            try
            {
                // A missing file is not an error here: data becomes a new T and the result stays
                // true.
                if (File.Exists(this.FileName) == false)
                {
                    this.data = new T();
                }
                else
                {
                    XmlSerializer xmlser = null;
                    try
                    {
                        xmlser = new XmlSerializer(typeof(T));
                    }
                    catch
                    {
                        xmlser = null;
                    }

                    if (xmlser != null && File.Exists(this.FileName))
                    {
                        this.BeforeRead();

                        using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read))
                        {
                            try
                            {
                                this.data = (T)xmlser.Deserialize(fs);
                            }
                            catch
                            {
                                bRet = false;
                                if (this.TryDeserialize != null)
                                {
                                    // The callback gets this instance and the file stream. Read
                                    // does not assign data from it and only uses the returned
                                    // flag.
                                    bRet = this.TryDeserialize(this, fs);
                                }
                                if (bRet == false)
                                {
                                    // Thrown into the outer catch, so its message ends up in
                                    // ErrorMessage and Read returns false.
                                    throw new Exception("Cannot deserialize file!");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.Message;
                bRet = false;
            }

            return bRet;
        }

        protected virtual void BeforeWrite()
        { }

        public bool Write(String filename)
        {
            bool bRet = false;

            try
            {
                this.FileName = filename;
                bRet = this.Write();
            }
            catch
            {
            }

            return bRet;
        }

        public virtual bool Write()
        {
            // The counter is static per closed generic type, so every settings object sharing T
            // shares the three-failure limit, including subclasses built on the same T. It is
            // never reset.
            bool bRet = (FentaTra<T>.WriteCounter < FentaTra<T>.MAX_FAILED_WRITE);

            if ( bRet == true )
            {
                try
                {
                    XmlSerializer xmlser = null;
                    try
                    {
                        xmlser = new XmlSerializer(typeof(T));
                    }
                    catch
                    {
                        xmlser = null;
                    }

                    if (xmlser != null)
                    {
                        this.BeforeWrite();
                        using (MemoryStream ms = new MemoryStream())
                        {
                            try
                            {
                                // Serializing into memory first means the file is replaced only
                                // once the whole XML has been produced.
                                xmlser.Serialize(ms, this.data);
                                // A null FileName throws here and counts as a failed write.
                                File.WriteAllBytes(this.FileName, ms.ToArray());
                            }
                            catch (Exception ex)
                            {
                                this.ErrorMessage = ex.Message;
                                bRet = false;
                                WriteCounter++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.ErrorMessage = ex.Message;
                    bRet = false;
                    WriteCounter++;
                }
            }

            return bRet;
        }

        public virtual string XmlString()
        {
            // Returns the raw text of the file, or null if it cannot be read.
            return XmlSettings.ReadAllText(this.FileName);
        }

        private static int WriteCounter = 0;
        private const int MAX_FAILED_WRITE = 3;

        public delegate bool FTryDeserialize(object sender, System.IO.Stream stream);
        protected FTryDeserialize TryDeserialize;

        /// <summary>
        /// Replaces data with XML given as bytes, without reading or writing the file and without
        /// calling Check. On failure the old data stays and ErrorMessage holds the reason.
        /// </summary>
        public virtual bool Replace(byte[] array)
        {
            bool bRet = false;

            using (MemoryStream stream = new MemoryStream(array))
            {
                XmlSerializer xmlser = null;
                try
                {
                    xmlser = new XmlSerializer(typeof(T));
                }
                catch
                {
                    xmlser = null;
                }

                if (xmlser != null)
                {
                    try
                    {
                        this.data = (T)xmlser.Deserialize(stream);

                        bRet = true;
                    }
                    catch (Exception ex)
                    {
                        this.ErrorMessage = ex.Message;
                        bRet = false;
                    }
                }
            }
            return bRet;
        }
    }    
}
