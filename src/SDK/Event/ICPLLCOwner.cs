namespace SOLNOTEC.SDK.Event
{
    /// <summary>
    /// The host controller that owns SDK devices; the host hands it in.
    /// </summary>
    public interface ICPLLCOwner
    {
    }
}
