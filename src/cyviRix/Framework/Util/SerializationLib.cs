using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace cyviRix.Framework.Util
{
    public abstract class SerializationLib
    {
        public static object Clone(object obj)
        {
            return Deserialize(Serialize(obj));
        }

        /// <summary>
        /// This method serializes any object to an array of bytes. Make sure the receiving object of type array of bytes is
        /// the same as the object to deserialize into.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// This method deserializes an array of bytes into an object.
        /// A typecast should be done to match the object deserialized with the one to serialize from.
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        public static object Deserialize(byte[] ba)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream(ba))
            {
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// This method stores an serialized object on disk.
        /// Expands environment variables in the native way.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="path"></param>
        public static void SaveToFile(object obj, string path)
        {

            using (FileStream fs = new FileStream(Environment.ExpandEnvironmentVariables(path), FileMode.Create))
            {
                Serialize(fs, obj);
            }
        }

        /// <summary>
        /// This method reads a serialized object from disk.
        /// Expands environment variables in the native way.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static object ReadFromFile(string path)
        {
            using (FileStream fs = new FileStream(Environment.ExpandEnvironmentVariables(path), FileMode.Open))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    return Deserialize(br);
                }
            }
        }

        /// <summary>
        /// This method serializes any class into a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="objectToSend"></param>
        public static void Serialize(Stream stream, Object objectToSend)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(stream, objectToSend);
        }

        /// <summary>
        /// This method deserializes a binary reader to any object type.
        /// Must be typecast
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static object Deserialize(Stream stream)
        {
            BinaryFormatter bf = new BinaryFormatter();
            return bf.Deserialize(stream);
        }

        /// <summary>
        /// This method serializes any class to a binary writer.
        /// </summary>
        /// <param name="binaryWriter"></param>
        /// <param name="objectToSend"></param>
        public static void Serialize(BinaryWriter binaryWriter, Object objectToSend)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(binaryWriter.BaseStream, objectToSend);
        }

        /// <summary>
        /// This method deserializes a binary reader to any object type.
        /// Must be typecast.
        /// </summary>
        /// <param name="binaryReader"></param>
        /// <returns></returns>
        public static object Deserialize(BinaryReader binaryReader)
        {
            BinaryFormatter bf = new BinaryFormatter();
            return bf.Deserialize(binaryReader.BaseStream);
        }
    }
}
