/*
 * Runs the game in real time while a background thread feeds standard input lines into a blocking
 * queue. The main loop runs a queued command when there is one, and otherwise steps a frame, so
 * the game keeps moving while input is idle. It ends on a quit request, or once input has closed
 * and every queued line has run, then stops the host.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Host {
    /// <summary>
    /// The start: runs the game in real time and reads commands from standard input, one a line.
    /// </summary>
    static class Program {
        static void Main () {
            var host = new GameHost { RealTime = true };
            host.Start ();
            var commands = new BlockingCollection<string> ();
            var reader = new Thread (() => {
                string line;
                while ((line = Console.ReadLine ()) != null) {
                    commands.Add (line);
                }
                commands.CompleteAdding ();
            });
            // A background thread does not keep the process alive once Main returns.
            reader.IsBackground = true;
            reader.Start ();
            // IsCompleted turns true only after CompleteAdding and an empty queue, so lines piped
            // in before end of input all run.
            while (!host.QuitRequested && !commands.IsCompleted) {
                string command;
                if (commands.TryTake (out command)) {
                    Console.WriteLine ("> " + command);
                    // Each command is echoed with "> " before its output.
                    Console.Write (host.Execute (command));
                } else {
                    host.Wait (GameHost.FrameTime);
                }
            }
            host.Stop ();
        }
    }
}
