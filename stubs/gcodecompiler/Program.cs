// Stand-in for the external G-code (RS274) interpreter gcodecompiler.exe that the
// host's GCodeCompiler runs as a child process. This is a small working replacement,
// not the real interpreter: it understands a basic subset of G-code and prints
// millisecond-interpolated axis positions on standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

internal static class Program
{
    private const string AllAxes = "XYZABC";
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private sealed class GCodeException : Exception
    {
        public GCodeException(string message) : base(message) { }
    }

    private static int Main(string[] args)
    {
        var output = new StreamWriter(Console.OpenStandardOutput()) { NewLine = "\n", AutoFlush = false };
        Console.SetOut(output);
        try
        {
            string ini = "ncpod.ini", file = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-ini" && i + 1 < args.Length) ini = args[++i];
                else file = args[i];
            }
            if (file == null) throw new GCodeException("no G-code file given");
            var traj = readIniSection(ini, "TRAJ");
            string coords = traj.TryGetValue("COORDINATES", out var c) ? c : "X Y Z";
            char[] axes = coords.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => char.ToUpperInvariant(a[0])).ToArray();
            double maxVelocity = traj.TryGetValue("MAX_VELOCITY", out var v) ? double.Parse(v, Inv) : 0;
            if (axes.Length == 0 || maxVelocity <= 0) throw new GCodeException("bad [TRAJ] settings in " + ini);
            Console.WriteLine("gcodecompiler stand-in");
            Console.WriteLine("BEGIN MOTION ");
            run(File.ReadAllLines(file.Replace('/', Path.DirectorySeparatorChar)), axes, maxVelocity);
            Console.Out.Flush();
            return 0;
        }
        catch (Exception ex) when (ex is GCodeException || ex is IOException || ex is FormatException)
        {
            Console.WriteLine("ERROR " + ex.Message);
            Console.Out.Flush();
            return 1;
        }
    }

    private static Dictionary<string, string> readIniSection(string path, string section)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string current = "";
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2).Trim();
            else if (line.Contains("=") && string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
            {
                int eq = line.IndexOf('=');
                result[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
        return result;
    }

    private static void run(string[] lines, char[] axes, double maxVelocity)
    {
        var position = new double[axes.Length];
        double scale = 1.0, feed = 0;          // scale: mm per program unit; feed in mm/s
        bool absolute = true, rapid = true;
        int tool = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            var words = parseWords(lines[i], i + 1);
            if (words.Count == 0) continue;
            string where = "line " + (i + 1) + ": ";
            int motionId = i + 1;
            var target = (double[])position.Clone();
            bool move = false, end = false, toolChange = false;
            string spindle = null;
            foreach (var (letter, value) in words.OrderBy(w => w.Item1 == 'G' ? 0 : 1))
            {
                int code = (int)Math.Round(value);
                bool whole = Math.Abs(value - code) < 1e-9;
                int axis = Array.IndexOf(axes, letter);
                // Only G0, G1, G20, G21, G90 and G91 are handled. G2, G3 and any other G code are
                // rejected here as unsupported words, whereas an RS274 interpreter cuts G2 and G3
                // as arcs.
                if (letter == 'G' && whole && (code == 20 || code == 21)) scale = code == 20 ? 25.4 : 1.0;
                else if (letter == 'G' && whole && (code == 90 || code == 91)) absolute = code == 90;
                else if (letter == 'G' && whole && (code == 0 || code == 1))
                {
                    rapid = code == 0;
                    move = true;
                }
                else if (letter == 'M' && whole && (code == 3 || code == 4)) spindle = "SPINDLE ON ";
                else if (letter == 'M' && whole && code == 5) spindle = "SPINDLE OFF ";
                else if (letter == 'M' && whole && code == 6) toolChange = true;
                else if (letter == 'M' && whole && (code == 2 || code == 30)) end = true;
                else if (letter == 'T') tool = code;
                else if (letter == 'N') motionId = code;
                else if (letter == 'F') feed = value * scale / 60.0;
                else if (axis >= 0)
                {
                    double mm = "XYZ".IndexOf(letter) >= 0 ? value * scale : value;
                    target[axis] = absolute ? mm : position[axis] + mm;
                    move = true;
                }
                else if (AllAxes.IndexOf(letter) >= 0) throw new GCodeException(where + "axis " + letter + " is not configured");
                else throw new GCodeException(where + "unsupported word " + letter + value.ToString(Inv));
            }
            if (spindle != null) Console.WriteLine(spindle);
            if (toolChange) Console.WriteLine("TOOLCHANGE " + tool.ToString(Inv));
            if (move)
            {
                if (!rapid && feed <= 0) throw new GCodeException(where + "G1 without feed rate");
                interpolate(position, target, rapid ? maxVelocity : feed);
                position = target;
            }
            Console.WriteLine("motion id " + motionId.ToString(Inv));
            if (end) break;
        }
    }

    private static List<(char, double)> parseWords(string line, int lineNumber)
    {
        var words = new List<(char, double)>();
        int depth = 0;
        var text = new System.Text.StringBuilder();
        foreach (char ch in line)
        {
            if (depth == 0 && ch == ';') break;
            if (ch == '(') depth++;
            else if (ch == ')' && depth > 0) depth--;
            else if (depth == 0 && !char.IsWhiteSpace(ch) && ch != '%') text.Append(char.ToUpperInvariant(ch));
        }
        string s = text.ToString();
        for (int p = 0; p < s.Length;)
        {
            char letter = s[p++];
            int start = p;
            while (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.' || ((s[p] == '-' || s[p] == '+') && p == start))) p++;
            if (!char.IsLetter(letter) || !double.TryParse(s.Substring(start, p - start), NumberStyles.Float, Inv, out double value))
                throw new GCodeException("line " + lineNumber + ": cannot parse '" + s.Substring(start - 1) + "'");
            words.Add((letter, value));
        }
        return words;
    }

    private static void interpolate(double[] from, double[] to, double speed)
    {
        double distance = Math.Sqrt(from.Zip(to, (a, b) => (b - a) * (b - a)).Sum());
        if (distance <= 0) return;
        int steps = Math.Max(1, (int)Math.Ceiling(distance / speed * 1000.0));
        for (int k = 1; k <= steps; k++)
        {
            var fields = new string[from.Length];
            for (int a = 0; a < from.Length; a++)
            {
                double value = k == steps ? to[a] : from[a] + (to[a] - from[a]) * k / steps;
                fields[a] = value.ToString("0.######", Inv);
            }
            Console.WriteLine(string.Join(" ", fields));
        }
    }
}
