#region

using System;

using DarkLauncher;

#endregion

/// <summary>
///     유니크한 이름을 가져야 겠네.
/// </summary>
public abstract class UIUniqueItem : UIListItem3
{
    #region Inherited

    public override void Paste(DataListItem data)
    {
        // Attribute 0 must hold a string name, and itemsRootControl must be a UIList3.
        var selectedName = (string)data.attributes[0];
        var nameList = (itemsRootControl as UIList3).GetColumns<string>(0);

        // 같은 이름이 존재한다면 새로운 이름으로 바꿔서 붙여 넣기.
        if (Array.Exists(nameList, (k) => k == selectedName))
        {
            // The name is changed on the data object passed in, so the caller's clipboard entry
            // now carries the new name.
            var newName = GUIMainBase.NewUniqueName(selectedName, nameList);
            data.attributes[0] = newName;
        }

        base.Paste(data);
    }

    #endregion
}
