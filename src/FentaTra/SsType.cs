/*
 * Wraps a value with a Fixed flag; ParseSsType builds these from a node's Fixed and Value
 * children. The copy constructors accept a null source and then leave Fixed false and Value at its
 * default.
 */
using System;

namespace FentaTra
{
    [Serializable]
    public class SsTypeBase
    {
        public bool Fixed { get; set; }

        public SsTypeBase()
        {
        }

        public SsTypeBase(bool _fixed)
        {
            this.Fixed = _fixed;
        }

        public SsTypeBase(SsTypeBase src)
        {
            if (src != null)
            {
                this.Fixed = src.Fixed;
            }
        }
    }

    [Serializable]
    public class SsType<T> : SsTypeBase
    {
        public T Value { get; set;}

        public SsType()
        {
        }

        /// <summary>
        /// This constructor leaves Fixed false.
        /// </summary>
        public SsType(T value)
        {
            this.Value = value;
        }

        public SsType(bool _fixed, T value)
            : base( _fixed  )
        {
            this.Value = value;
        }

        public SsType(SsType<T> src)
            :base( src )
        {
            if (src != null)
            {
                this.Value = src.Value;
            }
        }
    }
}
