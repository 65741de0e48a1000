using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Util {
	[Serializable]
	public class NameObjectCollection:NameObjectCollectionBase {
		private DictionaryEntry entries;

		/// <summary>
		/// Initializes a new instance of the NameObjectCollection class.
		/// </summary>
		public NameObjectCollection():base() {}

		/// <summary>
		/// Initializes a new instance of the NameObjectCollection class with a specific dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary to use for the collection.</param>
		/// <param name="bReadOnly">true to specify that the NameObjectCollection is read-only; otherwise, false.</param>
		public NameObjectCollection(IDictionary dictionary, bool bReadOnly):base() {
			foreach(DictionaryEntry dict in dictionary) {
				base.BaseAdd((string)dict.Key, dict.Value);
			}
			IsReadOnly=bReadOnly;
		}

		/// <summary>
		/// Gets the entry in the NameObjectCollection at a specific index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get.</param>
		/// <returns>A DictionaryEntry that contains the key/value pair at the specified index.</returns>
		public DictionaryEntry this[int index]
		{
			get
			{
				entries.Key=base.BaseGetKey(index);
				entries.Value=base.BaseGet(index);
				return entries;
			}
		}

		/// <summary>
		/// Gets or sets the value associated with a specific name in the NameObjectCollection.
		/// </summary>
		/// <param name="key">The string name of the key to get or set.</param>
		/// <value>The value for the specified key.</value>
		/// <returns>The value for the specified key.</returns>
		public object this[string key]
		{
			get
			{
				return base.BaseGet(key);
			}
			set
			{
				base.BaseSet(key, value);
			}
		}

		/// <summary>
		/// Gets an array that contains all the keys in the collection.
		/// </summary>
		/// <returns>An array that contains all the keys in the collection.</returns>
		public string[] AllKeys
		{
			get
			{
				return (string[])base.BaseGetAllKeys();
			}
		}

		/// <summary>
		/// Gets an array that contains all the values in the collection.
		/// </summary>
		/// <returns>An array that contains all the values in the collection.</returns>
		/// <internalonly/>
		public Array AllValues
		{
			get
			{
				return (Array)base.BaseGetAllValues();
			}
		}

		/// <summary>
		/// Gets an array of String objects that contains all the values or value list in the collection.
		/// </summary>
		/// <returns>An array of String objects that contains all the values or value list in the collection.</returns>
		public string[] AllStringValues
		{
			get
			{
				return (string [])base.BaseGetAllValues(Type.GetType("System.String"));
			}
		}

		/// <summary>
		/// Gets a value indicating whether the NameObjectCollection contains keys that are not null.
		/// </summary>
		public bool HasKeys
		{
			get
			{
				return base.BaseHasKeys();
			}
		}

		/// <summary>
		/// Adds an entry to the collection.
		/// </summary>
		/// <param name="key">The string key of the entry to add. The key can be null.</param>
		/// <param name="value">The string or object value of the entry to add. The value can be null.</param>
		/// <internalonly/>
		public void Add(string key, object value)
		{
			base.BaseAdd(key, value);
		}

		/// <summary>
		/// Removes an entry with the specified key from the NameObjectCollection.
		/// </summary>
		/// <param name="key">The name of the entry to remove.</param>
		public void Remove(string key)
		{
			base.BaseRemove(key);
		}

		/// <summary>
		/// Removes an entry in the NameObjectCollection at a specific index.
		/// </summary>
		/// <param name="index">The zero-based index of the entry to remove.</param>
		public void Remove(int index)
		{
			base.BaseRemoveAt(index);
		}

		/// <summary>
		/// Clears the contents of the NameObjectCollection.
		/// </summary>
		public void Clear()
		{
			base.BaseClear();
		}

		/// <summary>
		/// Serializer constructor.
		/// </summary>
		protected NameObjectCollection(SerializationInfo info, StreamingContext context) : base ()
		{
			string[] keys = (string[])info.GetValue("keys", typeof(string[]));
			object[] values = (object[])info.GetValue("values", typeof(object[]));

			if ( keys != null && keys.Length > 0 ) 
			{
				for ( int i=0; i<keys.Length; i++)
				{
					this.Add(keys[i],values[i]);
				}
			}
		}

		/// <summary>
		/// Serializer
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			info.AddValue("keys",this.AllKeys);
			info.AddValue("values",this.AllValues);
			base.GetObjectData(info, context);
		}
	}
}
