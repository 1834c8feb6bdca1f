using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Receipt.Tests
{
    /// <summary>
    /// Runs the program on an input file, with the printer stand-in working in a folder of the
    /// test's own (the current directory, or ELZABDR_DIR for a child process).
    /// </summary>
    class Printer
    {
        public string folder = Directory.CreateTempSubdirectory("receipt").FullName;
        public int exitCode;
        public XElement answer;
        public string errorOutput;

        public static string File(string folder, string input)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string path = Path.Combine(folder, "input.txt");
            System.IO.File.WriteAllText(path, input.Replace('|', '\t'), Encoding.GetEncoding(852));
            return path;
        }

        /// <summary>
        /// Fields of the input are separated by '|' here, and written with tabs.
        /// </summary>
        public Printer Run(string input, string operatorInput = "")
        {
            string file = File(this.folder, input);
            StringWriter output = new StringWriter(), error = new StringWriter();
            Directory.SetCurrentDirectory(this.folder);
            Console.SetOut(output);
            Console.SetError(error);
            Console.SetIn(new StringReader(operatorInput));
            this.exitCode = Program.Main(new[] { file });
            this.answer = XElement.Parse(output.ToString());
            this.errorOutput = error.ToString();
            return this;
        }

        /// <summary>
        /// Runs the program as a child process with the stand-in's settings in its environment.
        /// </summary>
        public Printer RunProcess(string input, string name, string value)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Receipt.dll"), File(this.folder, input) });
            start.RedirectStandardOutput = true;
            start.Environment["ELZABDR_DIR"] = this.folder;
            start.Environment[name] = value;
            using (Process process = Process.Start(start))
            {
                this.answer = XElement.Parse(process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                this.exitCode = process.ExitCode;
            }
            return this;
        }

        public string Paper(string name = "paper.txt")
        {
            string path = Path.Combine(this.folder, name);
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : "";
        }

        public string Value(string key, int report = 0)
        {
            return (string)this.answer.Elements("report").ElementAt(report).Element(key);
        }
    }
}
