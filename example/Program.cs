/*
 * Compiles the label template named by the first argument, fills a Data dictionary from the
 * remaining name=value arguments, and writes the rendered bytes to standard output. Exit code 2
 * means no arguments, 1 a template that does not compile, 0 success.
 */
using System;
using System.CodeDom.Compiler;
using Dornebex.Noah.Lib.RawPrinter;

namespace Example
{
    /// <summary>
    /// Compiles a label template and writes the ZPL it renders for the name=value arguments.
    /// Usage: Example.exe TEMPLATE [name=value ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Example.exe TEMPLATE [name=value ...]");
                return 2;
            }

            var template = new Template(args[0]);
            if (!template.Begin(out var errors))
            {
                Console.Error.WriteLine("The template does not compile: " + args[0]);
                // Begin may leave errors null, and the empty collection covers that case.
                foreach (CompilerError error in errors ?? new CompilerErrorCollection())
                    Console.Error.WriteLine(error);
                return 1;
            }

            var data = new Data();
            for (int i = 1; i < args.Length; i++)
            {
                var split = args[i].IndexOf('=');
                // Splits at the first '=', so "a=b=c" gives name "a" and value "b=c". An argument
                // with no '=' or starting with '=' is skipped, and a repeated name keeps its last
                // value.
                if (split > 0)
                    data[args[i].Substring(0, split)] = args[i].Substring(split + 1);
            }

            var zpl = template.Render(data);
            using (var output = Console.OpenStandardOutput())
                output.Write(zpl, 0, zpl.Length);
            return 0;
        }
    }
}
