/// <summary>
/// Home tab window. Opening it sets the editor subtitle. The file-name label is read and written
/// through guarded accessors: a missing label reads as an empty name and ignores writes.
/// </summary>
public class HomeWindow : SkeletonWindowBase
{
    // Label indicates current file name.
    [UnityEngine.SerializeField]
    private UILabel _fileNameLabel;
	
    // Texture of color board (Robot Illustration)
    [UnityEngine.SerializeField]
    private UITexture _image;

    public override void Open()
    {
        base.Open();

        SkeletonGUI.subTitle.text = "Home Menu";
    }

    public string GetFileName()
    {
        if (_fileNameLabel == null)
            return string.Empty;
        
        return _fileNameLabel.text;
    }

    public void SetFileName(string fileName)
    {
        if (_fileNameLabel == null)
            return;

        _fileNameLabel.text = fileName;
    }
}
