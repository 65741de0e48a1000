using System;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The kind of a record lock, kept by its name.
    /// </summary>
    [Serializable]
    public class LockType
    {
        public static readonly LockType Undefined = new LockType("Undefined");

        private readonly string name;

        public LockType(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
