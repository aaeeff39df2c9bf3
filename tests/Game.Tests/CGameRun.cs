using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Monastery2.Tests
{
    /// <summary>
    /// Runs the program's Main on an input script and gives what it printed. A script line "!buy"
    /// is the test's own call that marks the game bought.
    /// </summary>
    internal static class CGameRun
    {
        private class CScriptReader : TextReader
        {
            private Queue<string> mLines;

            public CScriptReader(IEnumerable<string> lines)
            {
                mLines = new Queue<string>(lines);
            }

            public override string ReadLine()
            {
                while (mLines.Count > 0)
                {
                    string line = mLines.Dequeue();
                    if (line != "!buy")
                    {
                        return line;
                    }
                    Engine.CPlatform.MarkGameBoughtForTest();
                }
                return null;
            }
        }

        // A fresh save folder for the runs that follow.
        public static void NewSaveFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_SAVE_DIR", folder);
        }

        public static string Run(params string[] lines)
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            StringWriter screen = new StringWriter();
            try
            {
                Console.SetIn(new CScriptReader(lines));
                Console.SetOut(screen);
                typeof(CMainMenu).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return screen.ToString();
        }

        // Runs with a content file of the program changed, then puts it back.
        public static string RunWithContent(string file, Func<string, string> change, params string[] lines)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Content", file);
            string original = File.ReadAllText(path);
            try
            {
                File.WriteAllText(path, change(original));
                return Run(lines);
            }
            finally
            {
                File.WriteAllText(path, original);
            }
        }

        // The lines of the last "show" that hold the given text.
        public static string LastLine(string screen, string text)
        {
            string[] lines = screen.Split('\n');
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                if (lines[i].Contains(text))
                {
                    return lines[i].TrimEnd();
                }
            }
            return null;
        }
    }
}
