using Neo.Core;
using System.Collections;

namespace cyviRix.Framework.Context
{
	/// <summary>
	/// Provides the ERA with the ability to submit a context.
	/// </summary>
	public class ERAContext : IERAContext
	{
		private ObjectContext _errorObjectContext;
		private Hashtable _flags;

		/// <summary>
		/// Initializes a new instance of the <see cref="ERAContext" /> class.
		/// </summary>
		/// <param name="errorContext">The error context.</param>
		public ERAContext(ObjectContext errorContext)
		{
			_flags = new Hashtable();
			_errorObjectContext = errorContext;
		}

		/// <summary>
		/// Gets the ERA error context.
		/// </summary>
		/// <value>The ERA error context.</value>
		public ObjectContext ERAErrorContext
		{
			get { return _errorObjectContext; }
		}

		/// <summary>
		/// Gets the flag.
		/// </summary>
		/// <value>The flag.</value>
		public Hashtable flag
		{
			get { return _flags; }
		}
	}
}
