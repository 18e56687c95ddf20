using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
    // The example's own input file, fed to the host, plays the level to the end.
    [Fact]
    public void ExampleInputRunsToTheEndWithAHealthChangeAndACheckpoint()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "example", "input.txt"))) dir = Path.GetDirectoryName(dir);
        string[] input = File.ReadAllLines(Path.Combine(dir, "example", "input.txt"));
        var output = new StringWriter();

        Program.Run(new StringReader(string.Join("\n", input)), output);

        string[] lines = output.ToString().Split('\n');
        string lastInput = input.Last(l => l.Trim().Length > 0 && !l.StartsWith("#")).Trim();
        Assert.Contains(lines, l => l.StartsWith("> " + lastInput + "  "));
        static int Health(string line) => int.Parse(Regex.Match(line, @"health=(\d+)/5").Groups[1].Value);
        var steps = lines.Where(l => l.Contains("health=")).ToList();
        Assert.Equal(5, Health(steps.First()));
        // Walking left into the damage zone (the "A 1.2" line) costs a heart by itself; the patrol
        // enemy's earlier hit does not count for it.
        int zone = steps.FindIndex(l => l.StartsWith("> A 1.2  "));
        Assert.True(zone > 0, "no output line for A 1.2");
        Assert.Equal(Health(steps[zone - 1]) - 1, Health(steps[zone]));
        Assert.Contains(lines, l => l.Contains("Checkpoint set to (5.00, -0.50, 0.00) in scene Intro_0"));
    }
}
