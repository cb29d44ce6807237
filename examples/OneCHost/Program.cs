// Stand-in for 1C:Enterprise: does 1C's part of loading the AddIn.Fw16Ecr add-in and no more.
// Creates the add-in, calls IInitDone.Init with a connection object of its own, RegisterExtensionAs,
// then runs one call per input line: "Method arg arg ...". An argument is a number, true/false,
// "quoted text", plain text, @file (the file's text, for the XML packages), $name (a value kept from
// an earlier call) or _name (an out-parameter whose value is kept as $name; "_" alone keeps nothing).
// Prints the return value and every out-parameter of each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Draveren.OneC;

namespace Draveren.Examples
{
    /// <summary>
    /// Receives the add-in's callbacks. Only external events and status lines are printed; the
    /// buffer-depth calls are accepted and ignored.
    /// </summary>
    class Connection : IAsyncEvent, IStatusLine
    {
        public void SetEventBufferDepth(int depth) { }
        public void GetEventBufferDepth(ref int depth) { }
        public void ExternalEvent(string source, string message, string data) { Console.WriteLine("event {0}: {1} {2}", source, message, data); }
        public void CleanBuffer() { }
        public void SetStatusLine(string statusLine) { Console.WriteLine("status: " + statusLine); }
        public void ResetStatusLine() { }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            // UTF-8 without a byte order mark, so redirected output does not start with a BOM.
            Console.OutputEncoding = new UTF8Encoding(false);
            var addIn = new Draveren.OneC.Ecr();
            ((IInitDone)addIn).Init(new Connection());
            var ext = (ILanguageExtender)addIn;
            // Starts as null; the add-in writes its extension name back through the ref parameter.
            string name = null;
            ext.RegisterExtensionAs(ref name);
            Console.WriteLine("extension: " + name);

            var values = new Dictionary<string, object>();
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                var tokens = new List<string>();
                // A quoted token keeps a leading quote mark so Value() returns it as text, even
                // when it looks like a number or a prefix form. The quoted text itself cannot
                // contain a quote.
                foreach (Match m in Regex.Matches(line, "\"([^\"]*)\"|(\\S+)"))
                    tokens.Add(m.Groups[1].Success ? "\"" + m.Groups[1].Value : m.Value);
                // Blank lines and lines whose first token starts with # are skipped.
                if (tokens.Count == 0 || tokens[0].StartsWith("#"))
                    continue;

                int num = -1, count = 0;
                object ret = null;
                object[] pars;
                try
                {
                    ext.FindMethod(tokens[0], ref num);
                    ext.GetNParams(num, ref count);
                    pars = new object[count];
                    // Parameters without a token stay null. Tokens beyond the method's parameter
                    // count are ignored.
                    for (int i = 0; i < count && i + 1 < tokens.Count; i++)
                        pars[i] = Value(tokens[i + 1], values);
                    // pars goes by ref so the add-in can write out-parameters back into the array
                    // printed below.
                    ext.CallAsFunc(num, ref ret, ref pars);
                }
                catch (Exception ex)
                {
                    // The inner exception's message is preferred when one is set, so the add-in's
                    // own error text is shown rather than a wrapper's.
                    Console.WriteLine("{0}: error: {1}", tokens[0], (ex.InnerException ?? ex).Message);
                    continue;
                }
                Console.WriteLine("{0} -> {1}", tokens[0], ret);
                for (int i = 0; i < count; i++)
                {
                    // A parameter with no token counts as "_": it is printed but not kept.
                    string token = i + 1 < tokens.Count ? tokens[i + 1] : "_";
                    if (!token.StartsWith("_"))
                        continue;
                    if (token.Length > 1)
                        values[token.Substring(1)] = pars[i];
                    Console.WriteLine("  [{0}] = {1}", i, pars[i]);
                }
            }
            input.Dispose();
            ((IInitDone)addIn).Done();
            return 0;
        }

        /// <summary>
        /// Prefix forms are checked before any parsing, and int before double, so "5" stays an int
        /// and "5.0" becomes a double.
        /// </summary>
        static object Value(string token, Dictionary<string, object> values)
        {
            int n;
            double d;
            bool b;
            if (token.StartsWith("\""))
                return token.Substring(1);
            if (token.StartsWith("_"))
                return null;
            // An unknown name throws KeyNotFoundException, which the caller reports as that call's
            // error.
            if (token.StartsWith("$"))
                return values[token.Substring(1)];
            if (token.StartsWith("@"))
                return File.ReadAllText(token.Substring(1));
            if (int.TryParse(token, out n))
                return n;
            // Invariant culture, so "1.5" parses with a dot whatever the system locale.
            if (double.TryParse(token, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                return d;
            if (bool.TryParse(token, out b))
                return b;
            return token;
        }
    }
}
