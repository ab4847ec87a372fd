/*
 * Reads standard input until it ends, splits each line into words, and looks up the first word by
 * reflection among the interface's public methods. The remaining words are converted to that
 * method's parameter types, and the method is invoked on the one shared instance. A failure prints
 * as "name !! Type: message" and the loop moves on to the next line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using zenteVia;

namespace Host
{
    /// <summary>
    /// Plays the host application: creates LoginManager once and calls the IBelnezoLoginInterface
    /// method named on each line of standard input, followed by its arguments (an argument in
    /// "double" or 'single' quotes may hold spaces), printing what each returns. "RegisterFunction" runs the COM registration.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main()
        {
            IBelnezoLoginInterface loginManager = new LoginManager();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Each match fills exactly one group: 1 for a single-quoted run, 2 for a
                // double-quoted one, 3 for a bare token. For example, Login 'a b' "c" gives Login,
                // a b and c. An empty pair '' still yields an empty word.
                List<string> words = Regex.Matches(line, "'([^']*)'|\"([^\"]*)\"|(\\S+)").Cast<Match>()
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value).ToList();
                if (words.Count == 0 || words[0].StartsWith("#"))
                    continue;
                try
                {
                    Console.WriteLine(words[0] + " => " + Call(loginManager, words[0], words.Skip(1).ToArray()));
                }
                catch (Exception e)
                {
                    // Invoke wraps anything the called method throws in TargetInvocationException,
                    // so the inner exception is reported instead.
                    Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Console.WriteLine(words[0] + " !! " + cause.GetType().Name + ": " + cause.Message);
                }
            }
            return 0;
        }

        static string Call(IBelnezoLoginInterface loginManager, string name, string[] args)
        {
            if (name == "RegisterFunction")
            {
                LoginManager.RegisterFunction(typeof(LoginManager));
                return "registered";
            }
            // When several methods share a name, the first one GetMethods returns is used.
            MethodInfo method = typeof(IBelnezoLoginInterface).GetMethods()
                .FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (method == null)
                throw new ArgumentException("no such method: " + name);
            ParameterInfo[] parameters = method.GetParameters();
            // Words missing at the end fall back to declared defaults, and extra words are
            // ignored. Convert.ChangeType parses each string with the current culture and throws
            // for types it cannot convert.
            object[] values = parameters.Select((p, i) => i < args.Length
                ? Convert.ChangeType(args[i], p.ParameterType)
                : (p.HasDefaultValue ? p.DefaultValue : throw new ArgumentException("missing argument: " + p.Name))).ToArray();
            object result = method.Invoke(loginManager, values);
            if (method.ReturnType == typeof(void))
                return "(done)";
            if (result == null)
                return "(null)";
            return result is string || result is bool || result is int ? result.ToString() : JsonConvert.SerializeObject(result);
        }
    }
}
