/*
 * Holds one language's translations as a map from reference key to text. Exact lookups log and
 * return null on a missing key, and a search returns every key that contains a given text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LangData
{
    public string langName;
    public string systemLanguage;
    public Dictionary<string, string> data = new Dictionary<string, string>();

    public LangData(string langName, string systemLanguage)
    {
        this.langName = langName;
        this.systemLanguage = systemLanguage;
    }

    public void Add(string dataRef, string dataValue)
    {
        // Dictionary.Add throws on a duplicate key; the CSV loader catches and logs it, so the
        // first value stays.
        data.Add(dataRef, dataValue);
    }

    public string Get(string dataRef)
    {
        try
        {
            return data[dataRef];
        }
        catch (Exception)
        {
            Debug.LogError(langName + " | cannot find ref: " + dataRef);
            return null;
        }
    }

    public LangRefData[] GetAll(string dataRef)
    {
        List<LangRefData> returnedValue = new List<LangRefData>();
        try
        {
            //search refs with the same parent
            foreach (KeyValuePair<string, string> refData in data)
            {
                // Matches keys that contain dataRef anywhere, not only as a prefix, and returns
                // them in dictionary order.
                if (refData.Key.Contains(dataRef))
                    returnedValue.Add(new LangRefData(refData.Key, refData.Value));
            }
        }
        catch (Exception)
        {
            Debug.LogError(langName + " | cannot find ref: " + dataRef);
            return null;
        }
        return returnedValue.ToArray();
    }
}
