// Stand-in for a phone's screen and touch on a terminal: reads commands (tap, type, pick, date, time, slide, back,
// menu, ok, cancel, screen, wait, quit) and prints the screen after each one and whenever the page in front
// changes. It draws nothing.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;

namespace FormsHost
{
    public static partial class Phone
    {
        private const string Help = "commands: tap X | type X text | pick X item | date X yyyy-mm-dd | time X hh:mm | slide X | back | menu | ok | cancel | screen | wait N(ms) or wait X | quit   (X: AutomationId, x:Name or visible text; \"quoted\" when it has spaces; X[2] = second match)";

        /// <summary>Reads commands until "quit", the app closing or the end of input (which quits).</summary>
        public static void RunConsole(TextReader input, TextWriter output)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "FormsHost console" };
            reader.Start();
            bool echo = input != Console.In || Console.IsInputRedirected;
            object shown = null;
            Action print = () =>
            {
                output.WriteLine(Render());
                output.WriteLine();
                shown = FrontKey();
                output.Flush();
            };
            print();
            while (!HasQuit)
            {
                if (!lines.TryTake(out string line, 300))
                {
                    if (lines.IsCompleted) break;
                    if (!Equals(FrontKey(), shown)) print();
                    continue;
                }

                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#", StringComparison.Ordinal)) continue;
                if (echo) output.WriteLine("> " + line);
                note = null;
                try
                {
                    if (!Run(line, output)) break;
                    if (note != null) output.WriteLine(note);
                    if (!HasQuit) print();
                }
                catch (Exception e)
                {
                    output.WriteLine("error: " + (e is InvalidOperationException || e is FormatException ? e.Message : e.ToString()));
                    output.Flush();
                }
            }

            if (!HasQuit) Quit();
            output.WriteLine("(the app is closed)");
            output.Flush();
        }

        /// <summary>Runs one command line; false for quit.</summary>
        private static bool Run(string line, TextWriter output)
        {
            string rest = line.Trim();
            string command = Word(ref rest).ToLowerInvariant();
            switch (command)
            {
                case "tap": Tap(Target(ref rest)); break;
                case "type": Type(Target(ref rest), Unquote(rest)); break;
                case "pick": Pick(Target(ref rest), Unquote(rest)); break;
                case "date": Date(Target(ref rest), Unquote(rest)); break;
                case "time": Time(Target(ref rest), Unquote(rest)); break;
                case "slide": Slide(rest.Length == 0 ? null : Target(ref rest)); break;
                case "back": Back(); break;
                case "menu": Menu(); break;
                case "ok": Ok(); break;
                case "cancel": Cancel(); break;
                case "screen": WaitIdle(); break;
                case "quit": case "exit": return false;
                case "wait":
                    if (int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out int ms)) Thread.Sleep(ms);
                    else if (!WaitFor(Unquote(rest), IdleTimeout)) throw new InvalidOperationException("\"" + Unquote(rest) + "\" did not show up");
                    WaitIdle();
                    break;
                case "help": case "?": output.WriteLine(Help); break;
                default: throw new InvalidOperationException("unknown command \"" + command + "\"; " + Help);
            }

            return true;
        }

        /// <summary>What the user would notice as a new screen: the page in front and the open alert.</summary>
        private static object FrontKey() => Ready().Invoke(() => Tuple.Create(FrontChain().Count > 0 ? FrontChain()[FrontChain().Count - 1] : null, OpenAlert));

        private static string Target(ref string rest)
        {
            if (rest.StartsWith("\"", StringComparison.Ordinal))
            {
                int end = rest.IndexOf('"', 1);
                if (end < 0) throw new FormatException("missing closing quote");
                string quoted = rest.Substring(1, end - 1);
                rest = rest.Substring(end + 1).Trim();
                return quoted;
            }

            string word = Word(ref rest);
            if (word.Length == 0) throw new FormatException("the command needs a target; " + Help);
            return word;
        }

        private static string Word(ref string rest)
        {
            int space = rest.IndexOf(' ');
            string word = space < 0 ? rest : rest.Substring(0, space);
            rest = space < 0 ? string.Empty : rest.Substring(space + 1).Trim();
            return word;
        }

        private static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }
    }
}
