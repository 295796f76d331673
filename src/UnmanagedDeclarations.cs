namespace Microsoft.Tools.WICGrinder
{
    /// <summary>
    /// Counterpart of ManagedDeclarations for unmanaged test actions; the project holds none yet.
    /// </summary>
    public class UnmanagedDeclarations
    {
        public static void PerformDeclarations()
        {
        }
    }
}
