/*
 * Pairs a translation key with its text, as returned by key searches.
 */
using UnityEngine;

public class LangRefData
{
    public string dataRef;
    public string data;

    public LangRefData(string dataRef, string data)
    {
        this.dataRef = dataRef;
        this.data = data;
    }
}
