/*
 * Reads a C# source file, compiles it in memory, takes the first exported type deriving from
 * Document and creates an instance of it. Begin must succeed before Render can produce output.
 * Compiled types are cached per path and last-write time, so an edited file is recompiled, while
 * an unchanged one reuses its type and only gets a fresh instance.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.CSharp;

namespace Dornebex.Noah.Lib.RawPrinter
{
    public class Template
    {
        public FileInfo TemplateFile { get; set; }

        private Document TemplateDocument { get; set; }

        /// <summary>
        /// Shared by every Template in the process; a key looks like "/t/a.cs,1000", the full path
        /// plus the file's last-write ticks.
        /// </summary>
        private static Dictionary<string, Type> documentCache = new Dictionary<string, Type>();

        public Template(string filename)
        {
            TemplateFile = new FileInfo(filename);
        }

        public bool Begin(out CompilerErrorCollection compileErrors)
        {
            compileErrors = null;
            // A missing file returns false with compileErrors still null, so callers must check
            // for null before reading errors.
            if (!TemplateFile.Exists) 
                return false;

            string templateFileKey = string.Format("{0},{1}", this.TemplateFile.FullName, this.TemplateFile.LastWriteTimeUtc.Ticks);
            if (documentCache.ContainsKey(templateFileKey))
            {
                // Code is cached
                TemplateDocument = Activator.CreateInstance(documentCache[templateFileKey]) as Document;
                return (TemplateDocument != null);
            }

            string code;
            using (var sr = new StreamReader(stream: this.TemplateFile.Open(FileMode.Open, FileAccess.Read, FileShare.Read), encoding: Encoding.UTF8))
            {
                code = sr.ReadToEnd();
            }

            var referenceAssembly = Assembly.GetExecutingAssembly().Location;
            // Passed as /lib so the bare DLL names referenced below are found in the framework
            // directory.
            var runtimeDir = RuntimeEnvironment.GetRuntimeDirectory().Trim(new char[] { Path.DirectorySeparatorChar });
            var providerOptions = new Dictionary<string, string> { { "CompilerVersion", "v4.0" } };
            using (var codeProvider = new CSharpCodeProvider(providerOptions))
            {
                var cp = new CompilerParameters()
                {
                    GenerateExecutable = false,
                    GenerateInMemory = true,
                    IncludeDebugInformation = true,
                    TreatWarningsAsErrors = false,
                    CompilerOptions = string.Format("/target:library /lib:{0}", runtimeDir)
                };

                cp.ReferencedAssemblies.Add("System.dll");
                cp.ReferencedAssemblies.Add("System.Core.dll");
                cp.ReferencedAssemblies.Add("Microsoft.CSharp.dll");
                cp.ReferencedAssemblies.Add("mscorlib.dll");
                // Referencing the running assembly lets template code derive from Document or
                // ZebraDocument.
                cp.ReferencedAssemblies.Add(referenceAssembly);

                var cr = codeProvider.CompileAssemblyFromSource(cp, code);
                compileErrors = cr.Errors;

                // Errors also holds the warnings, which stay there for the caller; only errors fail.
                if (cr.Errors.HasErrors)
                    return false;

                var assembly = cr.CompiledAssembly;
                var typeDocument = typeof(Document);
                // If the template defines several Document-derived types, the first one in
                // ExportedTypes order is used.
                var type = (from x in assembly.ExportedTypes where typeDocument.IsAssignableFrom(x) select x).FirstOrDefault();

                // Unlike the other failures, a template with no Document type throws instead of
                // returning false.
                if (type == null)
                    throw new Exception("No template found");

                var document = Activator.CreateInstance(type) as Document;
                // Any earlier entry under the same key is replaced, so Add cannot throw on a
                // duplicate.
                if (documentCache.ContainsKey(templateFileKey))
                {
                    documentCache.Remove(templateFileKey);
                }
                documentCache.Add(templateFileKey, type);

                TemplateDocument = Activator.CreateInstance(documentCache[templateFileKey]) as Document;
                return true;
            }
        }


        public byte[] Render(Data bindingData)
        {
            // Returns null when Begin has not been called or did not succeed.
            if (TemplateDocument == null) return null;

            byte[] output = TemplateDocument.Render(bindingData);
            return output;
        }
    }
}
