/*
 * Loads a list of entities on a background thread, either from a stored procedure name with
 * arguments or from a fetch specification. It reuses the base class's thread start, UI wait and
 * delivery path. GetObjectsAsync chooses the query by the runtime type of its argument, and a name
 * that is null or empty runs no query and delivers null.
 */
using System;
using Neo.Core;
using System.Threading;
using log4net;

namespace cyviRix.Framework.NeoWrapper
{
	public class ObjectContextAsyncList<T> : ObjectContextAsyncBase<T>
	{
		public ObjectContextAsyncList(ObjectContext objectContext, bool waitForUICreated)
            : base(objectContext, waitForUICreated)
        {
		}

		public ObjectContextAsyncList(ObjectContext objectContext, bool waitForUICreated, int maxWait)
            : base(objectContext, waitForUICreated, maxWait)
        {
		}

		public void GetObjects(ObjectLoaded objectLoaded, string sSPName, params object[] spArgs)
		{
			this.objectLoaded = objectLoaded;
			this.parameters = spArgs;
			Thread thread = new Thread(new ParameterizedThreadStart(GetObjectsAsync));
			StartThread(thread, sSPName);
		}

		public void GetObjects(ObjectLoaded objectLoaded, Neo.Core.IFetchSpecification fs)
		{
			this.objectLoaded = objectLoaded;
			Thread thread = new Thread(new ParameterizedThreadStart(GetObjectsAsync));
			StartThread(thread, fs);
		}

		protected void GetObjectsAsync(object command)
		{
			IEntityObjectList results = null;
			// A fetch specification is tested first; anything else is treated as a stored
			// procedure name.
			Neo.Core.IFetchSpecification fs = command as Neo.Core.IFetchSpecification;
			try
			{
				if (fs != null)
				{
					results = childObjectContext.GetObjects(fs, false, GetObjectsRules.Both, -1);
				}
				else
				{
					string sp = command as string;
					// A null or empty name leaves results null, so the callback receives null with
					// no exception.
					if (!String.IsNullOrEmpty(sp))
					{
						results = childObjectContext.FetchEntityList(sp, parameters);
					}
				}
				WaitForUI(results);
			}
			catch (Exception ex)
			{
				// The failure is kept for the callback, and null is delivered so the caller still
				// gets notified.
				loadException = ex;
				WaitForUI(null);
			}
		}
	}
}
