namespace NORSALIO.MotionEditor.Common
{
    /// <summary>
    /// Angle range class of a servo: 300 degrees in 1024 steps, 250.92 degrees in 4096 steps, or
    /// 360 degrees in 4096 steps. The values are written to and read from .mtn files.
    /// </summary>
    public enum MotorType
    {
        Range300 = 0,
        Range250 = 1,
        Range360 = 2
    }
}
