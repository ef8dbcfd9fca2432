/*
 * Holds a scene-wide table of named colors and of skins that map six UI states to color keys,
 * reached through a lazily found singleton. Setting updateNow, which also works in edit mode,
 * makes the next Update sort both lists by key and push the result to every ColorController
 * through ForceUpdate. FindKey turns a skin key and a state index into a color key, and Find turns
 * a color key into a Color. Missing entries give an empty string or magenta rather than null.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[ExecuteInEditMode]
public class ColorLibrary : MonoBehaviour
{
    private static ColorLibrary _instance = null;

    public static ColorLibrary Instance
    {
        get
        {
            if (_instance == null)
            {
                // Searches loaded objects only on first access or after the cached instance is
                // destroyed; when none exists, a warning is logged and null is returned, so
                // callers must check.
                _instance = FindObjectOfType(typeof(ColorLibrary)) as ColorLibrary;

                if (_instance == null)
                {
                    Debug.LogWarning("Problem during the creation of " + typeof(ColorLibrary).ToString());
                }
            }

            return _instance;
        }
    }

    public bool updateNow;

    public List<ColorSkin> colorSkins;
    public List<ColorItem> colorItems;

    #region MonoBehaviour functions
    protected void Update()
    {
        if (updateNow)
        {
            // Cleared before the work so the refresh runs once per toggle.
            updateNow = false;

            _Sort();
            ForceUpdateAll();
        }
    }
    #endregion

    private void _Sort()
    {
        // Find and FindKey search linearly, so lookups do not depend on this order.
        colorItems.Sort(delegate(ColorItem c1, ColorItem c2)
                        {
                           return c1.key.CompareTo(c2.key);    
                        });

        colorSkins.Sort(delegate(ColorSkin c1, ColorSkin c2)
                        {
                           return c1.key.CompareTo(c2.key);    
                        });
    }

    public Color Find(string key)
    {
        // When keys repeat, the first match in list order wins.
        ColorItem colorItem = colorItems.Find(c => c.key == key);

        if (colorItem == null)
        {
            // An unknown key yields magenta instead of failing.
            return Color.magenta;
        }

        return colorItem.color;
    }
    public string FindKey(string skinKey, int idx)
    {
        ColorSkin colorSkin = colorSkins.Find(c => c.key == skinKey);

        if (colorSkin == null)
        {
            return string.Empty;
        }

        // Index order is 0 disable, 1 enable, 2 hover, 3 press, 4 selectL, 5 selectR; any other
        // index, such as 6 or -1, falls through to an empty string.
        switch (idx)
        {
            case 0:
            {
                return colorSkin.disable;
            }

            case 1:
            {
                return colorSkin.enable;
            }

            case 2:
            {
                return colorSkin.hover;
            }

            case 3:
            {
                return colorSkin.press;
            }

            case 4:
            {
                return colorSkin.selectL;
            }

            case 5:
            {
                return colorSkin.selectR;
            }
        }

        return string.Empty;
    }

    public void ForceUpdateAll()
    {
        // Resources.FindObjectsOfTypeAll also returns inactive objects, so disabled controllers
        // are refreshed too.
        object[] controllerObj = Resources.FindObjectsOfTypeAll(typeof(ColorController));

        foreach (ColorController controller in controllerObj)
        {
            controller.ForceUpdate();
        }
    }

    [Serializable]
    public class ColorItem
    {
        public string key;
        public Color color;
    }

    [Serializable]
    public class ColorSkin
    {
        public string key;
        public string disable;
        public string enable;
        public string hover;
        public string press;
        public string selectL;
        public string selectR;
    }
}
