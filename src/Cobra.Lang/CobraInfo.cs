/*
 * Exposes a fixed absolute path to a cobra executable.
 */
namespace Cobra.Lang
{
    internal class CobraInfo
    {
        #region Fields

        public static string CobraPath => @"C:\Users\Cyvotor\Desktop\Cobra\bin\cobra.exe";

        #endregion Fields
    }
}
