/*
 * Carries the signed-in user's identity: user, provider, clinic center, patient center and
 * signature GUIDs, the login and a cache-user flag. All values are fixed at construction except
 * ProviderSignatureGuid, which has a setter.
 */
using System;
using cyviRix.Framework.Interfaces;


namespace cyviRix.Framework.Context
{
	[Serializable]
	public class PRMUserContext : IPRMUserContext
	{
		protected string _login;
		protected bool _isCacheUser;
		protected Guid _userUid = Guid.Empty;
		protected Guid _providerSignatureGuid = Guid.Empty;
		protected Guid _patientCenterUid = Guid.Empty;
		protected Guid _providerUid = Guid.Empty;
		protected Guid _clinicCenterUid = Guid.Empty;

		public PRMUserContext(Guid userUid, bool isProviderUser, Guid clinicCenterUid, Guid providerSignatureUid, Guid patientCenterUid, string login, bool isCacheUser)
		{
			_userUid = userUid;
			// A provider's id is the user id itself; for anyone else it stays Guid.Empty, so an
			// empty ProviderGuid means the user is not a provider.
			if (isProviderUser)
			{
				_providerUid = _userUid;
			}
			_providerSignatureGuid = providerSignatureUid;
			_patientCenterUid = patientCenterUid;
			_login = login;
			_isCacheUser = isCacheUser;
			_clinicCenterUid = clinicCenterUid;
		}

		#region IPRMUserContext Members
		public Guid UserGuid
		{
			get
			{
				return _userUid;
			}
		}

		public Guid ProviderGuid
		{
			get
			{
				return _providerUid;
			}
		}
		public Guid ClinicCenterUid
		{
			get
			{
				return _clinicCenterUid;
			}
		}

		public Guid ProviderSignatureGuid
		{
			get
			{
				return _providerSignatureGuid;
			}
			set
			{
				_providerSignatureGuid = value;
			}
		}

		public Guid PatientCenterGuid
		{
			get
			{
				return _patientCenterUid;
			}
		}

		public string Login
		{
			get
			{
				return _login;
			}
		}

		public bool IsCacheUser
		{
			get { return _isCacheUser; }
		}
		#endregion
	}
}
