/*
 * Fixed Guid identifiers that are passed to KnownUserCall to act as the thread's current user uid.
 */
using System;

namespace cyviRix.Framework.Security {
	public class KnownUser {
		public static Guid SystemUser = new Guid("DF2F546C-056A-431F-84CC-87C2A3B7373C");
		public static Guid ReadOnlyAnonymousUser = new Guid("EB0463DD-449F-403B-8197-758DC5856DD9");
		public static Guid FirstUser = new Guid("90AC6820-842C-48E7-8723-FBEBBBC4CA5A");
	}
}
