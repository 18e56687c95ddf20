using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
    // J0: the example's own input file, fed to the host, plays the level to the end.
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
        var healths = lines.Select(l => Regex.Match(l, @"health=(\d+)/5")).Where(m => m.Success)
                           .Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.Equal(5, healths.First());
        Assert.True(healths.Min() < 5);
        Assert.Contains(lines, l => l.Contains("Checkpoint set to (5.00, -0.50, 0.00) in scene Intro_0"));
    }
}
