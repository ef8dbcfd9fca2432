/*
 * Appends one row per Log call to the bound list, holding the tag, the time as HH:MM:SS and the
 * message. The tag widget is tinted with the given color. Once more than maxLineCount rows exist,
 * the oldest row is removed. The list is then refreshed and its last row picked, so the newest
 * line is selected.
 */
using System;
using DarkLauncher;
using UnityEngine;

public class UILogger3 : SingletonBase<UILogger3>
{
    public UIList3 list;
    public int maxLineCount = 20;

    public void Log(Color color, string tag, string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            // Newlines become spaces to keep each entry on one row; an empty or null message shows
            // "-".
            message = message.Replace('\n', ' ');
        }
        else
        {
            message = "-";
        }

        var now = DateTime.Now;

        var line = new DataListItem(3);
        line.attributes[0] = tag;
        // The d2 format pads to two digits, so 9:05:03 prints as "09:05:03".
        line.attributes[1] = string.Format("{0:d2}:{1:d2}:{2:d2}", now.Hour, now.Minute, now.Second);
        line.attributes[2] = message;

        var item = list.AddItem();
        // Row widget 0 must be a UILabel; otherwise the cast yields null and setting the color
        // throws.
        var textTag = item.GetRowWidget(0) as UILabel;
        textTag.color = color;

        // AddItem appended the row, so its index is ItemCount - 1.
        list.Bind(list.ItemCount - 1, line);

        if (list.ItemCount > maxLineCount)
        {
            // One row is removed per call, which holds the count at maxLineCount + 0 after each
            // add once the limit is reached; Delete(0) renumbers the remaining rows.
            list.Delete(0);
        }

        list.Refresh();
        list.PickLastItem(SelectedState.Selected1);
    }

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
