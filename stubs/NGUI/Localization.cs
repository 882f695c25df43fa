// Stand-in for NGUI's Localization, written for this project.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Texts by key in the chosen language, from the CSV text asset "Localization"
/// (first line: KEY and the language names; then a key and its texts a line).
/// </summary>
public static class Localization {
    /// <summary>Raised when the language changes, so texts can refresh.</summary>
    public static Action onLocalize;

    static string[] _languages;

    static Dictionary<string, List<string>> _table;

    /// <summary>Chosen language ("English" at first), kept in PlayerPrefs.</summary>
    public static string language {
        get { return PlayerPrefs.GetString ("Language", "English"); }
        set {
            if (value != language) {
                PlayerPrefs.SetString ("Language", value);
                if (onLocalize != null) {
                    onLocalize ();
                }
            }
        }
    }

    /// <summary>Text of the key in the chosen language; the key itself when it is missing.</summary>
    public static string Get (string key) {
        Load ();
        List<string> row;
        var column = Array.IndexOf (_languages, language) + 1;
        if (key != null && column > 0 && _table.TryGetValue (key, out row) && column < row.Count) {
            return row[column];
        }
        return key;
    }

    static void Load () {
        if (_table != null) {
            return;
        }
        _table = new Dictionary<string, List<string>> ();
        _languages = new string[0];
        var asset = Resources.Load<TextAsset> ("Localization");
        if (asset == null) {
            return;
        }
        foreach (var line in asset.text.Split ('\n')) {
            var row = SplitCsv (line.TrimEnd ('\r'));
            if (_languages.Length == 0) {
                _languages = row.GetRange (1, row.Count - 1).ToArray ();
            } else if (row[0].Length > 0) {
                _table[row[0]] = row;
            }
        }
    }

    static List<string> SplitCsv (string line) {
        var cells = new List<string> ();
        var cell = new StringBuilder ();
        var quoted = false;
        for (int i = 0; i < line.Length; i++) {
            var c = line[i];
            if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') {
                cell.Append ('"');
                i++;
            } else if (c == '"') {
                quoted = !quoted;
            } else if (c == ',' && !quoted) {
                cells.Add (cell.ToString ());
                cell.Clear ();
            } else {
                cell.Append (c);
            }
        }
        cells.Add (cell.ToString ());
        return cells;
    }
}
