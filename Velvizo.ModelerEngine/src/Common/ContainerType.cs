/*
 * Container kinds numbered from 1; the default value 0 names no member.
 */
namespace Velvizo.ModelerEngine.Common {
    public enum ContainerType {
        Package = 1,
        Folder = 2
    }
}
