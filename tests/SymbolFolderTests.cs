/*
 * Tests how symbol files are found: each test writes or removes DIR_SYMBOL under the 32-bit HKLM
 * key and then calls SymbolService. All tests share that one registry value, so the assembly
 * attribute turns off parallel test runs to keep one test's setting from leaking into another. The
 * static constructor moves Mono's registry to a fresh temp folder before any key is opened.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalriTra.KzdLib.Symbol.Tests
{
    /// <summary>
    /// Job 1: finding symbol files through the DIR_SYMBOL registry value.
    /// </summary>
    public class SymbolFolderTests
    {
        static SymbolFolderTests()
        {
            // Mono's file-backed registry is pointed at a folder of the tests' own, before its
            // first use, so the machine's is untouched.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
                Path.Combine(Path.GetTempPath(), "kzdlib-tests-registry-" + Guid.NewGuid()));
        }

        /// <summary>
        /// This is the folder of sample symbol files copied beside the test assembly; DrawingTests
        /// reads its .emf files from here too.
        /// </summary>
        internal static string DataFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        static RegistryKey OpenKey()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .CreateSubKey(@"Software\ZalriTra\Kouteizu");
        }

        /// <summary>
        /// A null folder removes the value; passing false to DeleteValue lets this pass when the
        /// value is already absent.
        /// </summary>
        static void SetSymbolFolder(string folder)
        {
            using (var key = OpenKey())
            {
                if (folder == null)
                {
                    key.DeleteValue("DIR_SYMBOL", false);
                }
                else
                {
                    key.SetValue("DIR_SYMBOL", folder);
                }
            }
        }

        [Fact]
        public void ListsFilesOfEachKindWithTheIndexFromTheirNames()
        {
            SetSymbolFolder(DataFolder);

            // Ordering by index puts C12 after C2 (1, 2, 12), where ordering by name would put
            // "C12" before "C2".
            var center = SymbolService.GetSymbolFiles(SymbolService.CenterSymbolPrefix)
                .OrderBy(f => f.Index).Select(f => (f.Index, Path.GetFileName(f.Path)));
            var leftRight = SymbolService.GetSymbolFiles(SymbolService.LeftRightSymbolPrefix)
                .Select(f => (f.Index, f.Path));

            Assert.Equal(new[] { (1, "C1.emf"), (2, "C2.emf"), (12, "C12.emf") }, center);
            // The expected path is the folder joined with the file name, so the listing must
            // return full paths and not bare names.
            Assert.Equal(new[] { (1, Path.Combine(DataFolder, "LR1.emf")) }, leftRight);
        }

        [Fact]
        public void FallsBackToTheDefaultFolderWithoutTheValue()
        {
            SetSymbolFolder(null);

            Assert.Equal(@"C:\Program Files (x86)\ZalriTra\kouteizu\symbol", SymbolService.GetSymbolFolder());
        }

        [Fact]
        public void ThrowsOnANameWhoseRestIsNotANumber()
        {
            // A unique temp folder holds only the bad file, so no valid symbol is listed beside
            // it.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "kzdlib-" + Guid.NewGuid()));
            File.WriteAllBytes(Path.Combine(folder.FullName, "Cx.emf"), new byte[0]);
            SetSymbolFolder(folder.FullName);
            try
            {
                // ToList forces enumeration, so the test passes whether the name is parsed at the
                // call or only while the result is enumerated.
                Assert.Throws<FormatException>(() => SymbolService.GetSymbolFiles("C").ToList());
            }
            finally
            {
                folder.Delete(true);
            }
        }
    }
}
