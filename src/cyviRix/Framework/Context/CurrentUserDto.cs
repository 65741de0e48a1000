/*
 * Plain data holder carrying a user's unique id and login name.
 */
using System;

namespace cyviRix.Framework.Context
{
	public class CurrentUserDto
	{
		public Guid UserUid { get; set; }
		public string Login { get; set; }

		public CurrentUserDto()
		{

		}
	}
}
