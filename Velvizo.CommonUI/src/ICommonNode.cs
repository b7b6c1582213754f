/*
 * Declares host services the UI code relies on: granting a user file access, reading registry keys
 * and values, and listing a file's processes.
 */
using System.Collections.Generic;

namespace Velvizo.CommonUI {
  public interface ICommonNode {

    void GrantFileAccess(string user, string path);
    bool HasRegistry { get; }
    IEnumerable<string> GetRegistryValueNames(string key);
    IEnumerable<string> GetRegistrySubKeys(string key);
    object GetRegistryValue(string key, string item);
    IEnumerable<string> GetFileProcesses(string path);
  }

}
