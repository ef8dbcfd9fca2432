/// <summary>
/// Holds an id, model number and firmware version, each -1 until assigned, and formats them for
/// display.
/// </summary>
public class PingInfo
{
    public int id;
    public int modelNumber;
    public int firmwareVersion;
    public PingInfo()
    {
        this.id = -1;
        this.modelNumber = -1;
        this.firmwareVersion = -1;
    }

    public override string ToString()
    {
        return string.Format("PingInfo : {0}, {1}, {2}", id, modelNumber, firmwareVersion);
    }
}
