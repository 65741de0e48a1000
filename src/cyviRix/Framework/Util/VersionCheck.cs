/*
 * Checks that a remote server runs the same assembly version as this process and measures the
 * clock offset between them. As a sync task, Start runs on the responding side and returns the
 * named assembly's version with that side's UTC time. CheckServerVersion starts the task remotely
 * and pairs the result with the local version. CompareVersion with out parameters adds the time
 * difference and a strict comparison. CompareVersions compares dotted strings part by part as
 * text, while the int-returning CompareVersion orders them numerically.
 */
using System;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Service;
using log4net;

namespace cyviRix.Framework.Util
{
    public class VersionCheck : ISyncTask
    {
        protected static readonly ILog logger = Logging.MyLogger;

        public object Start(IDBContext dbContext, params object[] parameters)
        {
            object returnValue = null;
            // parameters[0] must be the assembly name string. parameters[1], when present, must be
            // a bool, and only true returns a VersionCheckResult; otherwise the name is echoed
            // back. An empty array throws IndexOutOfRangeException.
            var name = (string)parameters[0];
            var responseRequired = parameters.Length > 1 && (bool)parameters[1];
            var assembly = EnvironmentLib.GetAssemblyVersion(name);
            if (responseRequired)
                returnValue = new VersionCheckResult(assembly);
            else
                returnValue = name;
            return returnValue;
        }

        public bool Secured { get { return false; } }
        [Serializable]
        public struct VersionCheckResult
        {
            public string Version;
            public DateTime UtcNow;

            public VersionCheckResult(string version)
            {
                Version = version;
                // The timestamp is taken when the result is built on the responding side.
                // CompareVersion subtracts it from its own start time.
                UtcNow = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Check to See if the Version and the Compare or the Same and
        /// Sends TimeStamp for Verification       
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="remote"></param>
        /// <param name="localVersion"></param>
        /// <param name="remoteVersion"></param>
        /// <param name="timeDifferenceSeconds"></param>
        /// <returns></returns>
        public static bool CompareVersion(string assemblyName, PRMServerContext remote, out string localVersion, out string remoteVersion, out int timeDifferenceSeconds)
        {
            // t0 is captured before the remote round trip, so the difference also includes
            // transfer and processing delay.
            var t0 = DateTime.UtcNow;

            DateTime serverTimeUtc;

            CheckServerVersion(assemblyName, remote, out localVersion, out remoteVersion, out serverTimeUtc);

            var timeDifference = (t0 - serverTimeUtc);
            // A positive value means the local start time is later than the server's reported
            // time. The cast truncates fractions toward zero.
            timeDifferenceSeconds = (int)timeDifference.TotalSeconds;

            // Hotfix tolerance is off here, so all four parts must match, ignoring only leading
            // zeros.
            return CompareVersions(localVersion, remoteVersion, false, false);
        }

        public static bool CompareVersions(string versionStringA, string versionStringB, bool checkMajorOnly = false ,bool allowHFDifference = true)
        {
            var aVersionParts = versionStringA.Split(new[] { '.' });
            var bVersionParts = versionStringB.Split(new[] { '.' });

            // checkMajorOnly compares just the first two parts; otherwise four are compared. If
            // either string has fewer parts the result is false, and parts beyond that count are
            // ignored.
            var length = checkMajorOnly ? 2 : 4;

            if (aVersionParts.Length < length || bVersionParts.Length < length)
            {
                return false;
            }

            var result = true;

            // Need to normalize, 
            // Note BuildSessionString Bugs/Features
            // 90 != 0090 but 90% is residual is 90 and actual equal
            // got to catch if both the inputs are not normalized
            for (int i = 0; i < length; ++i)
            {
                if (aVersionParts[i] != bVersionParts[i])
                {
                    if (!checkMajorOnly)
                    {
                        // Leading zeros are ignored, so "0090" equals "90". With
                        // allowHFDifference, the fourth part also matches when its first
                        // max(length of A minus 2, 1) characters agree ordinally. For example,
                        // "1234" and "1299" compare "12" and pass, while "5" and "7" compare one
                        // character and fail.
                        if (aVersionParts[i].TrimStart('0') == bVersionParts[i].TrimStart('0') ||
                            (allowHFDifference && i == 3 && String.CompareOrdinal(aVersionParts[i], 0, bVersionParts[i], 0, Math.Max(aVersionParts[i].Length - 2, 1)) == 0)
                            )
                        {
                            continue;
                        }
                        result = false;
                        break;
                    }

                    // This is reached only in major-only mode, where leading zeros are not
                    // normalized, so "1.02" and "1.2" are unequal.
                    result = false;
                    break;
                }
            }
            return result;
        }

        public static void CheckServerVersion(string assemblyName, PRMServerContext remote, out string localVersion, out string remoteVersion, out DateTime serverTime)
        {
            var assembly = EnvironmentLib.GetAssembly(assemblyName);
            localVersion = assembly.GetName().Version.ToString();
            // The task is started with responseRequired true, so a VersionCheckResult is expected
            // back; the cast throws for anything else.
            var returnValue = (VersionCheckResult)SyncTaskManagerClient.StartSyncTask(remote, typeof(VersionCheck), assemblyName, true);
            serverTime = returnValue.UtcNow;
            remoteVersion = returnValue.Version;
        }

        public static int CompareVersion(string VersionA, string VersionB)
        {
            var aVersionParts = VersionA.Split(new[] { '.' });
            var bVersionParts = VersionB.Split(new[] { '.' });

            // Unlike CompareVersions, this throws when there are fewer than four parts.
            // Convert.ToInt32 throws FormatException on non-numeric parts.
            if (aVersionParts.Length < 4 || bVersionParts.Length < 4)
            {
                throw new Exception("Invalid Version Number");
            }

            var major = Convert.ToInt32(aVersionParts[0]);
            var minor = Convert.ToInt32(aVersionParts[1]);
            var build = Convert.ToInt32(aVersionParts[2]);
            var revision = Convert.ToInt32(aVersionParts[3]);

            var bMajor = Convert.ToInt32(bVersionParts[0]);
            var bMinor = Convert.ToInt32(bVersionParts[1]);
            var bBuild = Convert.ToInt32(bVersionParts[2]);
            var bRevision = Convert.ToInt32(bVersionParts[3]);

            var revisionResult = revision.CompareTo(bRevision);
            var buildResult = build.CompareTo(bBuild);
            var minorResult =  minor.CompareTo(bMinor);
            var majorResult =  major.CompareTo(bMajor);

            if (majorResult != 0)
            {
                return majorResult;
            }

            if (minorResult != 0)
            {
                return minorResult;
            }

            if (buildResult != 0)
            {
                return buildResult;
            }

            if (revisionResult != 0)
            {
                return revisionResult;
            }

            return 0;
        }
    }
}
