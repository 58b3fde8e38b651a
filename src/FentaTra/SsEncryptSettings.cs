/*
 * Stores settings like FentaTra<T>, but keeps the file encrypted. Write serializes to XML,
 * encrypts the text with Encrypter and writes the Base64 result. Read decrypts the text and
 * deserializes it. The key comes from one static field used in both directions, so a file can be
 * read back only with the same value. XmlString and the hiding ReadAllText return decrypted text.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace FentaTra
{
    public class SsEncryptSettings<T> : FentaTra<T>
        where T : new()
    {
        /// <summary>
        /// Set once when the closed type is first used, and shared by Read, Write and ReadAllText.
        /// </summary>
        private static String SsEncryptKey = getCryptKey();
        private static String getCryptKey()
        {
            return "ENCRYPTION_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// tryDeserialize is a required argument but may be null.
        /// </summary>
        public SsEncryptSettings(String filename, FentaTra<T>.FTryDeserialize tryDeserialize)
            : base( filename, tryDeserialize )
        { }

        public override bool Read()
        {
            bool bRet = false;

            try
            {
                // Unlike the base Read, a missing file returns false and leaves data as it was.
                if (File.Exists(this.FileName) == true)
                {
                    using (StreamReader reader = new StreamReader(this.FileName))
                    {
                        string entext = reader.ReadToEnd();
                        // If the text is not valid encrypted Base64, DecryptString returns it
                        // unchanged, so a plain XML file still deserializes below.
                        string detext = Encrypter.DecryptString(entext, SsEncryptKey);

                        using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(detext)))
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

                            if ( xmlser != null )
                            {
                                try
                                {
                                    this.BeforeRead();

                                    this.data = (T)xmlser.Deserialize(stream);

                                    bRet = true;
                                }
                                catch
                                {
                                    bRet = false;
                                    if ( this.TryDeserialize != null )
                                    {
                                        // The callback receives the stream of decrypted bytes, not
                                        // the file.
                                        bRet = this.TryDeserialize(this, stream);
                                    } 
                                    if (bRet == false)
                                    {
                                        // Rethrows to the outer catch, which records the message
                                        // and returns false.
                                        throw;
                                    }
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

        /// <summary>
        /// Unlike the base Write, this one has no limit on failed attempts.
        /// </summary>
        public override bool Write()
        {
            bool bRet = false;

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

                if ( xmlser != null )
                {
                    this.BeforeWrite();

                    using (MemoryStream ms = new MemoryStream())
                    {
                        xmlser.Serialize(ms, this.data);

                        byte[] arr = ms.ToArray();
                        string text = System.Text.Encoding.UTF8.GetString(arr);

                        // If encryption fails, EncryptString returns the XML unchanged, and that
                        // plain text is what gets written.
                        string entext = Encrypter.EncryptString(text, SsEncryptKey);

                        using (StreamWriter writer = new StreamWriter(this.FileName))
                        {
                            writer.Write(entext);
                            bRet = true;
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

        /// <summary>
        /// Hides the base method: reads the file and returns the decrypted text, or null if the
        /// file cannot be read.
        /// </summary>
        public new static String ReadAllText(string filename)
        {
            string text = null;

            string entext = null;
            try
            {
                entext = FentaTra<T>.ReadAllText(filename);
                if (entext != null)
                {
                    text = Encrypter.DecryptString(entext, SsEncryptKey);
                }
            }
            catch
            {
            }

            return text;
        }

        public override string XmlString()
        {
            return SsEncryptSettings<T>.ReadAllText(this.FileName);
        }
    }
}
