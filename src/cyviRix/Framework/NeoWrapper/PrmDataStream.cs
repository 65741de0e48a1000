/*
 * Moves an object between two ends as a BinaryFormatter payload held in a MemoryStream, in chunks
 * of a chosen size. PDSUtility.PutObject serializes and pushes chunks through PutData, and
 * GetObject pulls chunks through GetData until none are left.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Neo.Core;
using Neo.Core.Util;

using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.NeoWrapper {
	[Serializable]
	public class PrmDataStream : IPrmDataStream, IDisposable {
		MemoryStream _ms;

		void IDisposable.Dispose() {
			if (_ms != null) {
				_ms.Dispose();
				_ms = null;
			}
		}

		public PrmDataStream() {
			_ms = new MemoryStream();
		}

		public PrmDataStream(object obj) {
			_ms = new MemoryStream();
			BinaryFormatter bf = new BinaryFormatter();
			bf.Serialize(_ms, obj);
			_ms.Seek(0, SeekOrigin.Begin);
		}

		/// <summary>
		/// When the whole stream fits in size it returns the entire buffer regardless of position.
		/// Otherwise it reads up to size bytes from the current position; e.g. 2500 bytes at size
		/// 1000 yield 1000, 1000, then 500 with 0 left.
		/// </summary>
		public byte[] GetData(int size, out int bytesLeftToRead) {
			if (_ms.Length > size) {  // not last packet
				size = (int)Math.Min(_ms.Length - _ms.Position, size);
				byte[] by = new byte[size];
				_ms.Read(by, 0, size);
				bytesLeftToRead = (int)(_ms.Length - _ms.Position);
				return by;
			}
			bytesLeftToRead = 0;
			return _ms.ToArray();
		}

		public void PutData(byte[] by) {
			_ms.Write(by, 0, by.Length);
		}

		public object GetObject() {
			BinaryFormatter bf = new BinaryFormatter();
			_ms.Seek(0, SeekOrigin.Begin);
			return bf.Deserialize(_ms);
		}

		public long Length {
			get {
				// -1 marks a disposed stream.
				if (_ms != null)
					return _ms.Length;
				else
					return -1;
			}
		}
	}

	public static class PDSUtility {
		public static void PutObject(IPrmDataStream pds, object obj, int dataSize) {
			using (MemoryStream ms = new MemoryStream()) {
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, obj);
				ms.Seek(0, SeekOrigin.Begin);
				byte[] by = new byte[dataSize];
				int l = (int)ms.Length;
				while (l > 0) {
					// The last chunk shrinks to the remaining bytes and is trimmed with Take; e.g.
					// 2500 bytes in 1000-byte chunks go out as 1000, 1000 and 500.
					dataSize = (int)Math.Min(dataSize, l);
					l -= ms.Read(by, 0, dataSize);
					pds.PutData(dataSize == by.Length ? by : by.Take(dataSize).ToArray());
				}
			}
		}

		public static object GetObject(IPrmDataStream pds, int dataSize) {
			using (MemoryStream ms = new MemoryStream()) {
				byte[] by;
				// Starts at 1 so the loop runs once; it stops when GetData reports no bytes left.
				int l = 1;
				while (l > 0) {
					by = pds.GetData(dataSize, out l);
					dataSize = (int)Math.Min(dataSize, l);
					ms.Write(by, 0, by.Length);
				}
				BinaryFormatter bf = new BinaryFormatter();
				ms.Seek(0, SeekOrigin.Begin);
				return bf.Deserialize(ms);
			}
		}
	}
}
