using System.Collections.Generic;
using System.Text.RegularExpressions; // For Regex
using UnityEngine;
using TMPro;
using System;

public class TranslationMaster : MonoBehaviour
{
    public SO_Localization[] localizations;
    private Dictionary<string, Dictionary<string, string>> ini;
    private Dictionary<string, Dictionary<string, string>> iniEnglish;

    private bool initialized;

    private void Awake()
    {

    }

    /// <summary>
    /// With force set, English is not reloaded and only the current language table is rebuilt;
    /// Init(false) before any forced call is needed to have an English fallback.
    /// </summary>
    public void Init(bool force)
    {
        if (!force)
        {
            if (initialized)
                return;

            GetEnglishLocalization();
        }

        // We always keep our English localization for backup purposes!
        initialized = true;

        // Load our ini file and package it into a nice dictionary
        ini = new Dictionary<string, Dictionary<string, string>>();

        // Each non-blank line is split at its first comma into key and data; every such line needs a
        // comma, or Substring throws on index -1.
        string[] lines = Regex.Split(localizations[GameInfo.translationIndex].localization.text, "\n");

        List<string[]> lineSplit = new List<string[]>();


        for (int i = 0; i < lines.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(lines[i]))
                continue;
            int comma = lines[i].IndexOf(',');
            string key = lines[i].Substring(0, comma);
            string data = lines[i].Substring(comma + 1);

            lineSplit.Add(new string[] { key, data });
        }
        // The first line must be a section header; the key column of lines that start with '[' is
        // the section name, brackets included.
        string curSection = lineSplit[0][0];


        Dictionary<string, string> subPairs = new Dictionary<string, string>();



        for (int i = 1; i < lineSplit.Count; i++)
        {
            string[] lineSplitCur = lineSplit[i];
            if (lineSplitCur[0].StartsWith('['))
            {
                // A section is stored when the next header starts, and the last one after the final
                // line; a repeated section or key throws.
                ini.Add(curSection, subPairs);

                curSection = lineSplit[i][0];

                subPairs = new Dictionary<string, string>();
            }
            else
            {
                string k = lineSplitCur[0];
                string data = lineSplitCur[1];

                // "<nl>" becomes a line break and every double quote is removed from the data.
                data = data.Replace("<nl>", "\n");
                data = data.Replace("\"", string.Empty);
                subPairs.Add(k, data);
            }
        }
        ini.Add(curSection, subPairs);

    }

    private void GetEnglishLocalization()
    {
        // Load our ini file and package it into a nice dictionary
        iniEnglish = new Dictionary<string, Dictionary<string, string>>();

        string[] lines = localizations[0].localization.text.Split("\n");

        List<string[]> lineSplit = new List<string[]>();


        for (int i = 0; i < lines.Length; i++)
        {
            // Split with a count of 2 keeps commas inside the text; blank lines are skipped, and any
            // other line with no comma gives one element and fails on index 1.
            if (string.IsNullOrWhiteSpace(lines[i]))
                continue;
            lineSplit.Add(lines[i].Split(",",2));
        }
        string curSection = lineSplit[0][0];


        Dictionary<string, string> subPairs = new Dictionary<string, string>();



        for (int i = 1; i < lineSplit.Count; i++)
        {
            string[] lineSplitCur = lineSplit[i];
            if (lineSplitCur[0].StartsWith('['))
            {
                iniEnglish.Add(curSection, subPairs);

                curSection = lineSplit[i][0];

                subPairs = new Dictionary<string, string>();
            }
            else
            {
                string k = lineSplitCur[0];
                string data = lineSplitCur[1];

                data = data.Replace("<nl>", "\n");
                data = data.Replace("\"", string.Empty);
                subPairs.Add(k, data);
            }
            
        }
        iniEnglish.Add(curSection, subPairs);
    }


    /// <summary>
    /// Looks up the current language first, then English; an empty id or a key missing from both
    /// returns an empty string.
    /// </summary>
    public string GetText(string sectionID, string keyID)
    {
        if (sectionID == "" || keyID == "")
            return "";

        if (ini.TryGetValue("[" + sectionID + "]", out var subPairs))
        {
            if (subPairs.TryGetValue(keyID, out var outString))
            {
                // Stray carriage returns from CRLF files are stripped at lookup time.
                return outString.Replace("\r", string.Empty);
            }
        }

        

        // If we have no target language, or the target id is not in general, fall back to english
        if (iniEnglish.TryGetValue("[" + sectionID + "]", out var subPairsEnglish))
        {
            if (subPairsEnglish.TryGetValue(keyID, out var outString))
            {
                return outString.Replace("\r", string.Empty);
            }
        }

        return "";
        
    }

    public TMP_FontAsset GetFontStandard() {
        return localizations[GameInfo.translationIndex].fontStandard;
    
    }
    public TMP_FontAsset GetFontPirata() {
        return localizations[GameInfo.translationIndex].fontPirata;
    
    }

}
