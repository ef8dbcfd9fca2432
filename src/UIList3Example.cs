/*
 * Fills every assigned list with 50 items whose attribute 0 is the loop index and attributes 1 and
 * 2 are the current date and time. Creation runs as a coroutine that yields a frame whenever the
 * real time spent since the last yield reaches Time.deltaTime, spreading the work over frames.
 * Each list is refreshed once all its rows exist.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

#endregion

public class UIList3Example : MonoBehaviour
{
    public UIList3[] lists;

    private IEnumerator Start()
    {
        var time = Time.realtimeSinceStartup;
        const int ItemCount = 50;
        var itemCount = ItemCount;
        foreach (var list in lists)
        {
            for (var ix = 0; ix < itemCount; ix++)
            {
                var data = new DataListItem(4);
                data.attributes[0] = ix;
                data.attributes[1] = DateTime.Now.ToShortDateString();
                data.attributes[2] = DateTime.Now.ToShortTimeString();

                list.AddItem();
                // Binding to ix targets the item just added only when the list started empty.
                list.Bind(ix, data);

                //// Instantiate를 제대로 하려면, 30개만 하는데도 2~3 프레임을 걸쳐서 생성해야 한다.
                if (Time.realtimeSinceStartup - time >= Time.deltaTime)
                {
                    time = Time.realtimeSinceStartup;
                    yield return null;
                }
            }

            list.Refresh();
        }
    }
}
