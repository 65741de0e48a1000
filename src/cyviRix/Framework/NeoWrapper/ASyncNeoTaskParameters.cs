namespace cyviRix.Framework.NeoWrapper
{
	/// <summary>A queued call of ASyncNeoTasks: the static method Method of the type TypeName with Parameters.</summary>
	public class ASyncNeoTaskParameters
	{
		public ASyncNeoTaskParameters(string typeName, string method, object[] parameters)
		{
			TypeName = typeName;
			Method = method;
			Parameters = parameters;
		}

		public string TypeName { get; }

		public string Method { get; }

		public object[] Parameters { get; }
	}
}
