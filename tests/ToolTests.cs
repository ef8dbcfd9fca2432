/*
 * Checks the calculator's handling of arithmetic text, the newline and XML splitters, and that
 * turning hotkeys off in the settings hides shortcut labels even under a closed window.
 */
using System;
using UnityEngine;
using Xunit;

public class ToolTests
{
    [Fact]
    public void CalculatorKeepsPrecedenceParenthesesAndSigns()
    {
        // Multiplication comes before addition: 15*2 is 30, and 90 plus 30 is 120.
        Assert.Equal(120f, RPlus.Math.Calculator("90+15*2"));
        Assert.Equal(210f, RPlus.Math.Calculator("(90+15)*2"));
        // Division goes left to right: 10/2 is 5, and 5/2 is 2.5.
        Assert.Equal(2.5f, RPlus.Math.Calculator("10/2/2"));
        Assert.Equal(-6f, RPlus.Math.Calculator("3*-2"));
        Assert.Equal(3f, RPlus.Math.Calculator("-(5-8)"));
    }

    [Fact]
    public void CalculatorTakesADecimalCommaAndRejectsOtherText()
    {
        // The comma is read as a decimal point, so 1,5*2 is 3.
        Assert.Equal(3f, RPlus.Math.Calculator("1,5*2"));
        Assert.Equal(-0.25f, RPlus.Math.Calculator("-.5/2"));
        Assert.Throws<FormatException>(() => RPlus.Math.Calculator("12+"));
        Assert.Throws<FormatException>(() => RPlus.Math.Calculator("(1+2"));
        Assert.Throws<FormatException>(() => RPlus.Math.Calculator("4x"));
    }

    [Fact]
    public void SplitNewlineKeepsEmptyLines()
    {
        // A found port is "label\npath"; a device with no name still has its path at [1].
        Assert.Equal(new[] { "", "/dev/ttyUSB0" }, Tool.SplitNewline("\n/dev/ttyUSB0"));
    }

    [Fact]
    public void SplitXmlPutsAttributeValuesAtOddIndexesEmptyOnesToo()
    {
        // Three attributes give seven parts, with the values at 1, 3 and 5; the empty name still
        // takes its slot.
        string[] parts = Tool.SplitXml("<Page name=\"\" speed=\"1.5\" loop=\"2\" />");
        Assert.Equal(7, parts.Length);
        Assert.Equal("", parts[1]);
        Assert.Equal("1.5", parts[3]);
        Assert.Equal("2", parts[5]);
    }

    [Fact]
    public void TurningHotkeysOffHidesTheShortcutLabelsOfClosedWindowsToo()
    {
        GUIMain main = TestScreen.Start();
        GameObject shortcut = new GameObject("shortcut");
        shortcut.transform.parent = main.pageWindow.transform.GetChild(0);
        shortcut.AddComponent<UILabel>();
        shortcut.AddComponent<UIShortcutLabel>();
        // The label sits under the page window, which is closed at start, so it begins inactive.
        Assert.False(shortcut.activeInHierarchy);

        TestScreen.Click(main.homeWindow, "settingsTabButton");
        TestScreen.Frames(2);
        TestScreen.Click(main.settingsWindow.hotkeys);
        TestScreen.Frames(1);
        Assert.False(main.settingsWindow.hotkeys.IsChecked);
        // The label is hidden by its scale, set even though its window is closed.
        Assert.Equal(UIControlBase.hideSizeVector, shortcut.transform.localScale);
        TestScreen.NoExceptions();
    }
}
