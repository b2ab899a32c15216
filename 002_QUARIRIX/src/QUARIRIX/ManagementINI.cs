using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Reads and writes an INI file: [section] lines, then key=value lines. Section and key names
/// match without regard to case; a missing file, section or key reads as "-Errore". The file is
/// parsed again only when it changes on disk.
/// </summary>
public class ManagementINI
{
    readonly string path;
    List<string> lines = new List<string>();
    DateTime stamp = DateTime.MinValue;

    public ManagementINI(string path)
    {
        this.path = path;
    }

    void Load()
    {
        DateTime t = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        if (t == stamp) return;
        lines = t == DateTime.MinValue ? new List<string>() : new List<string>(File.ReadAllLines(path, Encoding.Default));
        stamp = t;
    }

    /// <summary>Index of the key's line in the section (or -1), and the line after the section's last entry (or -1 without the section).</summary>
    int Find(string section, string key, out int end)
    {
        end = -1;
        bool inside = false;
        for (int i = 0; i < lines.Count; i++)
        {
            string l = lines[i].Trim();
            if (l.StartsWith("[") && l.EndsWith("]"))
            {
                if (inside) return -1;
                inside = string.Equals(l.Substring(1, l.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                if (inside) end = i + 1;
                continue;
            }
            if (!inside) continue;
            if (l.Length > 0) end = i + 1;
            int eq = l.IndexOf('=');
            if (eq >= 0 && string.Equals(l.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
        }
        return -1;
    }

    public string ReadKey(string section, string key)
    {
        Load();
        int end;
        int i = Find(section, key, out end);
        if (i < 0) return "-Errore";
        string l = lines[i];
        return l.Substring(l.IndexOf('=') + 1).Trim();
    }

    public void WriteFile(string section, string key, string value)
    {
        Load();
        int end;
        int i = Find(section, key, out end);
        string entry = key + "=" + value;
        if (i >= 0) lines[i] = entry;
        else if (end >= 0) lines.Insert(end, entry);
        else
        {
            if (lines.Count > 0 && lines[lines.Count - 1].Trim() != "") lines.Add("");
            lines.Add("[" + section + "]");
            lines.Add(entry);
        }
        File.WriteAllLines(path, lines.ToArray(), Encoding.Default);
        stamp = File.GetLastWriteTimeUtc(path);
    }
}
