namespace TestEra
{
    /// <summary>
    /// Axis record that the native EraDLL fills through ReadInfoExtended and ReadInfoAxis; no
    /// caller reads a field of it.
    /// </summary>
    public struct TInfoAxisDataType
    {
    }
}
