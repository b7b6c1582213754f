namespace Velvizo.ModelerEngine.Commands.Master
{
    // The other parts of three partial commands: their message tags are hidden strings, each
    // given only as a marker naming its number.
    partial class OpenSolution
    {
        private static readonly HiddenTable Tags = new HiddenTable();
    }

    partial class ModifySolution
    {
        private static readonly HiddenTable Tags = new HiddenTable();
    }

    partial class ModifyEnvironment
    {
        private static readonly HiddenTable Tags = new HiddenTable();
    }
}
