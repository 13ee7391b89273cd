// Stand-in for the Java side of Mono.Android: java.lang, java.io, java.util.regex and Java.Interop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Java.Lang
{
    public class Object
    {
        readonly object value;

        public Object() { }

        Object(object value) { this.value = value; }

        public static implicit operator Object(string value) => new Object(value);
        public static implicit operator Object(Object[] value) => value == null ? null : new Object(value);

        public T[] ToArray<T>() => (T[])value;

        public override string ToString() => value?.ToString() ?? base.ToString();
    }

    public static class JavaSystem
    {
        static readonly Dictionary<string, string> properties = new Dictionary<string, string>
        {
            ["http.agent"] = "Dalvik/2.1.0 (Linux; U; Android 13; stand-in device)",
        };

        /// <summary>
        /// This stub knows only http.agent and gives null for any other name, where Java defines
        /// many standard properties.
        /// </summary>
        public static string GetProperty(string name) => properties.TryGetValue(name, out var value) ? value : null;

        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }

        public string Path { get; }

        public override string ToString() => Path;
    }

    public class FileOutputStream : Java.Lang.Object, IDisposable
    {
        readonly FileStream stream;

        public FileOutputStream(File file) { stream = new FileStream(file.Path, FileMode.Create); }

        public void Write(byte[] buffer) => stream.Write(buffer, 0, buffer.Length);

        public void Dispose() => stream.Dispose();
    }
}

namespace Java.Util.Regex
{
    [Flags]
    public enum RegexOptions { Multiline = 8, Dotall = 32, UnicodeCase = 64 }

    public class Pattern : Java.Lang.Object
    {
        readonly System.Text.RegularExpressions.Regex regex;

        Pattern(System.Text.RegularExpressions.Regex regex) { this.regex = regex; }

        /// <summary>UnicodeCase only matters with case-insensitive matching, which .NET does for all of Unicode.</summary>
        public static Pattern Compile(string regex, RegexOptions flags)
        {
            var options = System.Text.RegularExpressions.RegexOptions.None;
            if (flags.HasFlag(RegexOptions.Dotall))
                options |= System.Text.RegularExpressions.RegexOptions.Singleline;
            if (flags.HasFlag(RegexOptions.Multiline))
                options |= System.Text.RegularExpressions.RegexOptions.Multiline;
            // .NET's regex engine parses the pattern, and its syntax differs from java.util.regex
            // in places.
            return new Pattern(new System.Text.RegularExpressions.Regex(regex, options));
        }

        public Matcher Matcher(string input) => new Matcher(regex, input);
    }

    public class Matcher : Java.Lang.Object
    {
        readonly System.Text.RegularExpressions.Regex regex;
        readonly string input;
        Match match;

        internal Matcher(System.Text.RegularExpressions.Regex regex, string input)
        {
            this.regex = regex;
            this.input = input;
        }

        public bool Find()
        {
            match = match == null ? regex.Match(input) : match.NextMatch();
            return match.Success;
        }

        /// <summary>
        /// In this stub, Group throws NullReferenceException before any Find and gives an empty
        /// string after a failed Find; Java throws IllegalStateException in both cases.
        /// </summary>
        public string Group() => match.Value;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute { }
}
