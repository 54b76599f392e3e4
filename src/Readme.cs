/*
 * Stores an asset's icon, title, a layout flag and serializable sections, each with a heading,
 * text and link.
 */
using UnityEngine;

public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public bool loadedLayout;

    public Section[] sections;

    [System.Serializable]
    public class Section
    {
        public string heading;
        public string text;
        public string linkText;
        public string url;
    }
}
