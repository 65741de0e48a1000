/*
 * Marks an IServiceTask that the application server creates through its composition root and
 * keeps running for as long as the server runs (ASyncNeoTasks).
 */
using System;

namespace cyviRix.Framework.CustomAttributes
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class DependencyInjectionPersistentServiceTaskAttribute : Attribute
	{
	}
}
