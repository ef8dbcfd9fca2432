/*
 * Holds a robot motion as a fixed list of 255 pages, each with up to 7 steps, where a step stores
 * one raw position per joint plus a pause and a move time. It reads and writes that motion in two
 * forms: a line-based UTF-8 text file with a trailing 16-bit checksum, or fixed 512-byte binary
 * page blocks. MotionData owns the page list, the per-joint enable flags and the motor types.
 * Loading runs through MotionPage.FromStream, which also rewrites the shared enable array; saving
 * goes the other way through MotionPage.ToStream and MotorInfo.Convert. StepList and PageList are
 * ArrayLists with typed indexers: StepList caps its length at MaxStepNum, and PageList starts full
 * and clears pages instead of removing them.
 */
using System.Collections;
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Globalization;

namespace NORSALIO.MotionEditor.Common
{
    [Serializable()]
    public class MotionData : ICloneable
    {
        /// <summary>
        /// Length of every per-joint array here: enables, motor types, compliance and each step's
        /// positions.
        /// </summary>
        public const int MaxJointNum = 26;
        /// <summary>
        /// 512 header bytes plus 255 page blocks of 512 bytes gives the 131072-byte length that
        /// LoadFile checks for.
        /// </summary>
        public const int MaxPageNum = 255;
        /// <summary>
        /// Seven 64-byte step records starting at offset 0x40 fill a 512-byte page block exactly
        /// (0x40 + 7 × 64 = 512).
        /// </summary>
        public const int MaxStepNum = 7;
        /// <summary>
        /// Length of one tick: step Pause and Time are kept as whole multiples of it, and binary
        /// blocks store them as tick counts of one byte each.
        /// </summary>
        public const double TimeUnit = 0.008;
        public const double MaxPageSpeed = 3.0;
        public const double FileVersion = 1.01;

        public PageList Pages;
        /// <summary>
        /// Joints 1 to 18 start enabled, while index 0 and indexes 19 to 25 start disabled;
        /// MotionPage.FromStream overwrites these from each step's flag bit.
        /// </summary>
        private bool[] _Enable;
        public MotorType[] Types;

        /// <summary>
        /// Set by LoadFile when the file has the read-only attribute or could only be opened with
        /// shared read access.
        /// </summary>
        public bool ReadOnly;

