namespace EvroDor.Core
{
    /// <summary>
    /// The two worlds the mask switches between; GameManager starts in Fantasy.
    /// </summary>
    public enum RealityState
    {
        Fantasy,
        Real
    }
}
