/*
 * Contract for a loadable plugin: runs on a tree array and says whether to be cached.
 */
namespace Velvizo.Extensibility.Interfaces
{
    public interface IExecutionPlugin
    {
        void Run(ITreeArray array);
        bool KeepCacheCopy { get; }
    }
}
