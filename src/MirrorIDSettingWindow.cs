/*
 * Window whose Open does nothing beyond the base Window behaviour.
 */
using UnityEngine;

public class MirrorIDSettingWindow : Window {
    public override void Open() {
        base.Open();
    }
}
