/*
 * Checks how PluginManager.LoadPlugin loads a class by assembly name and class name. Each test
 * first compiles a small source at run time into a DLL in the Plugins folder below the working
 * directory. The source holds two IExecutionPlugin classes that differ only in KeepCacheCopy, plus
 * one class with no interface. One test checks that a cached instance is returned again and an
 * uncached one is made anew. The other checks the three refusals by their message text. The two
 * tests compile under different assembly names, so they never write the same file.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;
using Xunit;

namespace Velvizo.Tests.P001_Extensibility
{
    public class PluginManagerTests
    {
        /// <summary>
        /// Kept answers true to KeepCacheCopy and Fresh answers false, which the caching test
        /// compares. Other implements nothing, so loading it must be refused.
        /// </summary>
        private const string Source = @"
public class Kept : Velvizo.Extensibility.Interfaces.IExecutionPlugin
{
    public bool KeepCacheCopy { get { return true; } }
    public void Run(Velvizo.Extensibility.Interfaces.ITreeArray array) { }
}
public class Fresh : Velvizo.Extensibility.Interfaces.IExecutionPlugin
{
    public bool KeepCacheCopy { get { return false; } }
    public void Run(Velvizo.Extensibility.Interfaces.ITreeArray array) { }
}
public class Other { }";

        /// <summary>Compiles the plugin source into Plugins/name.dll below the working folder,
        /// where PluginFactory looks.</summary>
        internal static void CompilePlugin(string name, string source)
        {
            // CreateDirectory does nothing when the folder already exists, so repeated compiles
            // into it are fine.
            Directory.CreateDirectory(PluginFactoryFolder);
            var options = new CompilerParameters { OutputAssembly = Path.Combine(PluginFactoryFolder, name + ".dll") };
            // The compiled classes implement an interface from the Extensibility assembly, so the
            // compiler needs that assembly's file as a reference.
            options.ReferencedAssemblies.Add(typeof(IExecutionPlugin).Assembly.Location);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            // On failure, the assertion message shows the first compiler error instead of only the
            // fact that compiling failed.
            Assert.False(results.Errors.HasErrors, results.Errors.Count > 0 ? results.Errors[0].ToString() : "");
        }

        /// <summary>
        /// Computed on every use from the current directory, so it follows any change to that
        /// directory.
        /// </summary>
        private static string PluginFactoryFolder => Path.Combine(Environment.CurrentDirectory, "Plugins");

        [Fact]
        public void LoadsAPluginAndCachesItOnlyWhenItAsks()
        {
            CompilePlugin("CachePlugin", Source);
            IExecutionPlugin kept = PluginManager.LoadPlugin("CachePlugin", "Kept");
            // Assert.Same checks reference identity: the second load of Kept must return the very
            // object the first one returned.
            Assert.Same(kept, PluginManager.LoadPlugin("CachePlugin", "Kept"));
            // Fresh does not ask to be cached, so two loads give two distinct instances.
            Assert.NotSame(PluginManager.LoadPlugin("CachePlugin", "Fresh"), PluginManager.LoadPlugin("CachePlugin", "Fresh"));
        }

        [Fact]
        public void RefusesBadNamesMissingFilesAndTypesWithoutTheInterface()
        {
            CompilePlugin("RefusePlugin", Source);
            // A name holding path characters such as "../x" is refused with an invalid-characters
            // message, not looked up as a file.
            Assert.Contains("invalid characters", Assert.Throws<ArgumentException>(() => PluginManager.LoadPlugin("../x", "Kept")).Message);
            Assert.Contains("was not found", Assert.Throws<ArgumentException>(() => PluginManager.LoadPlugin("NoSuchPlugin", "Kept")).Message);
            Assert.Contains("does not implement", Assert.Throws<ArgumentException>(() => PluginManager.LoadPlugin("RefusePlugin", "Other")).Message);
        }
    }
}
