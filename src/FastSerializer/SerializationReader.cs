using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace FastSerializer
{
	/// <summary>
	/// Reads back what a <see cref="SerializationWriter"/> stored in a <see cref="SerializationInfo"/>.
	/// </summary>
	public class SerializationReader : BinaryReader
	{
		SerializationReader(Stream stream) : base(stream)
		{
		}

		/// <summary>
		/// Creates a reader on the bytes that <see cref="SerializationWriter.AddToInfo"/> stored.
		/// </summary>
		public static SerializationReader GetReader(SerializationInfo info)
		{
			byte[] bytes = (byte[])info.GetValue(SerializationWriter.InfoName, typeof(byte[]));
			return new SerializationReader(new MemoryStream(bytes, false));
		}

		/// <summary>
		/// Reads a string written by <see cref="SerializationWriter.Write(string)"/> or
		/// by <see cref="SerializationWriter.WriteObject"/>; null stays null.
		/// </summary>
		public override string ReadString()
		{
			return (string)ReadObject();
		}

		/// <summary>
		/// Reads an object written by <see cref="SerializationWriter.WriteObject"/>.
		/// </summary>
		public object ReadObject()
		{
			ObjType type = (ObjType)ReadByte();
			switch (type)
			{
				case ObjType.nullType:
					return null;
				case ObjType.dbNullType:
					return DBNull.Value;
				case ObjType.boolType:
					return ReadBoolean();
				case ObjType.byteType:
					return ReadByte();
				case ObjType.uint16Type:
					return ReadUInt16();
				case ObjType.uint32Type:
					return ReadUInt32();
				case ObjType.uint64Type:
					return ReadUInt64();
				case ObjType.sbyteType:
					return ReadSByte();
				case ObjType.int16Type:
					return ReadInt16();
				case ObjType.int32Type:
					return ReadInt32();
				case ObjType.int64Type:
					return ReadInt64();
				case ObjType.charType:
					return ReadChar();
				case ObjType.stringType:
					return base.ReadString();
				case ObjType.singleType:
					return ReadSingle();
				case ObjType.doubleType:
					return ReadDouble();
				case ObjType.decimalType:
					return ReadDecimal();
				case ObjType.dateTimeType:
					return DateTime.FromBinary(ReadInt64());
				case ObjType.byteArrayType:
					return ReadBytes(ReadInt32());
				case ObjType.charArrayType:
					return ReadChars(ReadInt32());
				case ObjType.guidType:
					return new Guid(ReadBytes(16));
				case ObjType.otherType:
					using (MemoryStream ms = new MemoryStream(ReadBytes(ReadInt32()), false))
					{
						return new BinaryFormatter().Deserialize(ms);
					}
			}
			throw new SerializationException("Unknown type tag " + ((byte)type).ToString() + " in the stream.");
		}
	}
}
