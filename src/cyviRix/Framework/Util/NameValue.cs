/*
 * NameValue pairs a name with an object, and NameValues is a Hashtable that stores such pairs
 * keyed by name.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Util {
	[Serializable()]
	public class NameValues:Hashtable{
		public NameValues() {
		}

		protected NameValues(SerializationInfo info, StreamingContext context):base(info,context) {
		}

		/// <summary>
		/// Hashtable.Add throws when the key is null or already present, so this rejects duplicate
		/// or null names.
		/// </summary>
		public void Add(NameValue pair) {
			base.Add(pair.Name,pair.Value);
		}
	}

	public class NameValue{
		protected string name;
		protected object data;

		public NameValue(string name, object data){
			this.name=name;
			this.data=data;
		}

		public string Name {
			get {
				return name;
			}
			set {
				name=value;
			}
		}

		public object Value {
			get {
				return data;
			}
			set {
				data=value;
			}
		}
	}
}
