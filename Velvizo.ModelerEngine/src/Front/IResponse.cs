namespace Velvizo.ModelerEngine.Front {
    using Commands.Solution;
    using Commands.Transport;
}
