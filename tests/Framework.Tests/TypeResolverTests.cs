/*
 * Resolves library types by name through TypeResolver: a lower-case partial name and an
 * assembly-qualified name both create the same ZipCompression, and an unknown name raises
 * ActivationException rather than returning null.
 */
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using Framework.Activation;
using Xunit;

namespace Framework.Tests
{
    public class TypeResolverTests
    {
        [Fact]
        public void CreatesLibraryTypeByPartialAndAssemblyQualifiedName()
        {
            // The lower-cased "zipcompression" still resolves, so name matching here ignores case.
            Assert.IsType<ZipCompression>(TypeResolver.CreateInstance<ICompression>("cyviRix.Framework.Util.zipcompression"));
            // The ", Framework" suffix names the assembly the type is looked up in.
            Assert.IsType<ZipCompression>(TypeResolver.CreateInstance<ICompression>("cyviRix.Framework.Util.ZipCompression, Framework"));
            Assert.Equal(typeof(TypeResolver), TypeResolver.GetTypeWithPartialName("Activation.TypeResolver", false)); // scoped below the assembly "Framework"
        }

        [Fact]
        public void UnknownTypeNameThrowsActivationException()
        {
            Assert.Throws<ActivationException>(() => TypeResolver.CreateInstance<ICompression>("cyviRix.Framework.Util.NoSuchCompression"));
        }

        [Fact]
        public void AppPathIsTheLibraryFolder()
        {
            // The application path is the folder holding the library's own assembly, not the test
            // runner's working directory.
            Assert.Equal(System.IO.Path.GetDirectoryName(typeof(TypeResolver).Assembly.Location), TypeResolver.GetAppPath());
        }
    }
}
