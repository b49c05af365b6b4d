// Stand-in for the game's own code (not the real game): plain behaviour, only what Skald and the example call.
// The console: commands register themselves when made; the host runs a typed line with Terminal.TryRunCommand.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public class ConsoleEventArgs
    {
        public Terminal Context;
        public string[] Args;
    }

    public class ConsoleCommand
    {
        public readonly string Command, Description;
        readonly Action<ConsoleEventArgs> m_action;

        public ConsoleCommand(string command, string description, Action<ConsoleEventArgs> action)
        {
            Command = command;
            Description = description;
            m_action = action;
            commands[command.ToLowerInvariant()] = this;
        }

        internal void Run(ConsoleEventArgs args) => m_action(args);
    }

    // Every command made so far, by name.
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    static Terminal s_current;

    void Awake()
    {
        s_current = this;
        InitTerminal();
    }

    void OnDestroy()
    {
        if (s_current == this) s_current = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitTerminal() => Console.WriteLine("[game] console ready, " + commands.Count + " commands");

    public void AddString(string text) => Console.WriteLine("[game] console: " + text);

    // Host: runs a typed line, as if entered in the console; false for an unknown command.
    public static bool TryRunCommand(string line)
    {
        Console.WriteLine("[game] console> " + line);
        var words = (line ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return false;
        if (!commands.TryGetValue(words[0].ToLowerInvariant(), out var command))
        {
            Console.WriteLine("[game] console: unknown command '" + words[0] + "'");
            return false;
        }
        command.Run(new ConsoleEventArgs { Context = s_current, Args = words });
        return true;
    }
}
