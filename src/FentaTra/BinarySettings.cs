/*
 * Keeps one value of T in a file through the binary serializer it inherits, and loads it lazily.
 * Reading Data runs getData, which loads the file while nothing is held yet and drops any load
 * that Read or the overridable Check rejects. It then falls back to a new T and writes that value
 * out if the file does not exist. SetData changes only the in-memory value, and nothing reaches
 * disk until Write is called. BeforeRead and BeforeWrite are hooks that run just before the file
 * is touched.
 */
using System;
using System.IO;

namespace FentaTra
{
    public class BinarySettings<T> : BinarySerializer
        where T : new()
    {
        #region データメンバ

        /// <summary>
        /// Static in a generic class, so the count is shared by every instance with the same T and
        /// is never reset; after three failed writes, Write returns false without trying.
        /// </summary>
        private static int WriteCounter = 0;
        private const int MAX_FAILED_WRITE = 3;

        public String FileName { get; set; }
        protected T data { get; set; }

        public T Data
        {
            get { return this.getData(); }
        }

        #endregion データメンバ

        #region public メソッド

        public BinarySettings()
        {
            this.FileName = null;
            this.ErrorMessage = null;
            this.data = default(T);
        }

        public BinarySettings(String filename)
        {
            this.FileName = filename;
            this.ErrorMessage = null;
            this.data = default(T);
        }

        public void SetData(T value)
        {
            this.setData(value);
        }

        private void setData(T value)
        {
            this.data = value;
        }

        public virtual bool Check()
        {
            return true;
        }

        private T getData()
        {
            try
            {
                // Loading happens only while nothing is held, so once data is set, later gets do
                // not read the file again.
                if (this.data == null && File.Exists(FileName))
                {
                    if (this.Read() == false)
                    {
                        this.data = default(T);
                    }
                    else if (this.Check() == false)
                    {
                        // A rejected load is discarded; the new T made below is then not written,
                        // because the file still exists.
                        this.data = default(T);
                    }
                }
            }
            catch
            {
                this.data = default(T);
            }

            try
            {
                if (this.data == null)
                {
                    this.data = new T();
                }

                if (File.Exists(FileName) == false)
                {
                    this.Write();
                }
            }
            catch
            {
                this.data = default(T);
            }

            return this.data;
        }

        protected virtual void BeforeRead()
        { }

        public virtual bool Read()
        {
            bool bRet = false;

            try
            {
                if (this.FileName != null && File.Exists(this.FileName))
                {
                    this.BeforeRead();

                    try
                    {
                        byte[] arrBinary = System.IO.File.ReadAllBytes(this.FileName);
                        this.data = this.Deserialize<T>(arrBinary);

                        // Deserialize reports failure as default(T), so null here means the bytes
                        // could not be read back.
                        bRet = (this.data != null);
                    }
                    catch ( Exception ex )
                    {
                        this.ErrorMessage = ex.Message;
                    }
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        protected virtual void BeforeWrite()
        { }

        public virtual bool Write()
        {
            bool bRet = (WriteCounter < MAX_FAILED_WRITE);

            try
            {
                // With a null FileName and fewer than three failures so far, the method returns
                // true without writing anything.
                if (bRet && this.FileName != null)
                {
                    this.BeforeWrite();

                    try
                    {
                        byte[] binary = this.Serialize(this.data);
                        // If Serialize failed it returned null, WriteAllBytes then throws, and
                        // that counts as one failed write below.
                        File.WriteAllBytes(this.FileName, binary);
                    }
                    catch (Exception ex)
                    {
                        this.ErrorMessage = ex.Message;
                        bRet = false;
                        WriteCounter++;
                    }
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        #endregion public メソッド
    }
}
