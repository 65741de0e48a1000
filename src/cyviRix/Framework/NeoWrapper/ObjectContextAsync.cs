/*
 * Loads one entity of type T on a background thread, by primary key values, by a stored procedure
 * name with a Guid or an argument array, or by a fetch specification. Each public GetObject stores
 * the callback and its inputs in base-class fields and passes a new thread to StartThread. The
 * thread runs a GetObjectAsync overload, which queries the child context and hands the result to
 * WaitForUI for delivery. On failure it records the exception and hands over null instead. Because
 * the inputs live in shared fields, a second call on the same instance overwrites what an earlier
 * thread reads.
 */
using System;
using Neo.Core;
using System.Threading;
using log4net;

namespace cyviRix.Framework.NeoWrapper
{
	public class ObjectContextAsync<T> : ObjectContextAsyncBase<T> where T : IEntityObject
	{
		public ObjectContextAsync(ObjectContext objectContext, bool waitForUICreated)
            : base(objectContext, waitForUICreated)
        {
		}

		public ObjectContextAsync(ObjectContext objectContext, bool waitForUICreated, int maxWait)
            : base(objectContext, waitForUICreated, maxWait)
        {
		}

		public void GetObject(ObjectLoaded objectLoaded, Guid primaryKey)
		{
			// A single Guid is wrapped so the primary-key overload reads it from pkvalues.
			GetObject(objectLoaded, new object[] { primaryKey });
		}

		public void GetObject(ObjectLoaded objectLoaded, params object[] pkvalues)
		{
			this.objectLoaded = objectLoaded;
			this.pkvalues = pkvalues;
			Thread thread = new Thread(new ThreadStart(GetObjectAsync));
			StartThread(thread, null);
		}

		public void GetObject(ObjectLoaded objectLoaded, string sSPName, Guid pkvalue)
		{
			this.objectLoaded = objectLoaded;
			// The Guid goes into pkvalues, which GetObjectAsync(object) reads only when parameters
			// is null.
			this.pkvalues = new object[]{pkvalue};
			Thread thread = new Thread(new ParameterizedThreadStart(GetObjectAsync));
			// If the name is null or empty, StartThread calls Start() with no argument, so
			// GetObjectAsync receives null and its ToString call throws; the catch then reports
			// that exception through the callback.
			StartThread(thread, sSPName);
		}

		public void GetObject(ObjectLoaded objectLoaded, string sSPName, params object[] spArgs)
		{
			this.objectLoaded = objectLoaded;
			this.parameters = spArgs;
			Thread thread = new Thread(new ParameterizedThreadStart(GetObjectAsync));
			StartThread(thread, sSPName);
		}

		public void GetObject(ObjectLoaded objectLoaded, Neo.Core.IFetchSpecification fs)
		{
			this.objectLoaded = objectLoaded;
			Thread thread = new Thread(new ParameterizedThreadStart(GetObjectAsync));
			StartThread(thread, fs);
		}

		#region Internal Methods
		protected void GetObjectAsync()
		{
			try
			{
				T result = childObjectContext.GetObjectFromTable<T>(pkvalues, ObjectContext.LoadRules.Both);
				WaitForUI(result);
			}
			catch (Exception ex)
			{
				// The exception is kept in loadException and null is still passed on, so the
				// callback fires with the exception instead of silently never running.
				loadException = ex;
				WaitForUI(null);
			}
		}

		protected void GetObjectAsync(object spName)
		{
			T results;
			try
			{
				if (spName is Neo.Core.IFetchSpecification)
				{
					Neo.Core.IFetchSpecification fs = spName as Neo.Core.IFetchSpecification;
					// The double cast through object lets the fetched value be cast to the generic
					// T whatever its static type.
					results = (T)(object)childObjectContext.GetObject(fs, GetObjectsRules.Both);
				}
				else
				{
					string myspName = spName.ToString();
					if (parameters == null)
					{
						// For example, { someGuid } passes; { someGuid, 5 } or { "abc" } throws,
						// and the catch reports the error.
						if (pkvalues.Length != 1 || !(pkvalues[0] is Guid))
						{
							throw new ApplicationException("You must have only one primary key parameter and it must be a Guid");
						}
						results = childObjectContext.FetchObjectGraph<T>(myspName, (Guid)pkvalues[0]);
					}
					else
					{
						results = childObjectContext.FetchObjectGraph<T>(myspName, parameters);
					}
				}
				WaitForUI(results);
			}
			catch (Exception ex)
			{
				loadException = ex;
				WaitForUI(null);
			}
		}
		#endregion
	}
}
