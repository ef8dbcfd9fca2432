/*
 * Maps raw joint positions between motor types: Range250 and Range360 use 0 to 4095, while
 * Range300 and any other type use 0 to 1023. Convert turns a raw value into an angle over its
 * type's span of 250.92, 360 or 300 degrees. It then shifts that angle so both spans share one
 * centre and scales it into the target's raw range, clamping both input and output.
 */
using UnityEngine;

namespace NORSALIO.MotionEditor.Common
{
    public static class MotorInfo
    {
        public static double MaxAngleLimit( MotorType type )
        {
            if( type == MotorType.Range250 ) return 250.92;
            else if( type == MotorType.Range360 ) return 360;
            else return 300;
        }

        public static int MaxJointValue( MotorType type )
        {
            if( type == MotorType.Range250 || type == MotorType.Range360 ) return 4095;
            else return 1023;
        }

        public static int MinJointValue( MotorType type )
        {
            return 0;
        }

        /// <summary>
        /// (max + 1) / 2 gives 512 for 1023-range types and 2048 for 4095-range types;
        /// MaxJointOffset returns the same values.
        /// </summary>
        public static int CenterJointValue( MotorType type )
        {
            if( type == MotorType.Range250 || type == MotorType.Range360 ) return (int)( ( MaxJointValue( type ) + 1 ) / 2 );
            else return (int)( ( MaxJointValue( type ) + 1 ) / 2 );
        }

        public static int MaxJointOffset( MotorType type )
        {
            if( type == MotorType.Range250 || type == MotorType.Range360 ) return (int)( ( MaxJointValue( type ) + 1 ) / 2 );
            else return (int)( ( MaxJointValue( type ) + 1 ) / 2 );
        }

        /// <summary>
        /// Identical types return the value unchanged after the input clamp. Example: Range300 1023
        /// is 299.707 degrees, plus 30 to centre it in 360 gives 329.707, and × 4096/360 gives
        /// about 3751.2, truncated to 3751.
        /// </summary>
        public static int Convert( MotorType fromtype, MotorType totype, int value )
        {
            if( value < MinJointValue( fromtype ) ) value = MinJointValue( fromtype );
            else if( value > MaxJointValue( fromtype ) ) value = MaxJointValue( fromtype );

            double angle;
            double offset;
            double degree;
            int result = value;
            if( fromtype == MotorType.Range250 )
            {
                if( totype == MotorType.Range300 )
                {
                    angle = value * ( 250.92 / 4096.0 );
                    offset = ( 300.0 / 2.0 ) - ( 250.92 / 2.0 );
                    degree = angle + offset;
                    result = (int)( degree * ( 1024.0 / 300.0 ) );
                }
                else if( totype == MotorType.Range360 )
                {
                    angle = value * ( 250.92 / 4096.0 );
                    offset = ( 360.0 / 2.0 ) - ( 250.92 / 2.0 );
                    degree = angle + offset;
                    result = (int)( degree * ( 4096.0 / 360.0 ) );
                }
            }
            else if( fromtype == MotorType.Range360 )
            {
                if( totype == MotorType.Range300 )
                {
                    angle = value * ( 360.0 / 4096.0 );
                    offset = ( 360.0 / 2.0 ) - ( 300.0 / 2.0 );
                    degree = angle - offset;
                    result = (int)( degree * ( 1024.0 / 300.0 ) );
                }
                else if( totype == MotorType.Range250 )
                {
                    angle = value * ( 360.0 / 4096.0 );
                    offset = ( 360.0 / 2.0 ) - ( 250.92 / 2.0 );
                    degree = angle - offset;

                    // Angles outside the 250.92-degree span are pinned to its ends: Range360 value
                    // 100 is 8.79 degrees, and minus 54.54 is negative, so it becomes 0.
                    if( degree < 0.0 ) degree = 0.0;
                    else if( degree > 250.92 ) degree = 250.92;
                    result = (int)( degree * ( 4096.0 / 250.92 ) );
                }
            }
            else
            {
                if( totype == MotorType.Range250 )
                {
                    angle = value * ( 300.0 / 1024.0 );
                    offset = ( 300.0 / 2.0 ) - ( 250.92 / 2.0 );
                    degree = angle - offset;

                    // Same pinning for Range300 input: value 0 is 0 degrees, minus 24.54, which
                    // becomes 0.
                    if( degree < 0.0 ) degree = 0.0;
                    else if( degree > 250.92 ) degree = 250.92;
                    result = (int)( degree * ( 4096.0 / 250.92 ) );
                }
                else if( totype == MotorType.Range360 )
                {
                    angle = value * ( 300.0 / 1024.0 );
                    offset = ( 360.0 / 2.0 ) - ( 300.0 / 2.0 );
                    degree = angle + offset;
                    result = (int)( degree * ( 4096.0 / 360.0 ) );
                }
            }


            // The final clamp keeps the result inside the target type's raw range.
            if( result < MinJointValue( totype ) ) result = MinJointValue( totype );
            else if( result > MaxJointValue( totype ) ) result = MaxJointValue( totype );

            return result;
        }
    }
}
