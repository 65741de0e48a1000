/*
 * Marks a [ServiceBehavior] class whose service objects ServiceActivation creates through the
 * composition root (DependencyInjectionServiceBehavior) instead of its parameterless constructor.
 */
using System;

namespace cyviRix.Framework.CustomAttributes
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class DependencyInjectionWcfServiceAttribute : Attribute
	{
	}
}
