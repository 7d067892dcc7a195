/*
 * Command-line front end that turns ProMash recipe (.rec) files, and session (.brw) files on
 * request, into BeerXML files. Main fills CommandLineArgs through Parser, defaults the source to
 * the executable's own folder, prints a banner and calls RunCommandLine. RunCommandLine picks
 * single-file or directory mode, defaults and creates the output folder, and hands each file to
 * ProcessFile. ProcessFile reads the binary with Convert.ReadProMash through MyBinReader and
 * writes the result with BeerXMLWriter. Unhandled exceptions are appended to ErrorLog.log beside
 * the executable.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Diagnostics;


using Brewing.Transforms.RecToXML;
using Brewing.FileLayout.Promash;
using Brewing.CommandLineParser;

namespace Brewing.Transforms.RecToXML
{
    /// <summary>
    /// Field names are the switch names, matched case-sensitively, as in "/suffix:_Converted
    /// /output:out /processSessions recipes"; the argument given without a switch goes to files.
    /// </summary>
    public class CommandLineArgs
    {
        [DefaultArgument(ArgumentType.AtMostOnce, HelpText = "File or Directory to convert.  If no value is entered the application will process all the recipe files in the executing directory")]
        public string files;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Suffix to append to the convert files ie. _Converted")]
        public string suffix;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Directory to Output the files to.  If blank will output to same directory")]
        public string output;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Would you like to convert the brewing session files as well as the recipes.")]
        public bool processSessions;
    }

    public class ConsoleInterface
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Registered before parsing so that an exception anywhere later is logged; the process
            // still ends after the handler returns.
            Thread.GetDomain().UnhandledException += new UnhandledExceptionEventHandler(Application_UnhandledException);

            
            CommandLineArgs switches = new CommandLineArgs();
            // On a parse error or /?, the usage has already been printed and nothing is converted.
            if (!Parser.ParseArgumentsWithUsage(args, switches)) return;

            ConsoleInterface consoleInterface = new ConsoleInterface();

            // Reached only when no unswitched argument was given; RunCommandLineExternal doesn't
            // apply this default.
            if (switches.files == null)
            {
                switches.files = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            // The banner appears only after the arguments have parsed successfully.
            consoleInterface.WriteEgoString();
            consoleInterface.RunCommandLine(switches);
        }

        public static void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            WriteException((Exception)e.ExceptionObject);
        }

        private static void WriteException(Exception ex)
        {
            string errorMsg = "Unhandled Exception:\n\n" + ex.Message + "\n\n" + ex.GetType() + "\n\nStack Trace:\n" + ex.StackTrace + "\n\n";

            
            // AppendText creates the log if it is missing and appends otherwise, so entries
            // accumulate across runs.
            StreamWriter sw = System.IO.File.AppendText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ErrorLog.log"));
            sw.WriteLine(errorMsg);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Entry point for callers that skip argument parsing. filesToProcess must not be null,
        /// since new FileInfo(null) throws ArgumentNullException. A null output falls back to the
        /// source folder, and a null suffix adds nothing to file names.
        /// </summary>
        public void RunCommandLineExternal(string filesToProcess, string outputDirectory, string fileSuffix, bool processSessions)
        {
            CommandLineArgs cmdArgs = new CommandLineArgs();

            cmdArgs.files = filesToProcess;
            cmdArgs.output = outputDirectory;
            cmdArgs.suffix = fileSuffix;
            cmdArgs.processSessions = processSessions;

            RunCommandLine(cmdArgs);
        }

        internal void RunCommandLine(CommandLineArgs cmdArgs)
        {
            string conversionType = "System will convert recipe ";

            if (cmdArgs.processSessions)
            {
                conversionType += "and session ";
            }

            conversionType += "files";

            Console.WriteLine(conversionType);

            // Directory mode restarts this clock after creating the output folder, so the time it
            // reports covers the conversions.
            DateTime beginTime = DateTime.Now;

            // FileInfo.Exists is false for a directory, so a folder path falls through to the
            // Directory.Exists branch.
            FileInfo checkFileSystemObj = new FileInfo(cmdArgs.files);
            if (checkFileSystemObj.Exists)
            {
                Console.WriteLine("Processing in Single File Mode");
                Console.WriteLine("Converting {0}", checkFileSystemObj.Name);

                // A missing output defaults to the file's own folder; CreateDirectory does nothing
                // if the folder already exists.
                SetConversionValues(ref cmdArgs, checkFileSystemObj.DirectoryName);
                Directory.CreateDirectory(cmdArgs.output);

                ProcessFile(checkFileSystemObj, cmdArgs.output, cmdArgs.suffix);
            }
            else if (Directory.Exists(cmdArgs.files))
            {
                Console.WriteLine("Processing in Directory Mode");

                DirectoryInfo checkDirectoryObj = new DirectoryInfo(cmdArgs.files);

                SetConversionValues(ref cmdArgs, cmdArgs.files);

                Directory.CreateDirectory(cmdArgs.output);

                beginTime = DateTime.Now;

                // Only the top folder is searched; files in subfolders are not converted.
                FileInfo[] fileArray = checkDirectoryObj.GetFiles("*.rec");
                Console.WriteLine("Converting " + fileArray.Length + " recipe files");

                for (int i = 0; i < fileArray.Length; i++)
                {
                    // An exception from one file isn't caught here, so it ends the run and reaches
                    // the unhandled-exception log.
                    ProcessFile(fileArray[i], cmdArgs.output, cmdArgs.suffix);
                    Console.Write(".");
                }

                Console.WriteLine("");

                if (cmdArgs.processSessions)
                {
                    fileArray = checkDirectoryObj.GetFiles("*.brw");

                    Console.WriteLine("Converting " + fileArray.Length + " session files");

                    for (int i = 0; i < fileArray.Length; i++)
                    {
                        // The "_Session" prefix keeps a.brw from producing the same a.xml as
                        // a.rec; with suffix "_Converted" the output is a_Session_Converted.xml.
                        ProcessFile(fileArray[i], cmdArgs.output, "_Session" + cmdArgs.suffix);
                        Console.Write(".");
                    }

                    Console.WriteLine("");
                }

            }
            else
            {
                Console.WriteLine("Please enter a valid File or Directory for conversion");
                return;
            }

            DateTime endTime = DateTime.Now;
            TimeSpan elapsedTime = endTime.Subtract(beginTime);
            Console.WriteLine("Process Complete");
            // The cast truncates, so 2.9 seconds prints as 2.
            Console.WriteLine("Total Processing Time:  {0} seconds", (int)elapsedTime.TotalSeconds);
            Console.WriteLine("Output can be found in  {0}", cmdArgs.output);
        }

        private void SetConversionValues(ref CommandLineArgs cmdArgs, string directoryOfFileToProcess)
        {
            // Both null and empty mean that no output folder was given.
            if (cmdArgs.output == null || cmdArgs.output == String.Empty)
            {
                cmdArgs.output = directoryOfFileToProcess;
            }
        }

        private void RunUIMode()
        {
            Console.WriteLine("You must enter a file or directory to convert");
        }

        public void ProcessFile(FileInfo fileToConvert, string outputDirectory, string fileSuffix)
        {
            // br.Close below also closes this stream, releasing the source file before the XML is
            // written.
            FileStream fileReader = new FileStream(fileToConvert.FullName, FileMode.Open, FileAccess.Read);
            MyBinReader br = new MyBinReader(fileReader);

            Convert convert = new Convert();

            Brewing.FileLayout.Promash.File promashFile = convert.ReadProMash(br);
            br.Close();

            BeerXMLWriter bXMLWriter = new BeerXMLWriter();
            // Example: ipa.rec with suffix "_v2" and output "out" gives out\ipa_v2.xml; a null
            // suffix concatenates as empty text, giving out\ipa.xml.
            string newFileName = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(fileToConvert.FullName) + fileSuffix + ".xml");

            bXMLWriter.WriteBeerXMLFile(promashFile, newFileName);
        }

        private void WriteEgoString()
        {
            Console.WriteLine("");
            Console.WriteLine("ProMash to BeerXML Fer");
            Console.WriteLine("--'Beer recipes want to be free'");
            Console.WriteLine("");

            Console.WriteLine("Notes:  This tools does not convert the mash sections of files correctly.");
            Console.WriteLine("        Please post exceptions you may encounter at:");
            Console.WriteLine("        http://converter-site.example/promash-file-converter/");
            Console.WriteLine("");
            Console.WriteLine("Code Based on the work of Assorted Sources.  Thanks to everyone");
            Console.WriteLine("");

            Console.WriteLine("Application released under CCC-Attribution - Credit to the Free Beer Alliance");
            Console.WriteLine("");
        }
    }
}
