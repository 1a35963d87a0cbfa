/*
 * Loads all translations from a semicolon-separated CSV asset into one LangData per language
 * column, and serves text in the selected language. The first instance to wake becomes the shared
 * script and parses the file; later instances leave it untouched. Changing the language index
 * broadcasts an update event so that listening texts refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LangSystem : MonoBehaviour
{
    public static LangSystem script = null;
        
    public List<LangData> langDatas = new List<LangData>();
    public TextAsset csvLangFile;

    public int currentLang = 0;

    private char lineSeperater = '\n';
    private char fieldSeperator = ';';
    /// <summary>
    /// Column 0 holds the key and column 1 is skipped; languages start at column 2, so file column
    /// j belongs to langDatas[j - 2].
    /// </summary>
    private int fieldStartColomn = 2;

    void Awake()
    {
        if (script == null)
        {
            script = this;
            ReadLangFile();
        }
    }

    void Start()
    {
        // Broadcasts after Awake, so listeners enabled before the file was read get the loaded
        // text.
        GameEventManager.CallLangSystemUpdate();
    }

    void OnApplicationQuit()
    {
    }

    void ReadLangFile()
    {
        langDatas.Clear();

        //read rows
        string[] csvRowData = csvLangFile.text.Split(lineSeperater);

        //read header
        string[] csvLanguageRowData = csvRowData[0].Split(fieldSeperator);
        // Row 0 gives each column's display name and row 1 its system language name.
        string[] csvSystemLanguageRowData = csvRowData[1].Split(fieldSeperator);
        for (int i = 0; i < csvLanguageRowData.Length; i++)
        {
            if (i >= fieldStartColomn)
                langDatas.Add(new LangData(csvLanguageRowData[i], csvSystemLanguageRowData[i]));
        }

        //read data
        for (int i = 1; i < csvRowData.Length; i++)
        {
            // Data rows start at index 1, so the second header row is also stored as an entry
            // under its first field unless that field is empty.
            csvLanguageRowData = csvRowData[i].Split(fieldSeperator);
            string dataRef = csvLanguageRowData[0];
            if (dataRef.Equals(String.Empty))
                continue;
            for (int j = fieldStartColomn; j < csvLanguageRowData.Length; j++)
            {
                try
                {
                    // A key already added, or a row with more fields than languages, throws here;
                    // the error is logged and the rest of the row is still read.
                    langDatas[j - fieldStartColomn].Add(dataRef, csvLanguageRowData[j]);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(dataRef + ":\n" + e);
                    continue;
                }
            }
        }
    }

    public string Get(string dataRef)
    {
        return langDatas[currentLang].Get(dataRef);
    }

    public string Get(string dataRef, string var0)
    {
        string translatedText = langDatas[currentLang].Get(dataRef);
        // Fills the $var0 placeholder; a missing key gives null instead of throwing.
        return translatedText?.Replace("$var0", var0);
    }

    public LangRefData[] GetAll(string dataRef)
    {
        return langDatas[currentLang].GetAll(dataRef);
    }

    public void ChangeLanguageIndex(int offset)
    {
        SetLanguageIndex(currentLang + offset);
    }

    public void SetLanguageIndex(int index)
    {
        currentLang = index;
        // Wraps into range in both directions: with 3 languages, -1 becomes 2 and 4 becomes 1.
        // Needs at least one language, since modulo by zero throws.
        currentLang = (currentLang % langDatas.Count + langDatas.Count) % langDatas.Count;
        currentLang = Mathf.Clamp(currentLang, 0, langDatas.Count - 1);

        GameEventManager.CallLangSystemUpdate();
    }

    public int GetLanguageIndex()
    {
        return currentLang;
    }

    public string GetCurrentLanguageName()
    {
        return langDatas[currentLang].langName;
    }
}
