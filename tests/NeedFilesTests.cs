/*
 * Checks that NeedFiles turns the bare file name given as its first argument into a full path
 * under the current working directory.
 */
using System;
using System.IO;
using Xunit;

namespace Updater.Tests
{
    public class NeedFilesTests
    {
        [Fact]
        public void Path_IsResolvedAgainstCurrentDirectory()
        {
            NeedFiles need = new NeedFiles("AntiCheat.exe", "d41d8cd98f00b204e9800998ecf8427e", "https://files.example/AntiCheat.exe");

            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "AntiCheat.exe"), need.Path);
        }
    }
}
