/*
 * Marks a sync task type that SyncTaskInstanceCreator builds through a WCF composition root for
 * the task's database context; unmarked types are created with Activator.
 */
using System;

namespace cyviRix.Framework.CustomAttributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class WcfDependencyInjectionAttribute : Attribute
	{
	}
}
