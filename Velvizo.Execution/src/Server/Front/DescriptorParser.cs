/*
 * Maps a request path onto a Descriptor holding a package name, a module name and an optional
 * tail. Missing parts fall back to the server's default package and form.
 */
using Velvizo.Execution.Compiling.Deployment.Common;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Front
{
    internal static class DescriptorParser
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Descriptor ReadDescriptor(RequestContext context)
        {
            var request = context.Listener.Request;
            // Substring(1) drops the leading slash, so a bare "/" leaves an empty string and
            // selects the defaults.
            var absolutePath = request.Url.AbsolutePath.Substring(1);

            if (string.IsNullOrEmpty(absolutePath))
            {
                return new Descriptor{ PackageName = context.Server.DefaultPackage, ModuleName = context.Server.DefaultForm };
            }

            var descriptor = new Descriptor();
            var split = absolutePath.Split('/');
            // A style of another package is linked as /db/<package>/<style> (CompiledStyleReference).
            if (split.Length is 3 && split[0] == "db") split = new[] { split[1], split[2] };

            if (split.Length is 1) // It must be from index
            {
                descriptor.PackageName = context.Server.DefaultPackage;
                // For "cart-x1" this yields module "cart" and tail "x1" in the default package.
                ParseModuleTail(split[0], descriptor);
            }
            else if (split.Length is 2) // The correct
            {
                descriptor.PackageName = split[0];
                ParseModuleTail(split[1], descriptor);
            }
            else if (split.Length >= 3) // The correct + session
            {
                // Only the first three segments are used: "shop/cart/s1/extra" gives package shop,
                // module cart and tail s1.
                descriptor.PackageName = split[0];
                descriptor.ModuleName = split[1];
                descriptor.Tail = split[2];
            }

            return descriptor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseModuleTail(string fullModuleName, Descriptor descriptor)
        {
            if (string.IsNullOrEmpty(fullModuleName) is false)
            {
                // Only the first dash splits the name: "a-b-c" gives module "a" and tail "b-c".
                // With no dash the whole text becomes the module and Tail stays unset.
                var dashPosition = fullModuleName.IndexOf('-');

                if (dashPosition is -1 && dashPosition < fullModuleName.Length - 1)
                {
                    descriptor.ModuleName = fullModuleName;
                }
                else
                {
                    descriptor.ModuleName = fullModuleName.Substring(0, dashPosition);
                    descriptor.Tail = fullModuleName.Substring(dashPosition + 1);
                }
            }
        }
    }
}
