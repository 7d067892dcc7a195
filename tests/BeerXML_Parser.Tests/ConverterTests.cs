/*
 * Runs the recipe converter from the outside and checks the XML it writes. Most tests copy sample
 * files from the data folder beside the built program into a new temp folder. They then run the
 * program and load its output files to compare element values. The program is run in-process
 * through its entry point with console output captured, as a separate dotnet process, or through
 * ConsoleInterface methods called directly. Parallel test runs are turned off for the whole
 * assembly because Printed swaps the process-wide Console.Out, one test changes CurrentCulture,
 * and two tests write into the shared program folder.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

using Brewing.Transforms.RecToXML;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brewing.Tests
{
    /// <summary>
    /// The converter, started as a user or another program starts it
    /// </summary>
    public class ConverterTests
    {
        /// <summary>
        /// Folder of the converter assembly, whose data subfolder holds the samples; the
        /// no-argument and error-log tests also write straight into it.
        /// </summary>
        private static readonly string ProgramFolder = Path.GetDirectoryName(typeof(ConsoleInterface).Assembly.Location);

        /// <summary>
        /// Runs the action and returns what it printed
        /// </summary>
        internal static string Printed(Action run)
        {
            // The current writer is kept so the finally block can put it back even when run
            // throws; without that, later output would go into this discarded StringWriter.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(console);
            }
            // Reached only when run returns normally; an exception propagates after Console.Out
            // has been restored.
            return output.ToString();
        }

        /// <summary>
        /// Runs the program's entry point and returns what it printed
        /// </summary>
        private static string RunMain(params string[] args)
        {
            // Main is invoked by reflection with the args array wrapped as its single parameter,
            // so the program sees exactly these strings; an exception thrown inside Main arrives
            // wrapped in a TargetInvocationException.
            return Printed(() => typeof(ConsoleInterface).Assembly.EntryPoint.Invoke(null, new object[] { args }));
        }

        /// <summary>
        /// A new folder holding copies of the named sample files
        /// </summary>
        internal static string CopySamples(params string[] names)
        {
            // A GUID name gives every call its own folder, so tests never see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            foreach (string name in names)
            {
                // Copy throws if the named sample is missing from the data folder or already
                // present in the new folder.
                System.IO.File.Copy(Path.Combine(ProgramFolder, "data", name), Path.Combine(folder, name));
            }
            return folder;
        }

        /// <summary>
        /// Follows a slash-separated path of child names, taking the first match at each step, so
        /// "STYLE/NAME" reads element → STYLE → NAME; a missing element gives null, and the next
        /// step or .Value then throws NullReferenceException.
        /// </summary>
        private static string Value(XElement element, string path)
        {
            foreach (string name in path.Split('/'))
            {
                element = element.Element(name);
            }
            return element.Value;
        }

        [Fact]
        public void ConvertsOneRecipeIntoTheOutputFolder()
        {
            string folder = CopySamples("pale-ale.rec");
            string output = Path.Combine(folder, "out");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // InvariantCulture is read-only, so a clone is changed to use a comma decimal
            // separator; expected values such as "18.927" then show that numbers are written with
            // a period whatever the current culture.
            CultureInfo.CurrentCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator = ",";

            string printed;
            try
            {
                printed = RunMain(Path.Combine(folder, "pale-ale.rec"), "/suffix:_x", "/output:" + output);
            }
            finally
            {
                // Restored in finally so a failed run cannot leave the comma culture in place for
                // later tests.
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Contains("Processing in Single File Mode", printed);
            // The output name is the input's base name plus the /suffix value, placed in the
            // /output folder.
            XElement recipe = XDocument.Load(Path.Combine(output, "pale-ale_x.xml")).Root.Element("RECIPE");
            Assert.Equal("Test Pale Ale", Value(recipe, "NAME"));
            Assert.Equal("All Grain", Value(recipe, "TYPE"));
            Assert.Equal("American Pale Ale", Value(recipe, "STYLE/NAME"));
            Assert.Equal("Pale Ale", Value(recipe, "STYLE/CATEGORY"));
            Assert.Equal("A", Value(recipe, "STYLE/STYLE_LETTER"));
            Assert.Equal("BJCP", Value(recipe, "STYLE/STYLE_GUIDE"));
            Assert.Equal("18.927", Value(recipe, "BATCH_SIZE"));
            Assert.Equal("24.6051", Value(recipe, "BOIL_SIZE"));
            Assert.Equal("60.00", Value(recipe, "BOIL_TIME"));
            Assert.Equal("72", Value(recipe, "EFFICIENCY"));
            Assert.Equal(new[] { "Cascade", "Centennial", "Amarillo" }, recipe.Element("HOPS").Elements("HOP").Select(h => Value(h, "NAME")));
            Assert.Equal(new[] { "Boil", "First Wort", "Aroma" }, recipe.Element("HOPS").Elements("HOP").Select(h => Value(h, "USE")));
            Assert.Equal(new[] { "Pellet", "Whole", "Plug" }, recipe.Element("HOPS").Elements("HOP").Select(h => Value(h, "FORM")));
            // A path through repeated elements reads only the first one, here the first hop.
            Assert.Equal("0.0283", Value(recipe, "HOPS/HOP/AMOUNT"));
            Assert.Equal(new[] { "4.0823", "0.4536" }, recipe.Element("FERMENTABLES").Elements("FERMENTABLE").Select(f => Value(f, "AMOUNT")));
            Assert.Equal(new[] { "Yes", "No" }, recipe.Element("FERMENTABLES").Elements("FERMENTABLE").Select(f => Value(f, "RECOMMENDED_MASH")));
            Assert.Equal("Fining", Value(recipe, "MISCS/MISC/TYPE"));
            Assert.Equal("1.0000", Value(recipe, "MISCS/MISC/AMOUNT"));
            Assert.Equal("Clarity", Value(recipe, "MISCS/MISC/USE_FOR"));
            Assert.Equal("Wyeast", Value(recipe, "YEASTS/YEAST/LABORATORY"));
            Assert.Equal("Liquid", Value(recipe, "YEASTS/YEAST/FORM"));
            Assert.Equal("Low", Value(recipe, "YEASTS/YEAST/FLOCCULATION"));
            Assert.Equal("75.0000", Value(recipe, "YEASTS/YEAST/ATTENUATION"));
            Assert.Equal("7.2000", Value(recipe, "WATERS/WATER/PH"));
            Assert.Equal("Dry and crisp.", Value(recipe, "NOTES"));
            Assert.Equal("1.0520", Value(recipe, "OG"));
        }

        [Fact]
        public void ConvertsAFolderIntoANewOutputFolder_SessionsOnlyWhenAsked()
        {
            string folder = CopySamples("pale-ale.rec", "stepped.rec", "extract.rec", "pale-ale.brw");
            string output = Path.Combine(folder, "out");

            // The .brw session file sits in the same folder, yet only the three .rec files are
            // counted when /processSessions is absent.
            Assert.Contains("Converting 3 recipe files", RunMain(folder, "/output:" + output));
            // Without /suffix the names carry no suffix; sorting makes the check independent of
            // the order the file system lists files in.
            Assert.Equal(new[] { "extract.xml", "pale-ale.xml", "stepped.xml" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));

            RunMain(folder, "/output:" + output, "/suffix:_y", "/processSessions");
            XElement session = XDocument.Load(Path.Combine(output, "pale-ale_Session_y.xml")).Root.Element("RECIPE");
            Assert.Equal("Test Pale Ale Brew Day", Value(session, "NAME"));
            // 7 = the three plain files from the first run, plus three _y recipe files and one
            // _Session_y file from the second.
            Assert.Equal(7, Directory.GetFiles(output).Length);
        }

        [Fact]
        public void WithoutAFileConvertsTheRecipesInTheProgramFolder()
        {
            // With no arguments the program converts the .rec files in its own folder, so the
            // sample is copied there, overwriting any earlier copy, and both files are deleted in
            // finally.
            string recipe = Path.Combine(ProgramFolder, "pale-ale.rec");
            string converted = Path.Combine(ProgramFolder, "pale-ale.xml");
            System.IO.File.Copy(Path.Combine(ProgramFolder, "data", "pale-ale.rec"), recipe, true);
            try
            {
                Assert.Contains("Converting 1 recipe files", RunMain());
                Assert.Equal("Test Pale Ale", Value(XDocument.Load(converted).Root, "RECIPE/NAME"));
            }
            finally
            {
                System.IO.File.Delete(recipe);
                System.IO.File.Delete(converted);
            }
        }

        [Fact]
        public void AWrongPathOrABadCommandLineConvertsNothing()
        {
            string folder = CopySamples("pale-ale.rec");
            string output = Path.Combine(folder, "out");

            Assert.Contains("Please enter a valid File or Directory for conversion", RunMain(Path.Combine(folder, "no", "such.rec"), "/output:" + output));

            // A "/?" anywhere on the line prints the usage instead of converting; the later checks
            // confirm no output folder was made and the sample folder still holds only its one
            // file.
            string printed = RunMain("/?", Path.Combine(folder, "pale-ale.rec"), "/output:" + output);
            Assert.Contains("/suffix:<string>  Suffix to append to the convert files ie. _Converted", printed);
            Assert.DoesNotContain("Processing", printed);
            Assert.False(Directory.Exists(output));
            Assert.Single(Directory.GetFiles(folder));
        }

        [Fact]
        public void ADamagedFileIsLoggedInTheProgramFolder()
        {
            string log = Path.Combine(ProgramFolder, "ErrorLog.log");
            // Removing any old log first means the final assertion can pass only on text written
            // by this run.
            System.IO.File.Delete(log);
            string folder = CopySamples("truncated.rec");

            // A separate process gives a real exit code and its own output streams to check.
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(typeof(ConsoleInterface).Assembly.Location);
            start.ArgumentList.Add(Path.Combine(folder, "truncated.rec"));
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process program = Process.Start(start))
            {
                // Both streams are read to the end before WaitForExit, since waiting first could
                // block while the program waits on a full pipe.
                program.StandardOutput.ReadToEnd();
                program.StandardError.ReadToEnd();
                program.WaitForExit();
                Assert.NotEqual(0, program.ExitCode);
            }

            // The log is written in the program folder, not next to the damaged input.
            Assert.Contains("System.IO.EndOfStreamException", System.IO.File.ReadAllText(log));
        }

        [Fact]
        public void AnotherProgramConvertsAFolderOrOneFile()
        {
            string folder = CopySamples("pale-ale.rec", "pale-ale.brw");
            string output = Path.Combine(folder, "out");

            // With true as the last argument the session file is converted too, and both outputs
            // take the "_e" suffix.
            new ConsoleInterface().RunCommandLineExternal(folder, output, "_e", true);
            Assert.True(System.IO.File.Exists(Path.Combine(output, "pale-ale_e.xml")));
            Assert.True(System.IO.File.Exists(Path.Combine(output, "pale-ale_Session_e.xml")));

            // Converts only the one given file, writing it into the folder passed, here the input
            // folder itself.
            new ConsoleInterface().ProcessFile(new FileInfo(Path.Combine(folder, "pale-ale.rec")), folder, "_f");
            Assert.Equal("Test Pale Ale", Value(XDocument.Load(Path.Combine(folder, "pale-ale_f.xml")).Root, "RECIPE/NAME"));
        }

        [Fact]
        public void WriteMash_ListedStepsSimpleRestsOrNoneForAnExtract()
        {
            string folder = CopySamples("stepped.rec", "pale-ale.rec", "extract.rec");
            byte[] decoction = System.IO.File.ReadAllBytes(Path.Combine(folder, "stepped.rec"));
            // the step's Type byte follows its 255-byte name, and RestTime follows Type and three int temperatures
            int sacc = Encoding.ASCII.GetString(decoction).IndexOf("Sacc Rest");
            // Setting Type to 2 makes the step come out as a Decoction, and writing 120 into
            // RestTime's first byte gives the STEP_TIME of 120.00 checked below.
            decoction[sacc + 255] = 2;
            decoction[sacc + 268] = 120;
            System.IO.File.WriteAllBytes(Path.Combine(folder, "decoction.rec"), decoction);
            // Null output and suffix write each result beside its input under a plain name; false
            // leaves session files out.
            new ConsoleInterface().RunCommandLineExternal(folder, null, null, false);

            XElement stepped = XDocument.Load(Path.Combine(folder, "stepped.xml")).Root.Element("RECIPE").Element("MASH");
            Assert.Equal("Two Step Wheat", Value(stepped, "NAME"));
            XElement[] steps = stepped.Element("MASH_STEPS").Elements("MASH_STEP").ToArray();
            Assert.Equal(new[] { "Protein Rest", "Sacc Rest" }, steps.Select(s => Value(s, "NAME")));
            Assert.Equal(new[] { "Infusion", "Temperature" }, steps.Select(s => Value(s, "TYPE")));
            Assert.Equal("1.2500", Value(steps[0], "WATER_GRAIN_RATIO"));
            Assert.Equal("55.00", Value(steps[0], "INFUSE_TEMP"));
            Assert.Equal("68.00", Value(steps[1], "STEP_TEMP"));
            Assert.Equal("67.00", Value(steps[1], "END_TEMP"));
            Assert.Equal("20.00", Value(stepped, "GRAIN_TEMP"));
            XElement[] hops = stepped.Parent.Element("HOPS").Elements("HOP").ToArray();
            // The second hop is written as a dry hop with a time of -3.00.
            Assert.Equal(new[] { "-3.00", "Dry Hop" }, new[] { Value(hops[1], "TIME"), Value(hops[1], "USE") });

            XElement decocted = XDocument.Load(Path.Combine(folder, "decoction.xml")).Root.Element("RECIPE").Element("MASH").Element("MASH_STEPS").Elements().Last();
            Assert.Equal(new[] { "Decoction", "0.0000", "120.00" }, new[] { Value(decocted, "TYPE"), Value(decocted, "DECOCTION_AMT"), Value(decocted, "STEP_TIME") });

            XElement simple = XDocument.Load(Path.Combine(folder, "pale-ale.xml")).Root.Element("RECIPE").Element("MASH");
            // pale-ale.rec lists no mash steps, and its output gets these three simple rests
            // instead.
            Assert.Equal(new[] { "Protien Rest", "Saccharification Rest", "Mash Out" }, simple.Element("MASH_STEPS").Elements("MASH_STEP").Select(s => Value(s, "NAME")));
            Assert.Equal(new[] { "50.00", "67.00", "76.00" }, simple.Element("MASH_STEPS").Elements("MASH_STEP").Select(s => Value(s, "STEP_TEMP")));

            XElement extract = XDocument.Load(Path.Combine(folder, "extract.xml")).Root.Element("RECIPE").Element("MASH");
            // An extract recipe still gets a MASH_STEPS element, but with no children.
            Assert.Empty(extract.Element("MASH_STEPS").Elements());
        }
    }
}
