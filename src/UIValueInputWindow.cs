/*
 * Asks for an integer: Open starts a coroutine that focuses the input and closes the window once
 * focus is gone and the main confirm window is closed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIValueInputWindow : Window
{
    public UINumericInput numericInput;

    public int defaultValue = int.MinValue;

    public GUIMainBase Main { get { return SingletonBase<GUIMainBase>.Instance; } }
    public int Value
    {
        get
        {
            int v;
            // Text that doesn't parse, such as 12a or an empty box, gives defaultValue, which is
            // int.MinValue unless set.
            if(int.TryParse(numericInput.text, out v))
            {
                return v;
            }

            // 잘못된 값은 불허
            return defaultValue;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Open()
    {
        base.Open();
        // Each open starts another polling coroutine.
        StartCoroutine(_PollInputFocused());
    }

    public void Initialize(int value)
    {
        string valueText = value.ToString();
        numericInput.defaultText = valueText;
        numericInput.text = valueText;
    }

    private IEnumerator _PollInputFocused()
    {
        numericInput.selected = true;
        // Waiting goes on while the confirm window is open, even after the input loses focus.
        while(numericInput.selected || Main.confirmWindow.IsOpened)
        {
            yield return null;
        }

        // 입력이 끝났으니, 인푸트 창은 닫는다.
        numericInput.defaultText = string.Empty;
        numericInput.text = string.Empty;
        Close();
    }
}
