namespace Velvizo.ModelerEngine.Code
{
    internal static class Base
    {
        /// <summary>
        /// Keys of StandardLibraryMetadata.Libraries, as StandardLibraryInitializer loads them.
        /// </summary>
        internal static class LibraryNames
        {
            public const string Global = "global";
        }
    }
}
