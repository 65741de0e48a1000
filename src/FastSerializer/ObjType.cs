using System;

namespace FastSerializer
{
	/// <summary>
	/// Indicates the type of a serialized value.
	/// </summary>
	enum ObjType : byte
	{
		/// <summary>
		/// (object)null.
		/// </summary>
		nullType = 0,
		/// <summary>
		/// boolean value.
		/// </summary>
		boolType = 1,
		/// <summary>
		/// unsigned byte.
		/// </summary>
		byteType = 2,
		/// <summary>
		/// unsigned 16-bit value.
		/// </summary>
		uint16Type = 3,
		/// <summary>
		/// unsigned 32-bit value.
		/// </summary>
		uint32Type = 4,
		/// <summary>
		/// unsigned 64-bit value.
		/// </summary>
		uint64Type = 5,
		/// <summary>
		/// 8-bit signed value.
		/// </summary>
		sbyteType = 6,
		/// <summary>
		/// 16-bit signed value.
		/// </summary>
		int16Type = 7,
		/// <summary>
		/// 32-bit signed value.
		/// </summary>
		int32Type = 8,
		/// <summary>
		/// 64-bit signed value.
		/// </summary>
		int64Type = 9,
		/// <summary>
		/// single Unicode character.
		/// </summary>
		charType = 10,
		/// <summary>
		/// string value.
		/// </summary>
		stringType = 11,
		/// <summary>
		/// float value.
		/// </summary>
		singleType = 12,
		/// <summary>
		/// 64-bit float value.
		/// </summary>
		doubleType = 13,
		/// <summary>
		/// decimal value.
		/// </summary>
		decimalType = 14,
		/// <summary>
		/// DateTime value.
		/// </summary>
		dateTimeType = 15,
		/// <summary>
		/// byte array.
		/// </summary>
		byteArrayType = 16,
		/// <summary>
		/// char array.
		/// </summary>
		charArrayType = 17,
		/// <summary>
		/// other type.
		/// </summary>
		otherType = 18,
		/// <summary>
		/// <see cref="DBNull"/> object.
		/// </summary>
		dbNullType = 19,
		/// <summary>
		/// <see cref="System.Guid"/> object.
		/// </summary>
		guidType = 20,
	}
}
