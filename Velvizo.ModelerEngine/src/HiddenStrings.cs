namespace Velvizo.ModelerEngine
{
    /// <summary>
    /// Hidden-string lookups (by number or by a meaningless name). Their texts are not known; each
    /// returns a marker naming what was asked for, and nothing more.
    /// </summary>
    internal sealed class LibraryMng
    {
        public static readonly LibraryMng Instance = new LibraryMng();

        public string GetLiteral(int id) => "#" + id;
    }

    internal static class Translator
    {
        public static string Translate(int id) => "#" + id;
    }

    internal static class ModelerExceptionMessages
    {
        public static string ResourceManager_GetString(string name) => "#" + name;
    }

    internal static class Resource
    {
        public const string Msg00007 = "#00007";
        public const string Msg00008 = "#00008";
        public const string Msg00009 = "#00009";
        public const string Msg00010 = "#00010";
        public const string Msg00022 = "#00022";
    }

    /// <summary>
    /// A table of hidden strings indexed by number (Language.Table, the commands' Tags).
    /// </summary>
    internal sealed class HiddenTable
    {
        public string this[int id] => "#" + id;
    }
}

namespace Velvizo.ModelerEngine.Recursos
{
    internal static class Textos
    {
        public const string Error_18624 = "#18624";
        public const string Error_18628 = "#18628";
        public const string Error_18749 = "#18749";
        public const string Error_20001 = "#20001";
        public const string Error_21004 = "#21004";
    }
}

// Language is declared only where its callers are: Velvizo.Execution.Parsing.Language keeps its
// name everywhere else (CompilerBridge, LoadTooltip).
namespace Velvizo.ModelerEngine.Commands.Master
{
    internal static class Language
    {
        public static readonly HiddenTable Table = new HiddenTable();
    }
}

namespace Velvizo.ModelerEngine.Commands.Images
{
    internal static class Language
    {
        public static readonly HiddenTable Table = new HiddenTable();
    }
}