        public MotionData()
        {
            Pages = new PageList();

            _Enable = new bool[MaxJointNum];
            for( int i = 1; i <= 18; i++ ) _Enable[i] = true;

            Types = new MotorType[MaxJointNum];
            for( int i = 0; i < MaxJointNum; ++i )
                Types[i] = MotorType.Range300;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares Pages, the enable array and Types with
        /// this object.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Copies enable values and the contents of pages 0 to 254 into this object's existing
        /// pages; motor types and ReadOnly are left unchanged.
        /// </summary>
        public void CopyFrom( MotionData motion )
        {
            SetJointEnables( motion.GetJointEnables() );

            for( int i = 0; i < MaxPageNum; i++ )
            {
                Pages[i].Copy( motion.Pages[i] );
            }
        }

        public void SetJointEnables( bool[] enables )
        {
            for( int i = 0; i < MaxJointNum; i++ ) _Enable[i] = enables[i];
        }

        /// <summary>
        /// Returns the live array rather than a copy, so a caller's writes change this motion's
        /// enables.
        /// </summary>
        public bool[] GetJointEnables()
        {
            return _Enable;
        }

        /// <summary>
        /// The path must end in ".mtn" (an exact, case-sensitive match), or ArgumentException is
        /// thrown. The format is then chosen by file length: 65536 or 131072 bytes means binary
        /// page images, and any other length means text.
        /// </summary>
        public void LoadFile( string FileName )
        {
            if( System.IO.Path.GetExtension( FileName ) != ".mtn" )
            {
                throw new ArgumentException();
            }
            FileStream fs;

            bool bReadOnly = false;
            // A plain read open is tried first, with read-only taken from the attributes; on an
            // IOException the file is reopened with shared reads allowed and treated as read-only.
            try
            {
                fs = System.IO.File.Open( FileName, FileMode.Open, FileAccess.Read );
                bReadOnly = (((new FileInfo( FileName ).Attributes) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly);
            }
            catch( System.IO.IOException )
            {
                try
                {
                    fs = File.Open( FileName, FileMode.Open, FileAccess.Read, FileShare.Read );
                    bReadOnly = true;
                }
                catch( Exception ex )
                {
                    throw new IOException();
                }
            }
            catch( Exception ex )
            {
                throw new IOException();
            }

            long fslen = fs.Length;
            // A 512-byte header plus 127 blocks: only pages 0 to 126 are filled, and the rest keep
            // their previous contents.
            if( fslen == 65536 )
            {//page file from MotionPlayer

                fs.Seek( 512L, SeekOrigin.Begin );

                // Each block is copied into a reset MemoryStream, so MotionPage.FromStream reads
                // exactly that 512-byte block from its start.
                MemoryStream ms = new MemoryStream();
                for( int i = 0; i < 127; i++ )
                {
                    ms.SetLength( 0 );
                    for( int j = 0; j < 512; j++ )
                    {
                        ms.WriteByte( (byte)fs.ReadByte() );
                    }
                    ms.Seek( 0, SeekOrigin.Begin );
                    Pages[i].FromStream( ref ms, ref _Enable, ref Types );
                }
                ms.Close();
            }
            else if( fslen == 131072 )
            {//bin file from mm
                fs.Seek( 512L, SeekOrigin.Begin );

                MemoryStream ms = new MemoryStream();
                for( int i = 0; i < MaxPageNum; i++ )
                {
                    ms.SetLength( 0 );
                    for( int j = 0; j < 512; j++ )
                    {
                        ms.WriteByte( (byte)fs.ReadByte() );
                    }
                    ms.Seek( 0, SeekOrigin.Begin );
                    Pages[i].FromStream( ref ms, ref _Enable, ref Types );
                }
                ms.Close();
            }
            else
            {
                // Text format: every byte except the last two is buffered and summed into a 16-bit
                // total that wraps modulo 65536. Only the buffered bytes are parsed as lines.
                MemoryStream ms = new MemoryStream();
                UInt16 checksum = 0;

                while( fs.Position < ( fslen - 2 ) )
                {
                    byte tmpbyte = (byte)fs.ReadByte();
                    ms.WriteByte( tmpbyte );
                    checksum += tmpbyte;
                }
                // Complement of the sum, built the same way SaveFile builds its trailer; a byte
                // sum of 0x1234 gives 0xEDCB.
                checksum = (UInt16)( 0xffff - checksum );

                UInt16 filechk = 0;
                // High byte first, then low byte, which is the order SaveFile writes them in.
                filechk = (UInt16)fs.ReadByte();
                filechk <<= 8;
                filechk += (UInt16)fs.ReadByte();

                ms.Flush();
                ms.Seek( 0, SeekOrigin.Begin );

                TextReader reader = new StreamReader( ms, Encoding.UTF8 );
                string tmp;
                string[] spTmp;

                // The first line must be "type=motion" and the second must start with "version";
                // either mismatch closes both streams and throws FormatException.
                tmp = reader.ReadLine();
                spTmp = Tool.SplitEqual( tmp );
                if( spTmp[0] != "type" || spTmp[1] != "motion" )
                {
                    ms.Close();
                    fs.Close();
                    throw new FormatException();
                }
                //파일버전
                tmp = reader.ReadLine();
                spTmp = Tool.SplitEqual( tmp );
                if( spTmp[0] != "version" )
                {
                    ms.Close();
                    fs.Close();
                    throw new FormatException();
                }
                // Commas become dots before invariant parsing, so files whose numbers were
                // formatted under a comma-decimal culture still load.
                float version = float.Parse( spTmp[1].Replace( ',', '.' ), CultureInfo.InvariantCulture );

                // Files with a newer version are not parsed: the pages keep their contents and an
                // error is logged instead of thrown.
                if( version <= FileVersion )
                {
                    // Every page is replaced with fresh defaults first, so pages missing from the
                    // file end up empty with default settings.
                    Pages.Clear();
                    for( int i = 0; i < MaxPageNum; i++ )
                    {
                        Pages.Add( new MotionPage() );
                    }
                    // Each page_begin advances this by one, so pages fill in file order from 0; a
                    // 256th page_begin would index past the list.
                    int curPageNum = -1;

                    tmp = reader.ReadLine();
                    while( tmp != null )
                    {
                        spTmp = Tool.SplitEqual( tmp );
                        if( spTmp[0] == "enable" )
                        {
                            spTmp = Tool.SplitSpace( spTmp[1] );
                            for( int i = 0; i < spTmp.Length; i++ )
                            {
                                // An entry becomes true only for the exact token "1"; entries
                                // beyond the token count are left unchanged.
                                _Enable[i] = spTmp[i] == "1";
                            }
                        }
                        else if( spTmp[0] == "motor_type" )
                        {
                            spTmp = Tool.SplitSpace( spTmp[1] );
                            for( int i = 0; i < spTmp.Length; i++ )
                            {
                                // Tokens are MotorType integer values, written by SaveFile with
                                // Convert.ToInt32.
                                Types[i] = (MotorType)( int.Parse( spTmp[i], CultureInfo.InvariantCulture ) );
                            }
                        }
                        else if( spTmp[0] == "page_begin" )
                        {
                            curPageNum++;
                            // Inside a page block, unknown keys are skipped; reaching the end of
                            // the text before page_end throws FormatException.
                            while( true )
                            {
                                tmp = reader.ReadLine();
                                if( tmp == null )
                                {
                                    ms.Close();
                                    fs.Close();
                                    throw new FormatException();
                                }
                                spTmp = Tool.SplitEqual( tmp );
                                if( spTmp[0] == "name" )
                                {
                                    // A bare "name" line leaves the name empty; pieces after the
                                    // first are joined back with "=", so a name containing "=" is
                                    // rebuilt.
                                    if( spTmp.Length > 1 )
                                    {
                                        Pages[curPageNum].Name = spTmp[1];
                                        if( spTmp.Length > 2 )
                                        {
                                            for( int i = 2; i < spTmp.Length; i++ )
                                            {
                                                Pages[curPageNum].Name += "=" + spTmp[i];
                                            }
                                        }
                                    }
                                }
                                else if( spTmp[0] == "play_param" )
                                {
                                    spTmp = Tool.SplitSpace( spTmp[1] );
                                    // The field order is next, exit, repeat, speed, accel,
                                    // matching SaveFile; accel may be a decimal and is truncated
                                    // to an int.
                                    Pages[curPageNum].Next = int.Parse( spTmp[0] );
                                    Pages[curPageNum].Exit = int.Parse( spTmp[1] );
                                    Pages[curPageNum].Repeat = int.Parse( spTmp[2] );
                                    Pages[curPageNum].Speed = float.Parse( spTmp[3].Replace( ',', '.' ), CultureInfo.InvariantCulture );
                                    Pages[curPageNum].Accel = (int)(float.Parse( spTmp[4].Replace( ',', '.' ), CultureInfo.InvariantCulture ));
                                }
                                else if( spTmp[0] == "compliance" )
                                {
                                    spTmp = Tool.SplitSpace( spTmp[1] );
                                    for( int i = 0; i < spTmp.Length; i++ )
                                    {
                                        Pages[curPageNum].Compliance[i] = int.Parse( spTmp[i], CultureInfo.InvariantCulture );
                                    }
                                }
                                else if( spTmp[0] == "step" )
                                {
                                    // A new step starts at each joint's centre for the current
                                    // motor types, and the page's Add silently drops it once
                                    // MaxStepNum steps are held.
                                    MotionStep step = new MotionStep( Types );
                                    spTmp = Tool.SplitSpace( spTmp[1] );
                                    // All tokens except the last two are joint positions; the last
                                    // two are pause and time, which the setters round to whole
                                    // ticks.
                                    for( int i = 0; i < spTmp.Length - 2; i++ )
                                    {
                                        step.Position[i] = int.Parse( spTmp[i], CultureInfo.InvariantCulture );
                                    }
                                    step.Pause = float.Parse( spTmp[spTmp.Length - 2].Replace( ',', '.' ), CultureInfo.InvariantCulture );
                                    step.Time = float.Parse( spTmp[spTmp.Length - 1].Replace( ',', '.' ), CultureInfo.InvariantCulture );
                                    Pages[curPageNum].Steps.Add( step );
                                }
                                else if( spTmp[0] == "page_end" )
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            ms.Close();
                            fs.Close();
                            throw new FormatException();
                        }
                        tmp = reader.ReadLine();
                    }
                }
                else
                {
                    ms.Close();
                    fs.Close();
                    Debug.LogError( "버전이 맞지 않습니다." );
                }
            }

            ReadOnly = bReadOnly;

            fs.Close();
        }

        /// <summary>
        /// ".mtn" is written as text with a checksum trailer and ".bin" as concatenated page
        /// blocks. The file is opened with FileMode.Create before the extension is checked, so an
        /// existing file is truncated first.
        /// </summary>
        public void SaveFile( string FileName )
        {
            FileStream fs;

            try
            {
                fs = System.IO.File.Open( FileName, FileMode.Create, FileAccess.Write );
            } catch(Exception ex){
                throw ex;
            }

            if( System.IO.Path.GetExtension( FileName ) == ".mtn" )
            {
                MemoryStream ms = new MemoryStream();
                // The writer emits the UTF-8 byte order mark first, so it becomes part of the
                // checksummed bytes; the StreamReader in LoadFile skips it when reading lines.
                TextWriter writer = new StreamWriter( ms, Encoding.UTF8 );
                // A fixed "\n" keeps the byte count and checksum independent of the platform's
                // newline.
                writer.NewLine = "\n";

                writer.WriteLine( "type=motion" );

                // {0:f2} formats in the current culture and may use a comma, which LoadFile
                // accepts.
                writer.WriteLine( string.Format( "version={0:f2}", FileVersion ) );

                writer.Write( "enable=" );
                for( int i = 0; i < _Enable.Length - 1; i++ )
                {
                    writer.Write( _Enable[i] ? "1 " : "0 " );
                }
                writer.WriteLine( _Enable[_Enable.Length - 1] ? "1" : "0" );

                writer.Write( "motor_type=" );
                for( int i = 0; i < Types.Length - 1; i++ )
                {
                    writer.Write( Convert.ToInt32( Types[i] ) + " " );
                }
                writer.WriteLine( Convert.ToInt32( Types[Types.Length - 1] ) );
                // Every page is written, empty ones included, so the file holds one page block per
                // list entry.
                for( int i = 0; i < Pages.Count; i++ )
                {
                    writer.WriteLine( "page_begin" );
                    writer.WriteLine( "name={0}", Pages[i].Name );

                    writer.Write( "compliance=" );
                    for( int j = 0; j < Pages[i].Compliance.Length - 1; j++ )
                    {
                        writer.Write( Pages[i].Compliance[j] + " " );
                    }
                    writer.WriteLine( Pages[i].Compliance[Pages[i].Compliance.Length - 1] );

                    writer.WriteLine( "play_param={0} {1} {2} {3:f3} {4}",
                        Pages[i].Next, Pages[i].Exit, Pages[i].Repeat, Pages[i].Speed, Pages[i].Accel );

                    for( int j = 0; j < Pages[i].Steps.Count; j++ )
                    {
                        writer.Write( "step=" );
                        // Positions are written raw in this motion's own motor types, then pause
                        // and time with three decimals each.
                        for( int k = 0; k < Pages[i].Steps[j].Position.Length; k++ )
                        {
                            writer.Write( Pages[i].Steps[j].Position[k] + " " );
                        }
                        writer.WriteLine( "{0:f3} {1:f3}",
                            Pages[i].Steps[j].Pause, Pages[i].Steps[j].Time
                            );
                    }

                    writer.WriteLine( "page_end" );
                }
                writer.Flush();

                // The same wrapping 16-bit sum and complement that LoadFile computes, appended
                // big-endian after the text.
                UInt16 checksum = 0;
                ms.Seek( 0, SeekOrigin.Begin );
                while( ms.Position < ms.Length )
                {
                    byte tmp = (byte)ms.ReadByte();
                    fs.WriteByte( tmp );
                    checksum += tmp;
                }

                checksum = (UInt16)( 0xffff - checksum );
                fs.WriteByte( (byte)( ( checksum & 0xff00 ) >> 8 ) );
                fs.WriteByte( (byte)( ( checksum & 0x00ff ) >> 0 ) );

                writer.Close();
            }
            else if( System.IO.Path.GetExtension( FileName ) == ".bin" )
            {
                // Each page becomes one 512-byte block with positions clamped to their motor
                // range; no header block is written.
                MemoryStream mStream = this.ToStream( ref Types );
                fs.Write( mStream.ToArray(), 0, (int)mStream.Length );
            }

            fs.Close();
        }

        /// <summary>
        /// Source and target types are both this motion's Types, so MotorInfo.Convert only clamps
        /// positions to range.
        /// </summary>
        public MemoryStream ToStream()
        {
            return ToStream( ref Types );
        }

        /// <summary>
        /// Concatenates one 512-byte block per page, converting each position from this motion's
        /// Types to the given type for that joint; types needs MaxJointNum entries.
        /// </summary>
        public MemoryStream ToStream( ref MotorType[] types )
        {
            MemoryStream ms = new MemoryStream();
            for( int i = 0; i < Pages.Count; i++ )
            {
                Pages[i].ToStream( _Enable, ref Types, ref types ).WriteTo( ms );
            }

            ms.Flush();
            return ms;
        }

        /// <summary>
        /// The stream must hold one 512-byte block ahead of the pages. A page whose block fails its
        /// checksum keeps its old contents, and each good block rewrites the enable flags.
        /// </summary>
        public void FromStream( MemoryStream stream )
        {
            // skip header 1 block
            stream.Seek( 512L, SeekOrigin.Begin );

            for( int i = 0; i < Pages.Count; i++ )
            {
                Pages[i].FromStream( ref stream, ref _Enable, ref Types );
            }
        }

        /// <summary>
        /// Adds, for every page, step time × repeats divided by a speed factor; pimin scales by
        /// TimeUnit over UITimeline.secondPerFrame.
        /// </summary>
        public double CalculateTotalTime()
        {
            double pimin = (float)TimeUnit / UITimeline.secondPerFrame;
            double totalTime = 0;

            foreach( MotionPage page in Pages )
            {
                // Uses the same speed byte that MotionPage.ToStream stores. At speed 1.0 it is 32,
                // so deltaPose equals pimin; at 2.0 it is 16, which halves that page's time. Pages
                // without steps add zero.
                int deltaTime = (int)(32 / page.Speed);
                if( deltaTime > 255 ) deltaTime = 255;
                double deltaPose = 32.0f / deltaTime;
                deltaPose *= pimin;
                double playTime = page.RealPlayTime * page.Repeat / deltaPose;
                totalTime += playTime;
            }
            return totalTime;
        }
    }

    [Serializable()]
    public class MotionPage : ICloneable
    {
        public StepList Steps;

        public string Name;
        public int Repeat;
        /// <summary>
        /// Binary blocks store speed as 32 / Speed in one byte, and loading caps it at 3.0.
        /// </summary>
        public double Speed;
        public int Accel;
        /// <summary>
        /// Binary blocks keep compliance in the low nibble; loading replaces 0 or anything above 7
        /// with the default 5.
        /// </summary>
        public int[] Compliance;
        /// <summary>
        /// Next and Exit are cast to one byte in binary blocks, so values above 255 do not survive
        /// a round trip.
        /// </summary>
        public int Next;
        public int Exit;

        public bool bEdited;
        /// <summary>
        /// Set true again whenever FromStream finishes reading a block.
        /// </summary>
        public bool bSync = true;

        public MotionPage()
        {
            Compliance = new int[MotionData.MaxJointNum];
            Steps = new StepList();
            Clear();
        }

        /// <summary>
        /// Copy gives the new page its own step objects and compliance values.
        /// </summary>
        public MotionPage( MotionPage page )
            : this()
        {
            Copy( page );
        }

        public double RealPlayTime
        {
            get
            {
                double time = 0;
                for( int i = 0; i < Steps.Count; i++ )
                {
                    time += Steps[i].Pause + Steps[i].Time;
                }
                return time;
            }
        }

        /// <summary>
        /// Steps are re-created through StepList.Copy and compliance is copied value by value, so
        /// no arrays are shared; bEdited and bSync are not copied.
        /// </summary>
        public void Copy( MotionPage page )
        {
            this.Name = page.Name;
            this.Repeat = page.Repeat;
            this.Speed = page.Speed;
            this.Accel = page.Accel;
            this.Next = page.Next;
            this.Exit = page.Exit;
            this.Steps.Copy( page.Steps );

            for( int i = 0; i < MotionData.MaxJointNum; ++i )
                this.Compliance[i] = page.Compliance[i];
        }

        /// <summary>
        /// Defaults: repeat 1, speed 1.0, accel 32, every compliance 5, and no steps.
        /// </summary>
        public void Clear()
        {
            Name = string.Empty;
            Repeat = 1;
            Speed = 1.0;
            Accel = 32;
            Next = 0;
            Exit = 0;
            for( int i = 0; i < MotionData.MaxJointNum; i++ )
            {
                Compliance[i] = 5;
            }
            Steps.Clear();
        }

        /// <summary>
        /// Shallow copy: the clone shares Steps and Compliance with this page.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #region Stream

        public MemoryStream ToStream( bool[] Enables, ref MotorType[] types )
        {
            return ToStream( Enables, ref types, ref types );
        }

        /// <summary>
        /// Builds one 512-byte block: header fields in the first 64 bytes, then seven 64-byte step
        /// records.
        /// </summary>
        public MemoryStream ToStream( bool[] Enables, ref MotorType[] fromtypes, ref MotorType[] totypes )
        {
            MemoryStream ms = new MemoryStream();

            UTF8Encoding enc = new UTF8Encoding();
            byte[] data = new byte[512];	// 512 바이트단위

            for( int i = 0; i < data.Length; ++i )
                data[i] = 0;

            // Only the first 14 bytes of the UTF-8 name are kept, and byte 14 stays zero.
            byte[] names = enc.GetBytes( this.Name );
            for( int i = 0; i < 14; ++i )
            {
                if( i >= names.Length ) break;
                data[i] = names[i];
            }

            data[15] = (byte)( this.Repeat );		// Repeat
            data[16] = (byte)( 10 );				// Unit

            data[20] = (byte)( Steps.Count );
            // Speed is stored as a divisor: 1.0 gives 32, 0.5 gives 64 and 2.0 gives 16, while 0.1
            // gives 320, which is capped to 255.
            int temp_speed = (int)( 32.0 / this.Speed );
            if( temp_speed > 255 ) temp_speed = 255;
            data[22] = (byte)( temp_speed );

            data[24] = (byte)( this.Accel );	// Accel
            data[25] = (byte)( this.Next );		// Next
            data[26] = (byte)( this.Exit );		// Exit

            for( int j = 0; j < MotionData.MaxJointNum; j++ )
            {
                // The same value goes into both nibbles, so the default 5 becomes 0x55; FromStream
                // reads back only the low nibble.
                data[32 + j] = (byte)( ( Compliance[j] << 4 ) + Compliance[j] );
            }

            data[0x3f] = 0x55;
            // Record i starts at 0x40 + 64 × i. It holds 26 little-endian 16-bit positions in
            // bytes 0 to 51, pause ticks in byte 62 and time ticks in byte 63; bytes 52 to 61 stay
            // zero.
            for( int i = 0; i < MotionData.MaxStepNum; i++ )
            {
                if( i < Steps.Count )
                {
                    for( int j = 0; j < MotionData.MaxJointNum; j++ )
                    {
                        // Convert clamps to the target range (at most 4095), so bit 0x4000 is free
                        // for the disabled flag set below.
                        int value = MotorInfo.Convert( fromtypes[j], totypes[j], Steps[i].Position[j] );

                        data[( 0x40 + 64 * i ) + ( 2 * j )] = (byte)( value & 0xff );
                        data[( 0x40 + 64 * i ) + ( 2 * j ) + 1] = (byte)( ( value & 0xff00 ) >> 8 );

                        if( Enables[j] == false ) data[( 0x40 + 64 * i ) + ( 2 * j ) + 1] |= 0x40;
                    }
                    // Tick counts are truncated by the cast, not rounded.
                    data[0x40 + 64 * i + 62] = (byte)( Steps[i].Pause / MotionData.TimeUnit );
                    data[0x40 + 64 * i + 63] = (byte)( Steps[i].Time / MotionData.TimeUnit );
                }
                else
                {
                    // Unused records get the word 0x4200 for every joint: the disabled flag plus
                    // 0x200, which is 512, MotorInfo's centre for Range300.
                    for( int j = 0; j < MotionData.MaxJointNum; j++ )
                    {
                        data[( 0x40 + 64 * i ) + ( 2 * j )] = 0x00;
                        data[( 0x40 + 64 * i ) + ( 2 * j ) + 1] = 0x42;
                    }
                    data[0x40 + 64 * i + 62] = 0x00;
                    data[0x40 + 64 * i + 63] = 0x00;
                }
            }

            // Byte 0x1f is still zero here. Setting it to 0xff minus the sum makes the whole block
            // sum to 0xff modulo 256, which FromStream checks; a sum of 0x30 gives 0xCF.
            byte CheckSum = 0;
            for( int i = 0; i < data.Length; ++i )
                CheckSum += data[i];

            data[0x1f] = (byte)( 0xff - CheckSum );

            ms.Write( data, 0, data.Length );
            ms.Flush();

            return ms;
        }

        /// <summary>
        /// Reads the next 512 bytes into this page and overwrites each joint's entry in Enables
        /// from the flag bits; Types must match the types the block was written with.
        /// </summary>
        public void FromStream( ref MemoryStream stream, ref bool[] Enables, ref MotorType[] Types )
        {
            byte[] data = new byte[512];	// 512
            stream.Read( data, 0, data.Length );

            byte CheckSum = 0;
            for( int i = 0; i < data.Length; ++i )
                CheckSum += data[i];

            // On a bad checksum the method returns silently: every field keeps its value, but the
            // stream has already moved past the block.
            if( CheckSum != 0xff ) return;

            // The name runs up to the first zero byte within the first 14 bytes.
            int pData = 0;
            for( ; pData < 14; pData++ )
            {
                if( data[pData] == 0 ) break;
            }
            Name = System.Text.Encoding.UTF8.GetString( data, 0, pData );

            // 1 byte repeat
            Repeat = data[15];

            // The step count comes from byte 20; StepList.Add cuts counts above MaxStepNum, and
            // new steps start at each joint's centre.
            if( Steps.Count > 0 ) Steps.Clear();
            for( int i = 0; i < data[20]; ++i )
                Steps.Add( new MotionStep( Types ) );

            // Byte 16 picks the speed encoding. Zero means byte 22 holds Speed × 32; otherwise it
            // holds 32 / Speed. A zero divisor yields infinity, which the cap turns into 3.0.
            if( data[16] == 0x00 ) Speed = data[22] / 32.0f;
            else Speed = ( 32.0 / data[22] );
            if( Speed > 3.0 ) Speed = 3.0f;

            Accel = data[24];
            if( Accel > 127 ) Accel = 127;

            Next = data[25];
            Exit = data[26];

            for( int i = 0; i < 31; i++ )
            {
                if( i >= MotionData.MaxJointNum ) continue;
                Compliance[i] = data[32 + i] & 0x0f;
                if( Compliance[i] == 0x00 || Compliance[i] > 0x07 ) Compliance[i] = 5;
            }

            for( int i = 0; i < Steps.Count; i++ )
            {
                for( int j = 0; j < 31; j++ )
                {
                    if( j >= MotionData.MaxJointNum ) continue;
                    // Little-endian word: bytes 0x00 then 0x42 give 0x4200.
                    Steps[i].Position[j] = data[( 0x40 + 64 * i ) + ( 2 * j ) + 1] << 8;
                    Steps[i].Position[j] += data[( 0x40 + 64 * i ) + ( 2 * j )];

                    // Bit 0x4000 marks a disabled joint; each step overwrites the flag, so the
                    // last step read decides each joint's state.
                    if( ( Steps[i].Position[j] & 0x4000 ) == 0x4000 )
                    {
                        Enables[j] = false;
                    }

                    else
                    {
                        Enables[j] = true;
                    }

                    // Masking with 1023 or 4095 strips the flag bits, so 0x4200 becomes 0x200
                    // (512) for a Range300 joint; this works because each maximum is one below a
                    // power of two.
                    Steps[i].Position[j] &= MotorInfo.MaxJointValue( Types[j] );
                }

                // When byte 16 is zero, byte 63 is a rate. Time is then derived from the largest
                // move among enabled joints, measured from the previous step, or from
                // MaxJointOffset for the first step.
                if( data[16] == 0x00 )
                {
                    int tmpVal = 0;
                    int tmpMax = 0;
                    int tmpdTime = 0;
                    for( int j = 0; j < Steps[i].Position.Length; j++ )
                    {
                        if( Enables[j] )
                        {
                            if( i == 0 ) tmpVal = MotorInfo.MaxJointOffset( Types[j] ) - Steps[i].Position[j];
                            else tmpVal = Steps[i - 1].Position[j] - Steps[i].Position[j];


                            if( tmpVal < 0 ) tmpVal *= -1;
                            if( tmpVal > tmpMax ) tmpMax = tmpVal;

                        }
                    }

                    Steps[i].Pause = data[0x40 + 64 * i + 62] * MotionData.TimeUnit;
                    tmpdTime = data[0x40 + 64 * i + 63];
                    if( tmpdTime <= 0 )
                    {
                        Steps[i].Time = MotionData.TimeUnit;
                    }
                    else
                    {
                        // Ticks = largest move × 40 / (rate × 3), kept within 1 to 255: a 90-unit
                        // move at rate 20 gives 3600 / 60 = 60 ticks, and a rate of zero gives one
                        // tick.
                        int tmpTime = (int)( tmpMax * 40.0 / ( tmpdTime * 3.0 ) );
                        if( tmpTime == 0 ) tmpTime = 1;
                        else if( tmpTime > 255 ) tmpTime = 255;

                        Steps[i].Time = tmpTime * MotionData.TimeUnit;
                    }
                }
                else
                {
                    // Otherwise both bytes are direct tick counts, as ToStream writes them.
                    Steps[i].Pause = data[0x40 + 64 * i + 62] * MotionData.TimeUnit;
                    Steps[i].Time = data[0x40 + 64 * i + 63] * MotionData.TimeUnit;
                }
            }

            bSync = true;
        }
        #endregion
    } //end of class

    [Serializable()]
    public class MotionStep : ICloneable
    {
        public int[] Position;

        private double _Pause;
        private double _Time;

        /// <summary>
        /// Every joint starts at 512, the Range300 centre; a time of 1 is stored as 125 ticks.
        /// </summary>
        public MotionStep()
        {
            Position = new int[MotionData.MaxJointNum];
            for( int i = 0; i < MotionData.MaxJointNum; i++ )
            {
                Position[i] = MotorInfo.CenterJointValue( MotorType.Range300 );
            }
            Pause = 0;
            Time = 1;
        }

        /// <summary>
        /// Each joint starts at its type's centre (512 or 2048); types needs MaxJointNum entries.
        /// </summary>
        public MotionStep( MotorType[] types )
        {
            Position = new int[MotionData.MaxJointNum];
            for( int i = 0; i < MotionData.MaxJointNum; i++ )
            {
                Position[i] = MotorInfo.CenterJointValue( types[i] );
            }
            Pause = 0;
            Time = 1;
        }

        /// <summary>
        /// Allocates a new array so the copy never shares the source's positions.
        /// </summary>
        public MotionStep( MotionStep step )
        {
            Position = new int[MotionData.MaxJointNum];
            CopyFrom( ref step );
        }

        public double Pause
        {
            get
            {
                return _Pause;
            }
            set
            {
                // Rounds to the nearest whole tick.
                int t = (int)Math.Round( value / MotionData.TimeUnit );
                // Example: 0.05 is 6.25 ticks, so 6 ticks (0.048) are stored; Math.Round sends
                // exact halves to the even tick.
                _Pause = t * MotionData.TimeUnit;
            }
        }
        

        public double Time
        {
            get
            {
                return _Time;
            }
            set
            {
                // Same rounding as Pause, so a time under half a tick becomes zero here, whereas
                // binary loading sets at least one tick.
                int t = (int)Math.Round( value / MotionData.TimeUnit );
                _Time = t * MotionData.TimeUnit;
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares the Position array, which StepList.MoveUp and MoveDown
        /// rely on only until they remove the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public void CopyFrom( ref MotionStep step )
        {
            for( int i = 0; i < MotionData.MaxJointNum; i++ )
            {
                this.Position[i] = step.Position[i];
            }
            this.Pause = step.Pause;
            this.Time = step.Time;
        }

        public void CopyTo( ref MotionStep step )
        {
            for( int i = 0; i < MotionData.MaxJointNum; i++ )
            {
                step.Position[i] = this.Position[i];
            }
            step.Pause = this.Pause;
            step.Time = this.Time;
        }

        public void SetAllPosition( int value )
        {
            for( int i = 0; i < MotionData.MaxJointNum; i++ )
            {
                Position[i] = value;
            }
        }

        /// <summary>
        /// Positions are joined as "a, b, " with a trailing separator.
        /// </summary>
        public override string ToString()
        {
            string ret = string.Empty;
            for( int i = 0; i < Position.Length; i++ )
            {
                ret += string.Format( "{0}, ", Position[i] );
            }
            return ret;
        }
    }

    [Serializable()]
    public class PageList : ArrayList
    {
        /// <summary>
        /// Starts filled with MaxPageNum default pages, which MotionData indexes directly by page
        /// number.
        /// </summary>
        public PageList()
        {
            for( int i = 0; i < MotionData.MaxPageNum; i++ )
            {
                Add( new MotionPage() );
            }
        }

        new public MotionPage this[int index]
        {
            get
            {
                return (MotionPage)base[index];
            }
        }


        /// <summary>
        /// Clears instead of removing, so later pages keep their numbers and the count is
        /// unchanged.
        /// </summary>
        public void Delete( int index )
        {
            this[index].Clear();
        }

        public void Delete( int[] indexs )
        {
            for( int i = 0; i < indexs.Length; i++ )
            {
                this[indexs[i]].Clear();
            }
        }

        public void MoveUp( int index )
        {
            MoveUp( new int[] { index } );
        }


        /// <summary>
        /// Each index must be at least 1. Indexes are moved in the order given, each against the
        /// list as earlier moves left it; the clone replaces the original with the same steps and
        /// compliance.
        /// </summary>
        public void MoveUp( int[] indexs )
        {
            foreach( int i in indexs )
            {
                MotionPage tmpPage = (MotionPage)this[i].Clone();
                RemoveAt( i );
                Insert( i - 1, tmpPage );
            }
        }

        public void MoveDown( int index )
        {
            MoveDown( new int[] { index } );
        }


        /// <summary>
        /// Each index must be below the last position; ordering and cloning work as in MoveUp.
        /// </summary>
        public void MoveDown( int[] indexs )
        {
            foreach( int i in indexs )
            {
                MotionPage tmpPage = (MotionPage)this[i].Clone();
                RemoveAt( i );
                Insert( i + 1, tmpPage );
            }
        }
    }// end of class

    [Serializable()]
    public class StepList : ArrayList
    {
        public StepList() { }

        new public MotionStep this[int index]
        {
            get
            {
                return (MotionStep)base[index];
            }
        }

        /// <summary>
        /// Once MaxStepNum items are held, the value is dropped and -1 is returned instead of an
        /// index.
        /// </summary>
        public override int Add( object value )
        {
            if( Count >= MotionData.MaxStepNum ) return -1;

            return base.Add( value );
        }

        /// <summary>
        /// Inserting into a full list pushes the last item out, so the count never exceeds
        /// MaxStepNum.
        /// </summary>
        public override void Insert( int index, object value )
        {
            base.Insert( index, value );
            if( Count > MotionData.MaxStepNum )
                base.RemoveAt( Count - 1 );
        }

        /// <summary>
        /// Returns the step's new index, the same index for the first step, or -1 when the index is
        /// past the end.
        /// </summary>
        public int MoveUp( int index )
        {
            if( index >= this.Count ) return -1;
            if( index == 0 ) return index;
            MotionStep step = (MotionStep)this[index].Clone();
            RemoveAt( index-- );
            Insert( index, step );
            return index;
        }

        /// <summary>
        /// Returns the new index, or -1 when the index is past the end. Moving into the last slot
        /// appends: moving index 1 of 3 leaves 2 items, then appends at index 2.
        /// </summary>
        public int MoveDown( int index )
        {
            if( index >= this.Count ) return -1;
            if( index == this.Count - 1 ) return index;
            MotionStep step = (MotionStep)this[index].Clone();
            RemoveAt( index++ );
            if( index >= this.Count )
                this.Add( step );
            else
                Insert( index, step );
            return index;
        }

        /// <summary>
        /// Replaces the contents with fresh copies of the steps, limited to MaxStepNum by Add.
        /// </summary>
        public void Copy( StepList steps )
        {
            this.Clear();
            for( int i = 0; i < steps.Count; i++ )
            {
                this.Add( new MotionStep( steps[i] ) );
            }
        }
    }// end of class
}
