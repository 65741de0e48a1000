/*
 * Job engine states with fixed values: Active 0, Inactive 1, Alert 2.
 */
namespace cyviRix.Framework.Service
{
    public enum JobEngineStatus
    {
        Active = 0,
        Inactive = 1,
        Alert = 2,
    }
}
