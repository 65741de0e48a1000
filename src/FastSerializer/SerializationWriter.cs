using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace FastSerializer
{
	/// <summary>
	/// Writes values into a memory stream, each object tagged by its <see cref="ObjType"/>,
	/// and hands the bytes to a <see cref="SerializationInfo"/>; <see cref="SerializationReader"/> reads them back.
	/// </summary>
	public class SerializationWriter : BinaryWriter
	{
		/// <summary>
		/// The name under which the bytes are stored in a <see cref="SerializationInfo"/>.
		/// </summary>
		internal const string InfoName = "FS:";

		SerializationWriter(Stream stream) : base(stream)
		{
		}

		/// <summary>
		/// Creates a writer on a new memory stream.
		/// </summary>
		public static SerializationWriter GetWriter()
		{
			return new SerializationWriter(new MemoryStream());
		}

		/// <summary>
		/// Stores all bytes written so far in the given <see cref="SerializationInfo"/>.
		/// </summary>
		public void AddToInfo(SerializationInfo info)
		{
			Flush();
			info.AddValue(InfoName, ((MemoryStream)BaseStream).ToArray());
		}

		/// <summary>
		/// Writes a string that may be null: a tag, then the string.
		/// The same bytes as <see cref="WriteObject"/> gives for a string.
		/// </summary>
		public override void Write(string value)
		{
			if (value == null)
			{
				Write((byte)ObjType.nullType);
			}
			else
			{
				Write((byte)ObjType.stringType);
				base.Write(value);
			}
		}

		/// <summary>
		/// Writes any object: a tag, then the value. Types without a tag of their own go through the BinaryFormatter.
		/// </summary>
		public void WriteObject(object obj)
		{
			if (obj == null)
			{
				Write((byte)ObjType.nullType);
				return;
			}
			switch (Type.GetTypeCode(obj.GetType()))
			{
				case TypeCode.DBNull:
					Write((byte)ObjType.dbNullType);
					return;
				case TypeCode.Boolean:
					Write((byte)ObjType.boolType);
					Write((bool)obj);
					return;
				case TypeCode.Byte:
					Write((byte)ObjType.byteType);
					Write((byte)obj);
					return;
				case TypeCode.UInt16:
					Write((byte)ObjType.uint16Type);
					Write((ushort)obj);
					return;
				case TypeCode.UInt32:
					Write((byte)ObjType.uint32Type);
					Write((uint)obj);
					return;
				case TypeCode.UInt64:
					Write((byte)ObjType.uint64Type);
					Write((ulong)obj);
					return;
				case TypeCode.SByte:
					Write((byte)ObjType.sbyteType);
					Write((sbyte)obj);
					return;
				case TypeCode.Int16:
					Write((byte)ObjType.int16Type);
					Write((short)obj);
					return;
				case TypeCode.Int32:
					Write((byte)ObjType.int32Type);
					Write((int)obj);
					return;
				case TypeCode.Int64:
					Write((byte)ObjType.int64Type);
					Write((long)obj);
					return;
				case TypeCode.Char:
					Write((byte)ObjType.charType);
					Write((char)obj);
					return;
				case TypeCode.String:
					Write((string)obj);
					return;
				case TypeCode.Single:
					Write((byte)ObjType.singleType);
					Write((float)obj);
					return;
				case TypeCode.Double:
					Write((byte)ObjType.doubleType);
					Write((double)obj);
					return;
				case TypeCode.Decimal:
					Write((byte)ObjType.decimalType);
					Write((decimal)obj);
					return;
				case TypeCode.DateTime:
					Write((byte)ObjType.dateTimeType);
					Write(((DateTime)obj).ToBinary());
					return;
			}
			if (obj is byte[])
			{
				byte[] bytes = (byte[])obj;
				Write((byte)ObjType.byteArrayType);
				Write(bytes.Length);
				Write(bytes);
			}
			else if (obj is char[])
			{
				char[] chars = (char[])obj;
				Write((byte)ObjType.charArrayType);
				Write(chars.Length);
				Write(chars);
			}
			else if (obj is Guid)
			{
				Write((byte)ObjType.guidType);
				Write(((Guid)obj).ToByteArray());
			}
			else
			{
				using (MemoryStream ms = new MemoryStream())
				{
					new BinaryFormatter().Serialize(ms, obj);
					Write((byte)ObjType.otherType);
					Write((int)ms.Length);
					Write(ms.GetBuffer(), 0, (int)ms.Length);
				}
			}
		}
	}
}
