/// <summary>
/// Instruction bytes of servo protocol 2.0, at MotionPacketCommander.PacketIndex.INSTRUCTION.
/// </summary>
public enum INSTRUCTION : byte
{
    PING = 0x01,
    READ = 0x02,
    WRITE = 0x03,
    SYNC_READ = 0x82,
    SYNC_WRITE = 0x83,
    BULK_READ = 0x92,
}

/// <summary>
/// Outcome of one exchange with the controller. The names are shown in the log.
/// </summary>
public enum COMM_RESULT
{
    UNKNOWN,
    TX_SUCCESS,
    TX_FAIL,
    RX_SUCCESS,
    RX_TIMEOUT,
    RX_CORRUPT,
}

/// <summary>
/// Mode of the controller, written as one byte to its address 21.
/// </summary>
public enum ControllerMode
{
    Manager = 0,
    Bootloader = 1,
}

/// <summary>
/// Control table layout of a servo: protocol 1.0 addresses (AX series) or protocol 2.0 addresses
/// (X series). Serialized in the scene, so the values stay fixed.
/// </summary>
public enum AddressType
{
    Dynamixel1 = 0,
    Dynamixel2 = 1,
}
