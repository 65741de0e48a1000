namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Marker of the serializer that carries command parameters over the wire.
    /// </summary>
    public interface IPrmDataParametersSerializer
    {
    }
}
