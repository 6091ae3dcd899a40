/*
 * Runs the compiled CleanUsingXmlns program in-process against XAML files written to a fresh
 * temporary folder, then checks both the rewritten files and the console text. Each test builds
 * its files with Write, calls Run with command-line arguments, and compares the results line by
 * line. Run swaps Console.Out and puts it back, so tests in this class rely on the console not
 * being shared with other redirections.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace CleanUsingXmlns.Tests
{
    // All tests stay in this one class because they redirect Console.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own GUID-named folder
        /// and no files left over from another test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CleanUsingXmlns." + Guid.NewGuid());

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The delete is recursive because Write can create nested subfolders such as sub/deep.
            Directory.Delete(folder, true);
        }

        // Runs the program's own Main and returns what it printed.
        private static string Run(params string[] args)
        {
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main is static, so the target is null, and its single string[] parameter is
                // passed as one element of the object array.
                Assembly.Load("CleanUsingXmlns").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // This is restored in finally so that an exception thrown by Main does not leave
                // later output going into the discarded writer.
                Console.SetOut(original);
            }
            return output.ToString();
        }

        private string Write(string relativePath, params string[] lines)
        {
            string path = Path.Combine(folder, relativePath);
            // This creates any missing parent folders for nested relative paths before the file is
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void AddUsingConvertsListedClrNamespaces()
        {
            string path = Write("Main.xaml",
                "<Page x:Class=\"App.Main\"",
                "      xmlns:c=\"clr-namespace:Foo.Controls;assembly=Foo\"",
                "      xmlns:v=\"clr-namespace:Bar.Views\">",
                "</Page>");

            string output = Run("addusing", folder, "Foo,Bar");

            Assert.Equal(new[] {
                "<Page x:Class=\"App.Main\"",
                "      xmlns:c=\"using:Foo.Controls\"",
                "      xmlns:v=\"using:Bar.Views\">",
                "</Page>" }, File.ReadAllLines(path));
            Assert.Equal("CleanUsingXmlns updated file: " + path + Environment.NewLine, output);
        }

        [Fact]
        public void RemoveUsingConvertsListedUsingNamespaces()
        {
            string path = Write("Main.xaml", "<Page xmlns:b=\"using:Foo.Bar\">", "</Page>");

            string output = Run("removeusing", folder, "Foo");

            // Reversing a using: namespace adds an assembly part equal to the full namespace, here
            // Foo.Bar, not only the listed prefix Foo.
            Assert.Equal(new[] { "<Page xmlns:b=\"clr-namespace:Foo.Bar;assembly=Foo.Bar\">", "</Page>" }, File.ReadAllLines(path));
            Assert.Equal("CleanUsingXmlns updated file: " + path + Environment.NewLine, output);
        }

        [Fact]
        public void BadArgumentsPrintUsageAndTouchNoFile()
        {
            string[] lines = { "<Page xmlns:c=\"clr-namespace:Foo\">", "</Page>" };
            string path = Write("Main.xaml", lines);

            // Three failures are covered: a missing namespace argument, an unknown mode that gets
            // the shorter usage line, and a folder that does not exist.
            Assert.Equal("usage: CleanUsingXmlns {addusing|removeusing} {path} {namespace1|namespace2}" + Environment.NewLine, Run("addusing", folder));
            Assert.Equal("usage: CleanUsingXmlns {addusing|removeusing} {path}" + Environment.NewLine, Run("convert", folder, "Foo"));
            Assert.Equal("CleanUsingXmlns requires a valid directory path to process." + Environment.NewLine, Run("addusing", Path.Combine(folder, "missing"), "Foo"));
            Assert.Equal(lines, File.ReadAllLines(path));
        }

        [Fact]
        public void OnlyRootTagsOfXamlFilesInFolderAndDirectSubfoldersChange()
        {
            string sub = Write(Path.Combine("sub", "Sub.xaml"), "<Page xmlns:c=\"clr-namespace:Foo\">");
            string deep = Write(Path.Combine("sub", "deep", "Deep.xaml"), "<Page xmlns:c=\"clr-namespace:Foo\">");
            string upper = Write("Upper.XAML", "<Page xmlns:c=\"clr-namespace:Foo\">");
            // The second line repeats the same prefix, but only the root Page tag is expected to
            // change.
            string late = Write("Late.xaml", "<Page xmlns:c=\"clr-namespace:Foo\">", "  <Grid xmlns:c=\"clr-namespace:Foo\"/>");
            string other = Write(Path.Combine("sub", "Other.xaml"), "<Page xmlns:o=\"clr-namespace:Other\">");

            string output = Run("addusing", folder, "Foo");

            Assert.Equal("<Page xmlns:c=\"using:Foo\">", File.ReadAllText(sub).TrimEnd());
            Assert.Equal("<Page xmlns:c=\"clr-namespace:Foo\">", File.ReadAllText(deep).TrimEnd());
            Assert.Equal("<Page xmlns:c=\"clr-namespace:Foo\">", File.ReadAllText(upper).TrimEnd());
            Assert.Equal(new[] { "<Page xmlns:c=\"using:Foo\">", "  <Grid xmlns:c=\"clr-namespace:Foo\"/>" }, File.ReadAllLines(late));
            Assert.Equal("<Page xmlns:o=\"clr-namespace:Other\">", File.ReadAllText(other).TrimEnd());
            // Only late and sub are reported, and the file in the top folder is listed before the
            // one in the subfolder.
            Assert.Equal("CleanUsingXmlns updated file: " + late + Environment.NewLine + "CleanUsingXmlns updated file: " + sub + Environment.NewLine, output);
        }
    }
}
