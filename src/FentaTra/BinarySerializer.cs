/*
 * Turns objects into byte arrays and back with one shared BinaryFormatter, without letting a
 * formatter error escape. A failure returns null or default(T) and leaves the exception text in
 * ErrorMessage, which the binary settings store reads after each call.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace FentaTra
{
    public class BinarySerializer
    {
        public string ErrorMessage { get; protected set; }

        private static readonly BinaryFormatter Formatter = new BinaryFormatter();

        public byte[] Serialize(object toSerialize)
        {
            byte[] serialized = null;

            using (MemoryStream stream = new MemoryStream())
            {
                try
                {
                    Formatter.Serialize(stream, toSerialize);
                    serialized = stream.ToArray();
                }
                catch (Exception ex)
                {
                    // Only failures write ErrorMessage, so a later successful call leaves the
                    // earlier text in place.
                    ErrorMessage = ex.Message;
                }
            }

            return serialized;
        }

        public T Deserialize<T>(byte[] serialized)
        {
            T obj = default(T);

            using (MemoryStream stream = new MemoryStream(serialized))
            {
                try
                {
                    // A payload of another type fails this cast, is caught below, and gives
                    // default(T).
                    obj = (T)Formatter.Deserialize(stream);
                }
                catch (Exception ex)
                {
                    obj = default(T);
                    ErrorMessage = ex.Message;
                }
            }

            return obj;
        }
    }
}
