/*
 * Implements IAqnResolver<T> by passing the aqn string to TypeResolver.CreateInstance<T> and
 * returning its result unchanged.
 */
using Framework.Activation;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Activation
{
	public class AqnResolver<T> : IAqnResolver<T>
	{
		public T Resolve(string aqn)
		{
			T instance = TypeResolver.CreateInstance<T>(aqn);

			return instance;
		}
	}
}
