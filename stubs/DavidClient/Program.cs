// Stand-in for the David client program (DVWIN32.EXE) that the plug-in starts with
// "<archive> /POS=<RecNo> /SA=34 /I": prints its arguments and the subject of the message
// with that record number in that archive folder.
using System;
using System.IO;
using System.Linq;

internal static class Program
{
    private static int Main(string[] args)
    {
        Console.WriteLine("DavidClient: " + string.Join(" ", args));
        var switches = args.SkipWhile(a => !a.StartsWith("/POS=", StringComparison.OrdinalIgnoreCase)).ToList();
        var archive = string.Join(" ", args.Take(args.Length - switches.Count));
        var pos = switches.Select(a => a.Substring(5)).FirstOrDefault();
        if (archive.Length == 0 || pos == null || !Directory.Exists(archive))
        {
            Console.WriteLine("DavidClient: usage: <archive> /POS=<RecNo> [/SA=34] [/I]");
            return 2;
        }
        foreach (var file in Directory.GetFiles(archive, "*.001"))
        {
            var header = File.ReadLines(file).TakeWhile(l => l.Length > 0)
                .Select(l => l.Split(new[] { ':' }, 2)).Where(p => p.Length == 2)
                .ToLookup(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
            if (header["RecNo"].FirstOrDefault() == pos)
            {
                Console.WriteLine("DavidClient: RecNo " + pos + " in " + archive + ": Subject: " + header["Subject"].FirstOrDefault());
                return 0;
            }
        }
        Console.WriteLine("DavidClient: no message with RecNo " + pos + " in " + archive);
        return 1;
    }
}
