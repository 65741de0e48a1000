namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Makes an instance of T from an assembly qualified type name.
    /// </summary>
    public interface IAqnResolver<T>
    {
        T Resolve(string aqn);
    }
}
