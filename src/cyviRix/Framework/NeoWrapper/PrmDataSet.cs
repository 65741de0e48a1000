/*
 * Creates DataSets that register with one static tracker as they are built and unregister when
 * disposed. Each registration is labelled with the current form, read from a thread data slot, and
 * the creating class or method, plus a full stack trace. Instances restored through the
 * serialization constructor skip Init, so they are never registered.
 */
using System;
using System.Data;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization;
using System.Threading;

using Neo.Core;
using Neo.Core.Util;
using Neo.Database;
using Neo.Framework.DataStores;

using cyviRix.Framework.Util;
using System.Diagnostics;

namespace cyviRix.Framework.NeoWrapper {
	[Serializable]
	public class PrmDataSet : DataSet {
		[NonSerialized]
		static ResourceTracker<DataSet> resourceTracker = new ResourceTracker<DataSet>("DataSet", true);

		public PrmDataSet() : base() { Init(null); }
		public PrmDataSet(string caller) : base() { Init(caller); }

		protected PrmDataSet(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		private void Init(string caller) {

			if (String.IsNullOrEmpty(caller)) {
				// Frame 0 is Init and frame 1 the constructor, so frame 2 is the code that created
				// the set; if that is itself a constructor, such as a derived class's, its type
				// name replaces ".ctor".
				StackFrame sf = new StackFrame(2);
				caller = sf.GetMethod().Name;
				if (caller == ".ctor") {
					caller = sf.GetMethod().DeclaringType.Name;
				}
			}

			this.Disposed += new EventHandler(PrmDataSet_Disposed);

			// With no form name in the slot the label is "class:X", otherwise "form:F - class:X".
			string prmform = Thread.GetData(Thread.GetNamedDataSlot("PRMFormName")) as string;
			string context;
			if (String.IsNullOrEmpty(prmform)) 
				context = String.Format("class:{0}", caller);
			else
				context = String.Format("form:{0} - class:{1}", prmform, caller);

			string stackTrace = new StackTrace(true).ToString();
			resourceTracker.AddResource(context, stackTrace, this);
		}

		void PrmDataSet_Disposed(object sender, EventArgs e) {
			DataSet ds = sender as DataSet;
			// The handler removes itself before releasing the set from the tracker.
			this.Disposed -= new EventHandler(PrmDataSet_Disposed);
			resourceTracker.DisposeResource(ds);
		}

		public static ResourceTracker<DataSet> ResourceTracker {
			get { return resourceTracker; }
		}
	}
}
