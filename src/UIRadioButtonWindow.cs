/*
 * Treats its toggle buttons as one radio group whose value is the index of the checked button;
 * only play mode wires the clicks.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIRadioButtonWindow : Window
{
    public List<UIToggleButton> radioButtons;

    #region 초기화
    protected override void Awake()
    {
        base.Awake();

        if(Application.isPlaying)
        {
            _RegisterBtnControl();
        }
    }

    private void _RegisterBtnControl()
    {
        for(int i = 0 ; i < radioButtons.Count ; i++)
        {
            UIToggleButton bt = radioButtons[i];
            // Each closure captures its own bt; clicking a checked button does nothing, so a click
            // can't leave the group with none checked.
            bt.onClick = () => {
                if(bt.IsChecked == false)
                {
                    bt.IsChecked = true;
                    // IndexOf gives the button's position, and SetValue keeps it checked while
                    // unchecking the rest.
                    this.SetValue(radioButtons.IndexOf(bt));
                }
            };
        }
    }
    #endregion

    #region 설정 & 취득
    public void SetValue(int idx)
    {
        // An index outside the list unchecks every button, and IgnoreCallback is raised around
        // each change.
        for(int i = 0 ; i < radioButtons.Count ; i++)
        {
            UIToggleButton bt = radioButtons[i];
            bt.IgnoreCallback = true;
            bt.IsChecked = (idx == i) ? true : false;
            bt.IgnoreCallback = false;
        }
    }

    public int GetValue()
    {
        // Gives -1 while closed or when nothing is checked; otherwise the first checked index.
        if(!IsOpened) return -1;

        for(int i = 0 ; i < radioButtons.Count ; i++)
        {
            UIToggleButton bt = radioButtons[i];
            if(bt.IsChecked)
            {
                return i;
            }
        }

        return -1;
    }
    #endregion
}
