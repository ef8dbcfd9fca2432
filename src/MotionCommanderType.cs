/// <summary>
/// Which commander talks to the connected controller: the text protocol of the older motion
/// firmware, or servo protocol 2.0 packets.
/// </summary>
public enum MotionCommanderType
{
    Unknown,
    OldStyle_String,
    NewStyle_Packet,
}
