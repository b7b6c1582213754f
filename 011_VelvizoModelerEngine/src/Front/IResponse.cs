namespace Velvizo.ModelerEngine.Front {
    using Commands.Design;
    using Commands.Impact;
    using Commands.Solution;
    using Commands.Solution.JSONObjects;
    using Commands.Transport;
}
