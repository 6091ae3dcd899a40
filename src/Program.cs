/*
 * Rewrites xmlns namespace declarations in XAML files under a directory. It switches them between
 * the "using:" form and the "clr-namespace:...;assembly=..." form for the comma-separated
 * namespace prefixes given as the third argument. Main checks the arguments, then walks the given
 * directory and its immediate subdirectories and reads each .xaml file into lines. It converts
 * matching declarations only up to the line closing the root tag, and writes a file back only when
 * at least one line changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CleanUsingXmlns
{
    class Program
    {
        /// <summary>
        /// Expects args[0] to be "addusing" or "removeusing", args[1] an existing directory and
        /// args[2] the namespaces; any failed check prints a message and leaves success false, so
        /// no file is processed.
        /// </summary>
        static void Main(string[] args)
        {
            bool success = true;
            // True selects removeusing, turning using: values into clr-namespace: values; addusing
            // sets it false for the reverse conversion.
            bool useXmlns = true;
            // Reset for each file and set when any declaration in it is rewritten; it decides
            // whether the file is written back.
            bool modifiedFile = false;

            if (args.Count() < 3)
            {
                success = false;
                Console.WriteLine("usage: CleanUsingXmlns {addusing|removeusing} {path} {namespace1|namespace2}");
            }
            else if (args[0] != "addusing" && args[0] != "removeusing")
            {

                Console.WriteLine("usage: CleanUsingXmlns {addusing|removeusing} {path}");
                success = false;
            }
            else if (!Directory.Exists(args[1]))
            {
                Console.WriteLine("CleanUsingXmlns requires a valid directory path to process.");
                success = false;
            }

            if (success)
            {
                // Each entry is matched as a prefix of the namespace text, so "MyApp" also matches
                // "using:MyApp.Views".
                string[] namespaces = args[2].Split(',');

                if (args[0] == "addusing")
                {
                    useXmlns = false;
                }

                // GetDirectories returns only immediate children, so deeper folders are not
                // visited; the root is put first so its own files are handled before those of its
                // subfolders.
                List<String> directories = new List<string>(Directory.GetDirectories(args[1]));
                directories.Insert(0, args[1]);

                foreach (string directory in directories)
                {
                    foreach (string fileName in Directory.GetFiles(directory))
                    {
                        // The suffix check is case-sensitive, so a file ending in ".XAML" is
                        // skipped.
                        if (fileName.EndsWith(".xaml"))
                        {
                            modifiedFile = false;
                            
                            // Collects every line, converted or not, so the whole file can be
                            // rewritten in its original order.
                            List<String> modifiedlines = new List<String>();
                            string[] lines = File.ReadAllLines(fileName);
                            // True while still inside the root element's start tag, where the
                            // xmlns declarations are expected.
                            bool foundXmlns = true;

                            foreach (string line in lines)
                            {
                                string l = line;

                                // Are we done with the namespace declarations?
                                if (foundXmlns)
                                {
                                    // The first line holding '>' is taken to close the root tag,
                                    // skipping an XML declaration or comment line before it.
                                    // That line is still converted, and later lines are copied
                                    // unchanged.
                                    if (l.Contains('>') && !l.TrimStart().StartsWith("<?") && !l.TrimStart().StartsWith("<!--"))
                                    {
                                        foundXmlns = false;
                                    }

                                    if (l.Contains("xmlns:"))
                                    {

                                        // Every namespace is tried against the same line, and
                                        // because l is updated in place, each entry sees the
                                        // conversions made by earlier ones.
                                        foreach (string n in namespaces)
                                        {
                                            // If we are removing "using:" declarations, ...
                                            if (useXmlns)
                                            {
                                                string s = "=\"using:" + n;

                                                if (l.Contains(s))
                                                {
                                                    // i lands on the opening quote of the attribute
                                                    // value, one past the '=' that IndexOf finds, and j
                                                    // on the closing quote found after it.
                                                    int i = l.IndexOf(s) + 1;
                                                    int j = l.IndexOf("\"", i + 1);

                                                    if (i > -1 && j > -1)
                                                    {
                                                        // For xmlns:local="using:MyApp.Views" and namespace
                                                        // MyApp, xmlnsValue is "\"using:MyApp.Views",
                                                        // keeping the opening quote but not the closing one;
                                                        // the next lines build
                                                        // "\"clr-namespace:MyApp.Views;assembly=MyApp.Views",
                                                        // reusing the full namespace as the assembly name.
                                                        string xmlnsValue = l.Substring(i, j - i);
                                                        string fixedValue = xmlnsValue.Substring(xmlnsValue.IndexOf(':') + 1);
                                                        fixedValue = "\"clr-namespace:" + fixedValue + ";assembly=" + fixedValue;

                                                        // Replace changes every copy of that text in the
                                                        // line, though only the first match of s was
                                                        // located.
                                                        l = l.Replace(xmlnsValue, fixedValue);
                                                        modifiedFile = true;
                                                    }
                                                }
                                            }

                                            // We are removing "clr-namespace:" declarations
                                            else
                                            {
                                                // The match includes the '=' and opening quote, so
                                                // only attribute values that begin with
                                                // clr-namespace: and the given prefix qualify.
                                                string s = "=\"clr-namespace:" + n;

                                                if (l.Contains(s))
                                                {
                                                    int i = l.IndexOf(s) + 1;
                                                    int j = l.IndexOf("\"", i + 1);

                                                    if (i > -1 && j > -1)
                                                    {
                                                        string xmlnsValue = l.Substring(i, j - i);

                                                        // The namespace after the colon becomes the using
                                                        // target, and any assembly part after ';' is dropped.
                                                        // For example,
                                                        // "\"clr-namespace:Foo.Bar;assembly=Foo" becomes
                                                        // "\"using:Foo.Bar".
                                                        string fixedValue = "\"using:" + xmlnsValue.Substring(xmlnsValue.IndexOf(':') + 1).Split(';')[0];

                                                        l = l.Replace(xmlnsValue, fixedValue);
                                                        modifiedFile = true;

                                                    }
                                                }
                                            }
                                        }

                                    }

                                }

                                // Lines after the root tag are added unchanged, since the
                                // conversion above runs only while foundXmlns is true.
                                modifiedlines.Add(l);
                            }

                            if (modifiedFile)
                            {
                                // WriteAllLines ends each line with the platform newline, so a
                                // rewritten file's original line endings may change; files with no
                                // conversion are never written.
                                File.WriteAllLines(fileName, modifiedlines);
                                Console.WriteLine("CleanUsingXmlns updated file: {0}", fileName);
                            }

                        }
                    }
                }
            }
        }
    }
}
