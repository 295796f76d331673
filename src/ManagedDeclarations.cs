namespace Microsoft.Tools.WICGrinder
{
    /// <summary>
    /// Easy way to declare all custom managed code that needs to be used.
    /// </summary>
    public class ManagedDeclarations
    {
        /// <summary>
        /// Registers the managed test actions with the script factory so scripts can refer to them
        /// by type.
        /// </summary>
        public static void PerformDeclarations()
        {
            ScriptObjectFactory factory = ScriptObjectFactory.GetInst();
            factory.DeclareTestAction(typeof(ManagedBitmapEncoderTests));
            factory.DeclareTestAction(typeof(ManagedBitmapDecoderTests));
        }
    }
}
