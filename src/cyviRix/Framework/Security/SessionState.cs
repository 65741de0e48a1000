/*
 * An in-memory map from session id to a per-session key/value bag. The map and each bag lock their
 * own dictionary, so they can be used from several threads at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyviRix.Framework.Util;
using Neo.Core.Util;

namespace cyviRix.Framework.Security {

	public class SessionState {
		public class SessionData {
			private Dictionary<string, object> data = new Dictionary<string, object>();

			/// <summary>
			/// A missing key reads as null, and assigning null removes the key, so null can never
			/// be stored.
			/// </summary>
			public object this[string key] {
				get {
					lock (data) {
						object result;
						if (data.TryGetValue(key, out result))
							return result;
					}
					return null;
				}
				set {
					lock (data) {
						if (value == null) {
							if (data.ContainsKey(key))
								data.Remove(key);
						}
						else
							data[key] = value;
					}
				}
			}

			/// <summary>
			/// Returns a copy of the values taken under the lock.
			/// </summary>
			public object[] GetSessionList() {
				lock (data) {
					object[] result = new object[data.Count];
					data.Values.CopyTo(result, 0);
					return result;
				}
			}
		} //SessionData

		private Dictionary<string, SessionData> sessions;

		public SessionState() {
			sessions = new Dictionary<string, SessionData>();
		}

		public SessionData GetSessionData(string id) {
			lock (sessions) {
				SessionData result;
				if (sessions.TryGetValue(id, out result))
					return result;
			}
			return null;
		}

		/// <summary>
		/// Adds the session or replaces an existing one.
		/// </summary>
		public void SetSessionData(string id, SessionData sd) {
			lock (sessions) {
				if (sessions.ContainsKey(id))
					sessions[id] = sd;
				else
					sessions.Add(id, sd);
			}
		}

		public void RemoveSessionData(string id) {
			lock (sessions) {
				sessions.Remove(id);
			}
		}

		/// <summary>
		/// The dictionary is a copy, but the SessionData objects in it are the live ones.
		/// </summary>
		public Dictionary<string, SessionData> GetSessionList() {
			lock (sessions) {
				return new Dictionary<string, SessionData>(sessions);
			}
		}

		public SessionData[] GetSessionDataList() {
			lock (sessions) {
				return sessions.Values.ToArray();
			}
		}
	} //SessionState
}
