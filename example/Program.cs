using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

// The start: builds the level (Level.cs), then reads lines of keys and a time from standard input,
// holds the keys for that long as the player would, and prints what happened.
public static class Program
{
    const float Frame = 1f / 60f;

    public static int Main(string[] args)
    {
        Run(Console.In, Console.Out);
        return 0;
    }

    public static void Run(TextReader input, TextWriter output)
    {
        // The scripts' log lines go to `output`, each under the input line that caused it
        bool echo = Debug.Echo;
        Debug.Echo = false;
        try
        {
            Level.Load();
            int logged = PrintLog(output, 0);
            output.WriteLine("Level " + Level.SceneName + " loaded. " + Status());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                if (!float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                {
                    output.WriteLine("? " + line + "  (keys then seconds, e.g. \"D 0.5\" or \"wait 1\")");
                    continue;
                }
                var keys = new List<Key>();
                for (int i = 0; i < words.Length - 1; i++)
                    if (words[i] != "wait" && Enum.TryParse(words[i], true, out Key key)) keys.Add(key);
                Hold(keys, seconds);
                output.WriteLine("> " + line.Trim() + "  " + Status());
                logged = PrintLog(output, logged);
            }
        }
        finally { Debug.Echo = echo; }
    }

    // Prints the log lines from index `from` on; returns the new count.
    static int PrintLog(TextWriter output, int from)
    {
        lock (Debug.Logged)
        {
            for (int i = from; i < Debug.Logged.Count; i++) output.WriteLine("    " + Debug.Logged[i]);
            return Debug.Logged.Count;
        }
    }

    // The host's part of Unity's PlayerInput: key state for the scripts that poll the keyboard, and
    // the move, jump, dash and attack actions handed to the player's handlers while its PlayerInput is enabled.
    public static void Hold(IList<Key> keys, float seconds)
    {
        GameObject player = Level.Player;
        bool acting = player != null && player.GetComponent<PlayerInput>().enabled;
        var movement = acting ? player.GetComponent<Movement>() : null;
        var combat = acting ? player.GetComponent<PlayerCombat>() : null;
        foreach (var key in keys) Keyboard.current.SetKey(key, true);
        Vector2 move = new Vector2((keys.Contains(Key.D) ? 1 : 0) - (keys.Contains(Key.A) ? 1 : 0),
                                   (keys.Contains(Key.W) ? 1 : 0) - (keys.Contains(Key.S) ? 1 : 0));
        if (movement != null && move != Vector2.zero) Send(movement.MoveAction, move);
        if (movement != null && keys.Contains(Key.Space)) Send(movement.JumpAction, 1f);
        if (movement != null && keys.Contains(Key.K)) Send(movement.DashAction, 1f);
        if (combat != null && keys.Contains(Key.J)) Send(combat.AttackAction, 1f);
        Engine.Run(seconds, Frame);
        foreach (var key in keys) Keyboard.current.SetKey(key, false);
        if (movement != null && move != Vector2.zero) Release(movement.MoveAction, Vector2.zero);
        if (movement != null && keys.Contains(Key.Space)) Release(movement.JumpAction, 0f);
        if (movement != null && keys.Contains(Key.K)) Release(movement.DashAction, 0f);
        if (combat != null && keys.Contains(Key.J)) Release(combat.AttackAction, 0f);
        Engine.Step(Frame);
    }

    static void Send(Action<InputAction.CallbackContext> handler, object value)
    {
        handler(InputAction.CallbackContext.ForHost(InputActionPhase.Started, value));
        handler(InputAction.CallbackContext.ForHost(InputActionPhase.Performed, value));
    }

    static void Release(Action<InputAction.CallbackContext> handler, object value)
    {
        handler(InputAction.CallbackContext.ForHost(InputActionPhase.Canceled, value));
    }

    public static string Status()
    {
        GameObject player = Level.Player;
        if (player == null) return "t=" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " no player";
        var health = player.GetComponent<PlayerHealth>();
        var movement = player.GetComponent<Movement>();
        Vector3 p = player.transform.position;
        return string.Format(CultureInfo.InvariantCulture, "t={0:0.00} pos=({1:0.00}, {2:0.00}) grounded={3} health={4}/{5} soul={6}",
            Time.time, p.x, p.y, movement.isGrounded, health.CurrentHealth, health.maxHealth, health.CurrentSoul);
    }
}
