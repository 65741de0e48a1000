namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Marker of a column type whose filter can be overridden; the type carries a static RepeatName.
    /// </summary>
    public interface IFilterOverride
    {
    }
}
