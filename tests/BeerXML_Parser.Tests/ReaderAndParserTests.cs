/*
 * Tests the parts beneath the converter on their own: Convert.ReadProMash reading a sample
 * recipe's binary records into a File, the null handling of the fixed-width MyString, and
 * Parser.ParseArgumentsWithUsage filling a switches object or printing usage. Parser output is
 * captured through ConverterTests.Printed so rejected lines can be checked for the usage text.
 */
using System.IO;
using Xunit;

using Brewing.CommandLineParser;
using Brewing.FileLayout.Promash;
using Brewing.Transforms.RecToXML;

namespace Brewing.Tests
{
    public class ReaderAndParserTests
    {
        [Fact]
        public void ReadProMash_ReadsEveryRecordOfARecipe()
        {
            string folder = ConverterTests.CopySamples("pale-ale.rec");
            Brewing.FileLayout.Promash.File recipe;
            using (MyBinReader br = new MyBinReader(System.IO.File.OpenRead(Path.Combine(folder, "pale-ale.rec"))))
            {
                recipe = new Brewing.Transforms.RecToXML.Convert().ReadProMash(br);
                // Exactly one byte remains unread, which pins where ReadProMash stops in the
                // stream.
                Assert.Equal(1, br.BaseStream.Length - br.BaseStream.Position);
            }

            Assert.Equal("Test Pale Ale", recipe.Header.Name.ToString());
            Assert.Equal(52.0f, recipe.Header.Gravity);
            // Efficiency is read as the fraction 0.72, while the converted XML shows 72.
            Assert.Equal(0.72f, recipe.Header.Efficiency);
            Assert.Equal(60, recipe.Header.BoilTime);
            Assert.Equal("American Pale Ale", recipe.Style.SubCatName.ToString());
            Assert.Equal("Pale Ale", recipe.Style.CatName.ToString());
            Assert.Equal(10, recipe.Style.CatNumber);
            Assert.Equal("A", recipe.Style.SubCatLetter.RemoveEscape());
            Assert.Equal(1, recipe.Style.Guidelines);
            Assert.Equal(3, recipe.Hops.Length);
            Assert.Equal(9.0f, recipe.Hops[1].ActualAA);
            Assert.Equal(61, recipe.Hops[1].BoilTime);
            Assert.Equal(2, recipe.Fermentables.Length);
            Assert.Equal(9.0f, recipe.Fermentables[0].Amount);
            Assert.Equal("Irish Moss", recipe.MiscIngredients[0].Name.ToString());
            Assert.Equal(3, recipe.MiscIngredients[0].MeasurementUnits);
            Assert.Equal("1056", recipe.Yeast.CatNumber.ToString());
            Assert.Equal(77u, recipe.Yeast.AttenHigh);
            Assert.Equal(2, recipe.Yeast.Flocculation);
            Assert.Equal(40.0f, recipe.Water.Bicarbonate);
            Assert.Equal(152u, recipe.Mash.saccharification_rest_temp);
            Assert.Equal(12.5f, recipe.Mash.mash_in_qt);
            // The record holds 50 step slots while MashSteps is 0, so slot count and listed-step
            // count differ.
            Assert.Equal(0u, recipe.Mash.MashSteps);
            Assert.Equal(50, recipe.Mash.steps.Length);
        }

        [Fact]
        public void MyString_CutsAtTheFirstNullOrRemovesTheNulls()
        {
            // ToString stops at the first null, while RemoveEscape drops every null and keeps the
            // rest, so "\0A" gives "" and "A".
            MyString field = new MyString(55);
            field[0] = "Pale Ale\0 Ale\0\0";
            Assert.Equal("Pale Ale", field.ToString());
            Assert.Equal("Pale Ale Ale", field.RemoveEscape());

            MyString letter = new MyString(2);
            letter[0] = "\0A";
            Assert.Equal("", letter.ToString());
            Assert.Equal("A", letter.RemoveEscape());
        }

        /// <summary>
        /// A switches class with one required named argument, used to check rejection when it is
        /// missing or a stray positional value is given.
        /// </summary>
        private class NameOnly
        {
            [Argument(ArgumentType.Required, HelpText = "Needed")]
            public string name;
        }

        private static bool Parse(object switches, out string printed, params string[] args)
        {
            bool parsed = false;
            // parsed is assigned inside the lambda because Printed only takes an action and
            // returns the printed text.
            printed = ConverterTests.Printed(() => parsed = Parser.ParseArgumentsWithUsage(args, switches));
            return parsed;
        }

        [Fact]
        public void Parser_FillsTheSwitchesOfAGoodCommandLine()
        {
            CommandLineArgs switches = new CommandLineArgs();
            string printed;

            // Both "/" and "-" prefixes are accepted, and a path starting with "/" is still taken
            // as the file rather than a switch.
            Assert.True(Parse(switches, out printed, "/home/me/beer.rec", "/suffix:_c", "-output:/tmp/out", "/processSessions"));
            Assert.Equal("/home/me/beer.rec", switches.files);
            Assert.Equal("_c", switches.suffix);
            Assert.Equal("/tmp/out", switches.output);
            Assert.True(switches.processSessions);
            Assert.Equal("", printed);

            // A trailing "-" turns the flag off on the same reused object.
            Assert.True(Parse(switches, out printed, "-processSessions-"));
            Assert.False(switches.processSessions);
        }

        [Fact]
        public void Parser_RejectsBadCommandLinesWithTheUsage()
        {
            // In order: unknown switch, repeated suffix, two positional files, suffix with no
            // value, empty value, value on a flag, and help.
            string[][] badLines =
            {
                new[] { "-bogus" },
                new[] { "/suffix:a", "/suffix:b", "pale-ale.rec" },
                new[] { "one.rec", "two.rec" },
                new[] { "/suffix" },
                new[] { "/suffix:" },
                new[] { "/processSessions:yes" },
                new[] { "-?" },
            };
            foreach (string[] line in badLines)
            {
                string printed;
                Assert.False(Parse(new CommandLineArgs(), out printed, line));
                Assert.Contains("/processSessions[+|-]  Would you like to convert the brewing session files as well as the recipes.", printed);
            }
            // The first line adds an unexpected positional value; the empty line omits the
            // required switch.
            foreach (string[] line in new[] { new[] { "/name:x", "beer.rec" }, new string[0] })
            {
                string printed;
                Assert.False(Parse(new NameOnly(), out printed, line));
                Assert.Contains("/name:<string>  Needed", printed);
            }
        }
    }
}
