/*
 * Turns editor motion data (flows of pages of timed joint poses) into the page-based text format
 * written to the .mtn file, and turns old-format motion data back into editor pages, joints and
 * flows. UpdateSkeletion must run first: it fills the cached skeleton, enable mask and motor-type
 * arrays that every compile and build step reads. A build runs _Compile, which splits each page
 * into PageStrings of at most seven steps, links them through next and exit references, merges
 * duplicate exit pages and assigns call indexes. _Build then lays these out as numbered page
 * blocks and writes the file with a BOM and a two-byte checksum. Degree and binary position
 * conversions use each model joint's resolution and angle range.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using NORSALIO.MotionEditor.Common;
using UnityEngine;

public class MotionCompiler : SingletonBase<MotionCompiler>
{
  public static bool[] validMarks = new bool[255];
  public const float convertFileVersion = 1.01f;
  public const int maxJointCount = 26;
  public const int maxStepCount = 7;

  /// <summary>
  /// Sentinel joint values; InvalidPose fills every slot with MotorInvalidState.
  /// </summary>
  public static int MotorInvalidState = -30001;
  public static int MotorTorqueOff = -30000;

  /// <summary>
  /// Filled only by _CompileAsync, so after PreCompileAsync the compiled pages are read from here
  /// rather than from a return value.
  /// </summary>
  [HideInInspector]
  public List<PageString> globalOutput = new List<PageString>();

  public static int lastValidPageNumber;

  public GUIMain main;

  /// <summary>
  /// Set by UpdateSkeletion; the two arrays are indexed by joint id2 and have maxJointCount
  /// entries, and _Build writes them as the enable and motor_type lines.
  /// </summary>
  private List<Motion2.Joint> _cachedSkeleton;
  private bool[] _cachedMotorEnable;
  private int[] _cachedMotorType;

  /// <summary>
  /// Written at the start of the .mtn file and counted into its checksum, so the checksum covers
  /// these three bytes as well as the text.
  /// </summary>
  private byte[] _utf8BOM = new byte[] { 0xEF, 0xBB, 0xBF };

  /// <summary>
  /// On mobile platforms the application data folder cannot be written, so output goes under
  /// persistentDataPath there and under dataPath elsewhere.
  /// </summary>
  public static string OutputFolderPath
  {
    get
    {
      if (PlatformPluginsManager.IsMobile)
      {
        return Application.persistentDataPath + "/Output";
      }
      return Application.dataPath + "/Output";
    }
  }

  public static string OutputPathWithoutExtension
  {
    get
    {
      return OutputFolderPath + "/output";
    }
  }

  public static string BinPath
  {
    get
    {
      return OutputPathWithoutExtension + ".bin";
    }
  }

  public static string MtnPath
  {
    get
    {
      return OutputPathWithoutExtension + ".mtn";
    }
  }

  public static string OffsetBinPath
  {
    get
    {
      return OutputPathWithoutExtension + "_offset.bin";
    }
  }

  /// <summary>
  /// Each get builds a new 26-entry array, so callers can change the result without affecting later
  /// calls.
  /// </summary>
  public static int[] InvalidPose
  {
    get
    {
      int[] ret = new int[MotionCompiler.maxJointCount];
      for (int i = 0; i < ret.Length; i++)
      {
        ret[i] = MotorInvalidState;
      }
      return ret;
    }
  }

  public static int[] ZeroPose
  {
    get
    {
      int[] ret = new int[MotionCompiler.maxJointCount];
      for (int i = 0; i < ret.Length; i++)
      {
        ret[i] = 0;
      }
      return ret;
    }
  }

  /// <summary>
  /// Creates the output folder and the autosave folder up front, so later File.Open and
  /// WriteAllBytes calls into them do not fail on a missing directory.
  /// </summary>
  protected override void OnAwake()
  {
    base.OnAwake();

    var expected = OutputFolderPath;
    if (Directory.Exists(expected))
    {
      Debug.Log("Output directory is existed. " + expected);
    }
    else
    {
      Debug.Log("Output directory is not existed. Create a output directory. " + expected);
      Directory.CreateDirectory(expected);
    }

    var destPath = GUIMain.AutoSaveDirectory;
    if (Directory.Exists(destPath))
    {
      Debug.Log("Temp directory is existed. " + destPath);
    }
    else
    {
      Debug.Log("Temp directory is not existed. create a output directory. " + destPath);
      Directory.CreateDirectory(destPath);
    }
  }

  /// <summary>
  /// Keeps a reference to the caller's list rather than a copy, so the removals below also change
  /// the caller's list.
  /// </summary>
  public void UpdateSkeletion(List<Motion2.Joint> skeletonData)
  {
    _cachedSkeleton = skeletonData;
    // Walks backwards so that removing an entry does not shift an entry that has not yet been
    // checked; ids of 26 or more would not fit the fixed-size per-joint arrays.
    for (int i = _cachedSkeleton.Count - 1; i >= 0; i--)
    {
      if (_cachedSkeleton[i].id >= MotionCompiler.maxJointCount)
      {
        Debug.LogWarning("invalid ID!! " + _cachedSkeleton[i].id);
        _cachedSkeleton.Remove(_cachedSkeleton[i]);
      }
    }

    // The arrays are indexed by id2, not by id; an id2 outside 0..25 throws inside the try, is
    // logged, and leaves that slot false and 0.
    _cachedMotorEnable = new bool[maxJointCount];
    _cachedMotorType = new int[maxJointCount];
    for (int i = 0; i < _cachedSkeleton.Count; i++)
    {
      try
      {
        _cachedMotorEnable[_cachedSkeleton[i].id2] = _cachedSkeleton[i].enable;
        // The motor type comes only from the part-name prefix: one prefix gives Range250, four
        // others give Range360, and every other name gives Range300.
        MotorType type = _cachedSkeleton[i].partName.StartsWith("EX-") ? MotorType.Range250 :
          (_cachedSkeleton[i].partName.StartsWith("MX-") ||
          _cachedSkeleton[i].partName.StartsWith("XM") ||
          _cachedSkeleton[i].partName.StartsWith("XH") ||
          _cachedSkeleton[i].partName.StartsWith("XL-430")) ?
            MotorType.Range360 : MotorType.Range300;
        _cachedMotorType[_cachedSkeleton[i].id2] = (int)type;
      }
      catch (System.Exception)
      {
        Debug.LogWarning(i + ":" + _cachedSkeleton[i].id2);
      }
    }
  }

  /// <summary>
  /// Wraps one page in a single-unit flow with speeds of 1.0, one loop and no exit page, then
  /// builds it like any flow.
  /// </summary>
  public int BuildPage(Motion2.Page page)
  {
    var unit = new Motion2.FlowUnit
    {
      main = page,
      mainSpeed = 1.0f,
      loop = 1,
      exitSpeed = 1.0f
    };

    var flow = new Motion2.Flow();
    flow.unitList.Add(unit);
    return this.BuildFlow(flow);
  }

  public int BuildFlow(Motion2.Flow flowData)
  {
    var flowList = new List<Motion2.Flow>();
    flowList.Add(flowData);
    var pageStorage = PreCompile(flowList);
    // The page count from PreCompile becomes the storage size, and page numbering starts at 2, so
    // page 1 is written as an empty block and compiled pages fill 2 onward.
    return _Build(flowList, /* indices = */null, /* exitIndices = */null, /* pageStartIndex = */ 2, pageStorage);
  }

  /// <summary>
  /// The bucket supplies the flows together with the call indexes and exit indexes chosen for them;
  /// numbering starts at page 1, and pageStorage caps how many page slots _Build fills from the
  /// output.
  /// </summary>
  public int BuildBucket(Motion2.Bucket bucket, int pageStorage)
  {
    List<Motion2.Flow> flows;
    List<int> indices, exitIndices;
    bucket.GetBuildInfo(out flows, out indices, out exitIndices);
    return _Build(flows, indices, exitIndices, 1, pageStorage);
  }

  /// <summary>
  /// Returns how many PageStrings the page splits into at speed 1.0 and one loop, that is, how many
  /// page slots it needs.
  /// </summary>
  public int PreCompile(Motion2.Page page)
  {
    var pageStr = this._ConvertPage2ToPage1(_cachedMotorEnable, /*speed*/ 1.0f, /*loop*/ 1, page);
    return pageStr.Length;
  }

  public int PreCompile(Motion2.FlowUnit flowUnit)
  {
    var pageStr = this._CompileMainPage(flowUnit);
    return pageStr.Length;
  }

  public int PreCompile(Motion2.Flow flow)
  {
    var flowList = new List<Motion2.Flow>();
    flowList.Add(flow);
    return this.PreCompile(flowList);
  }

  /// <summary>
  /// Compiles with numbering from 1 and storage of 255, then returns only the number of PageStrings
  /// produced, which is the storage the flows need.
  /// </summary>
  public int PreCompile(List<Motion2.Flow> flowList)
  {
    var output = _Compile(flowList, null, null, 1, 255);
    if (output.Count > 0) Debug.Log("PreCompile - output Count : " + output.Count);
    return output.Count;
  }

  public int PreCompile(Motion2.Bucket bucket)
  {
    List<Motion2.Flow> flows;
    List<int> indicies, exitIndices;
    bucket.GetBuildInfo(out flows, out indicies, out exitIndices);

    var output = _Compile(flows, indicies, exitIndices, 1, 255);
    if (output.Count > 0) Debug.Log("PreCompile - output Count : " + output.Count);
    return output.Count;
  }

  /// <summary>
  /// Coroutine version of the bucket PreCompile: it runs _CompileAsync to completion and leaves the
  /// result in globalOutput.
  /// </summary>
  public System.Collections.IEnumerator PreCompileAsync(Motion2.Bucket bucket)
  {
    List<Motion2.Flow> flows;
    List<int> indicies, exitIndices;
    bucket.GetBuildInfo(out flows, out indicies, out exitIndices);

    yield return StartCoroutine(_CompileAsync(flows, indicies, exitIndices, 1, 255));
    if (globalOutput.Count > 0) Debug.Log("PreCompile - output Count : " + globalOutput.Count);
  }

  /// <summary>
  /// Compiles, then writes a header followed by one block per page number from 1 to 254. Numbers
  /// below pageStartIndex and at or above pageStartIndex plus pageStorage get empty blocks. In
  /// between, each number gets the PageString whose callIndex matches, or an empty block. For
  /// example, start 2 and storage 10 give an empty page 1, pages 2 to 11 from the output and empty
  /// pages 12 to 254. A PageString whose callIndex falls outside that window is not written.
  /// </summary>
  private int _Build(List<Motion2.Flow> flowList, List<int> indices, List<int> exitIndices, int pageStartIndex, int pageStorage)
  {
    var output = _Compile(flowList, indices, exitIndices, pageStartIndex, pageStorage);

    var mtnString = new StringBuilder();
    mtnString.Append("type=motion\n");
    // convertFileVersion is written with two decimals, which gives "version=1.01".
    mtnString.Append(string.Format("version={0:f2}", convertFileVersion) + "\n");
    mtnString.Append("enable=");
    // Writes maxJointCount values separated by single spaces, with no space after the last; the
    // last value is written on its own so the line ends with a newline.
    for (int i = 0; i < _cachedMotorEnable.Length - 1; i++)
    {
      mtnString.Append((_cachedMotorEnable[i] ? "1 " : "0 "));
    }
    mtnString.Append((_cachedMotorEnable[_cachedMotorEnable.Length - 1] ? "1" : "0") + "\n");
    mtnString.Append("motor_type=");
    for (int i = 0; i < _cachedMotorType.Length - 1; i++)
    {
      mtnString.Append(_cachedMotorType[i] + " ");
    }
    mtnString.Append(_cachedMotorType[_cachedMotorType.Length - 1] + "\n");
    for (int i = 1; i < pageStartIndex; i++)
    {
      mtnString.Append("page_begin\nname=\ncompliance=5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5\nplay_param=0 0 1 1.0 32\npage_end\n");
    }

    for (int i = pageStartIndex; i < pageStorage + pageStartIndex; i++)
    {
      // Page blocks are found by callIndex, not by position in the list, so the order of output
      // does not matter here.
      PageString ps = output.Find(p => p.callIndex == i);
      mtnString.Append(ps != null ? ps.ToStringFormat() : "page_begin\nname=\ncompliance=5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5\nplay_param=0 0 1 1.0 32\npage_end\n");
    }

    for (int i = pageStorage + pageStartIndex; i < 255; i++)
    {
      mtnString.Append("page_begin\nname=\ncompliance=5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5\nplay_param=0 0 1 1.0 32\npage_end\n");
    }

    var data = Encoding.UTF8.GetBytes(mtnString.ToString());

    // The ushort addition wraps modulo 65536; the stored value is 0xFFFF minus that sum.
    ushort sum = 0;
    foreach (byte b in _utf8BOM)
    {
      sum += b;
    }
    foreach (byte b in data)
    {
      sum += (ushort)b;
    }
    sum = (ushort)(0xFFFF - sum);

    // Stored high byte first; for example, a wrapped sum of 0x1234 gives 0xEDCB, written as 0xED
    // then 0xCB after the text.
    var checksum = new byte[] { (byte)((sum & 0xFF00) >> 8), (byte)((sum & 0x00FF)) };
    var fileData = new byte[_utf8BOM.Length + data.Length + checksum.Length];
    System.Array.Copy(_utf8BOM, 0, fileData, 0, _utf8BOM.Length);
    System.Array.Copy(data, 0, fileData, _utf8BOM.Length, data.LongLength);
    System.Array.Copy(checksum, 0, fileData, _utf8BOM.Length + data.LongLength, checksum.LongLength);

    using (var stream = File.Open(MtnPath, FileMode.Create, FileAccess.Write))
    {
      // Every byte is written, a checksum byte of 0x00 included.
      foreach (byte b in fileData)
      {
        stream.WriteByte(b);
      }
      stream.Close();
    }

    Debug.Log("Build - output Count : " + output.Count + ":" + pageStorage);

    return output.Count;
  }

  /// <summary>
  /// Index i of the input is used as the model joint index for both resolution and angle range, so
  /// the array must follow model joint order.
  /// </summary>
  public int[] ConvertPose(float[] poseAngle)
  {
    var poseBinary = new int[poseAngle.Length];

    for (int i = 0; i < poseAngle.Length; i++)
    {
      poseBinary[i] = this.ConvertDegreeToBinary(i, poseAngle[i]);
    }

    return poseBinary;
  }

  /// <summary>
  /// The result length comes from the model's joint count, so poseBinary must have at least that
  /// many entries.
  /// </summary>
  public float[] ConvertPose(int[] poseBinary)
  {
    var poseAngle = new float[main.modelController.MainModel.JointCount];

    for (int i = 0; i < poseAngle.Length; i++)
    {
      float angle = this.ConvertBinaryToDegree(i, poseBinary[i]);
      poseAngle[i] = angle;
    }

    return poseAngle;
  }

  /// <summary>
  /// Converts offsets without the half-range centring used for poses; for example, 10 degrees at
  /// resolution 4096 and range 360 gives round(10 × 11.378) = 114. Negative offsets stay negative.
  /// </summary>
  public int[] ConvertOffsetPose(float[] offsetPoseAngle)
  {
    var offsetPoseBinary = new int[offsetPoseAngle.Length];

    for (int i = 0; i < offsetPoseAngle.Length; i++)
    {
      int resolution = main.modelController.MainModel.Resolutions[i];
      float angleRange = main.modelController.MainModel.AngleRanges[i];
      offsetPoseBinary[i] = _ConvertDegreeToBinary2(resolution, angleRange, offsetPoseAngle[i]);
    }

    return offsetPoseBinary;
  }

  /// <summary>
  /// Inverse of ConvertOffsetPose, using the rule in _ConvertBinaryOffsetToDegree that values of
  /// 1024 or more are negative.
  /// </summary>
  public float[] ConvertOffsetPose(int[] offsetPoseBinary)
  {
    var offsetPoseAngle = new float[offsetPoseBinary.Length];

    for (int i = 0; i < offsetPoseBinary.Length; i++)
    {
      int resolution = main.modelController.MainModel.Resolutions[i];
      float angleRange = main.modelController.MainModel.AngleRanges[i];
      offsetPoseAngle[i] = _ConvertBinaryOffsetToDegree(resolution, angleRange, offsetPoseBinary[i]);
      Debug.LogWarning(resolution + ":" + angleRange + ":" + offsetPoseBinary[i] + ":" + offsetPoseAngle[i]);
    }

    return offsetPoseAngle;
  }

  /// <summary>
  /// Builds a 512-byte offset packet and returns it in a MemoryStream. The same bytes are also
  /// written to OffsetBinPath. After Write, the stream is positioned at its end.
  /// </summary>
  public MemoryStream MakeOffsetStream(int[] ids, int[] offset)
  {
    var zeroPose = ZeroPose;
    // Each ids entry must be a joint index below 26, and offset must be at least as long as ids;
    // joints not listed keep an offset of 0.
    for (int i = 0; i < ids.Length; i++)
    {
      zeroPose[ids[i]] = offset[i];
    }
    for (int i = 0; i < offset.Length; i++)
    {
      Debug.LogWarning("offset : " + offset[i]);
    }

    MemoryStream stream = new MemoryStream();
    UTF8Encoding encoder = new UTF8Encoding();
    // The buffer is already zeroed by allocation; the loop keeps every byte that is not set below
    // at 0, and the checksum sum depends on that.
    byte[] bytes = new byte[512];
    for (int i = 0; i < bytes.Length; i++)
    {
      bytes[i] = 0x00;
    }

    // At most 14 bytes of the label are copied; the label here is shorter, so only its own bytes
    // are used.
    byte[] strBytes = encoder.GetBytes("Offset");
    for (int i = 0; i < 14; i++)
    {
      if (i >= strBytes.Length) { break; }
      bytes[i] = strBytes[i];
    }

    bytes[15] = 0x01; // version
    bytes[16] = 0x0A; // subversion
    bytes[20] = 0x02; // offset write
    bytes[22] = 0x20; //packet size
    bytes[24] = 0x20; // packetcount
    bytes[25] = 0x00;
    bytes[26] = 0x00;
    for (int i = 0; i < 26; i++)
    {
      bytes[32 + i] = 0x55;
    }
    bytes[63] = 0x55; // extra

    // Three 64-byte blocks start at 64, 128 and 192. Each holds 26 two-byte values, low byte
    // first, and ends with two zero bytes. The first two blocks hold 0x0200 for every joint; only
    // the last block carries the offsets.
    for (int i = 0; i < 3; i++)
    {
      if (i == (3 - 1))
      {
        for (int j = 0; j < 26; j++)
        {
          // Casting to ushort keeps the low 16 bits, so a negative offset such as -5 is stored as
          // 0xFFFB, written as 0xFB then 0xFF.
          ushort data = (ushort)zeroPose[j];
          Debug.Log(zeroPose[j] + ":" + data);
          bytes[64 + 64 * i + 2 * j] = (byte)(data & 0x00FF);
          bytes[64 + 64 * i + 2 * j + 1] = (byte)((data & 0xFF00) >> 8);
        }
      }
      else
      {
        for (int j = 0; j < 26; j++)
        {
          bytes[64 + 64 * i + 2 * j] = 0x00;
          bytes[64 + 64 * i + 2 * j + 1] = 0x02;
        }
      }
      bytes[64 + 64 * i + 62] = 0x00;
      bytes[64 + 64 * i + 63] = 0x00;
    }

    string log = string.Empty;
    for (int i = 64; i < 128; i++)
    {
      log += " " + bytes[i];
    }
    Debug.Log(log);
    log = string.Empty;
    for (int i = 128; i < 192; i++)
    {
      log += " " + bytes[i];
    }
    Debug.Log(log);
    log = string.Empty;
    for (int i = 192; i < 256; i++)
    {
      log += " " + bytes[i];
    }
    Debug.Log(log);

    // The sum wraps at 256, and byte 31 is still 0 while summing, so after the assignment below
    // all 512 bytes add up to 0xFF modulo 256.
    byte checkSum = 0;

    for (int i = 0; i < bytes.Length; i++)
    {
      checkSum += bytes[i];
    }

    bytes[31] = (byte)(0xFF - checkSum);

    stream.Write(bytes, 0, bytes.Length);
    stream.Flush();

    File.WriteAllBytes(OffsetBinPath, bytes);

    return stream;
  }

  /// <summary>
  /// Same algorithm as _Compile, step for step, but it writes into globalOutput and yields to the
  /// frame loop periodically so a large bucket does not stall one frame.
  /// </summary>
  private System.Collections.IEnumerator _CompileAsync(List<Motion2.Flow> flowData, List<int> indices, List<int> exitIndices, int pageStartIndex, int pageStorage)
  {
    globalOutput.Clear();

    int indexHead = pageStartIndex;
    int accumulateIdx = -1;
    // Counts non-null flows; the coroutine yields after every fifth one, because toggle runs from
    // 0 to 4 and then resets.
    int toggle = 0;

    for (int i = 0; i < flowData.Count; i++)
    {
      var flow = flowData[i];
      if (flow == null) continue;

      var mainOutput = new List<PageString>();
      var exitOutput = new List<PageString>();

      for (int j = 0; j < flow.unitList.Count; j++)
      {
        var unit = flow.unitList[j];
        var mainPageStr = this._CompileMainPage(unit);
        if (mainPageStr == null) continue;

        if (mainPageStr.Length > 0)
        {
          mainPageStr[0].callSite = unit.callSite || j == 0 ? true : false;
        }

        if (j == 0 || unit.callSite)
        {
          accumulateIdx++;
          for (int k = 0; k < mainPageStr.Length; k++)
          {
            if (k == 0)
            {
              mainPageStr[k].callIndex = indices == null ? indexHead : indices[indexHead -1];
              indexHead++;
            }
          }
        }


        foreach (var v in mainPageStr)
        {
          mainOutput.Add(v);
        }

        PageString[] exitPageStr = null;
        bool isContained = false;

        if (unit.IsExitable)
        {
          // case Call Site :  exit 가 같을 경우 사용한다. 
          if (j == 0 || unit.callSite)
          {
            if (exitIndices != null && exitIndices[accumulateIdx] > 0 && exitIndices[accumulateIdx] <= pageStorage)
            {
              exitPageStr = this._CompileExitPage(unit);
              if (exitPageStr.Length > 0)
              {
                for (int k = 0; k < exitPageStr.Length; k++)
                {
                  exitPageStr[k].next = null;
                }
                exitPageStr[0].callIndex = exitIndices[accumulateIdx] > -1 ? exitIndices[accumulateIdx] : -1;
                exitPageStr[0].callSite = true;
              }
              isContained = true;
            }
          }

          // 1. mainStor : 이전 Array (안에서만)
          if (isContained == false)
          {
            for (int k = 0; k < mainOutput.Count; k++)
            {
              if (mainOutput[k].name == unit.exit.name && mainOutput[k].speed == unit.exitSpeed)
              {
                isContained = true;
                exitPageStr = new PageString[] { mainOutput[k] };
                break;
              }
            }
          }

          // 2. globalOutput : 이전 Array (전체)
          if (isContained == false)
          {
            for (int k = 0; k < globalOutput.Count; k++)
            {
              if (globalOutput[k].name == unit.exit.name && globalOutput[k].speed == unit.exitSpeed)
              {
                isContained = true;
                exitPageStr = new PageString[] { globalOutput[k] };
                break;
              }
            }
          }
          // 3. 새로운 값 : 
          if (isContained == false)
          {
            exitPageStr = this._CompileExitPage(unit);
            for (int k = 0; k < exitPageStr.Length; k++)
            {
              exitPageStr[k].next = null;
            }
          }
        }

        if (exitPageStr != null && exitPageStr.Length > 0)
        {
          foreach (var pageStr in exitPageStr)
          {
            exitOutput.Add(pageStr);
          }
          foreach (var v in mainPageStr)
          {
            v.exit = exitPageStr[0];
          }
        }
      }

      for (int j = 0; j < mainOutput.Count - 1; j++)
      {
        mainOutput[j].next = mainOutput[j + 1];
        if (mainOutput[j].exitEqualsNext)
        {
          mainOutput[j].exit = mainOutput[j].next;
        }
      }

      if (flow.returnIndex >= 0 && mainOutput.Count > 0)
      {
        var returnUnitName = flow.unitList[flow.returnIndex].main.name;
        List<PageString> psList = mainOutput.FindAll(ps => ps.name == returnUnitName);
        mainOutput[mainOutput.Count - 1].next = psList[0];
      }

      foreach (var v in mainOutput)
      {
        globalOutput.Add(v);
      }

      foreach (var pageStr in exitOutput)
      {
        if (!globalOutput.Contains(pageStr))
        {
          globalOutput.Add(pageStr);
        }
      }

      if (toggle == 4)
      {
        toggle = 0;
        yield return null;
      }
      else
      {
        toggle++;
      }
    }

    // Duplicate exits are merged only after all flows are in globalOutput, because a duplicate may
    // sit in any flow.
    _RemoveOverlapExit(globalOutput);

    yield return null;

    _SetRemainDefaultIndex(globalOutput, indexHead, ref indices, ref exitIndices);
  }

  /// <summary>
  /// Compiles every flow into a flat list of PageStrings linked by next and exit. Call-site pages
  /// take call indexes from indices or sequentially from pageStartIndex; other pages get free
  /// numbers at the end, and the list comes back sorted by callIndex.
  /// </summary>
  private List<PageString> _Compile(List<Motion2.Flow> flowData, List<int> indices, List<int> exitIndices, int pageStartIndex, int pageStorage)
  {
    var output = new List<PageString>();
    // indexHead counts numbered call sites from pageStartIndex. accumulateIdx counts call-site
    // units across all flows and indexes exitIndices.
    int indexHead = pageStartIndex;
    int accumulateIdx = -1;

    for (int i = 0; i < flowData.Count; i++)
    {
      var flow = flowData[i];
      if (flow == null) continue;

      var mainOutput = new List<PageString>();
      var exitOutput = new List<PageString>();

      for (int j = 0; j < flow.unitList.Count; j++)
      {
        var unit = flow.unitList[j];
        var mainPageStr = this._CompileMainPage(unit);
        if (mainPageStr == null) continue;

        // Only the first PageString of a split page can be a call site; the first unit of a flow
        // is treated as one even when its flag is off.
        if (mainPageStr.Length > 0)
        {
          mainPageStr[0].callSite = unit.callSite || j == 0 ? true : false;
        }

        // accumulateIdx advances for each call-site unit even when its page compiled to nothing,
        // but indexHead advances only when a first PageString exists to number. With indices
        // given, call site n takes indices[n - 1], counting n from pageStartIndex.
        if (j == 0 || unit.callSite)
        {
          accumulateIdx++;
          for (int k = 0; k < mainPageStr.Length; k++)
          {
            if (k == 0)
            {
              // With indices null this is indexHead itself: flows starting at 1 number their call
              // sites 1, 2, 3 in order.
              mainPageStr[k].callIndex = indices == null ? indexHead : indices[indexHead - 1];
              indexHead++;
            }
          }
        }

        foreach (var v in mainPageStr)
        {
          mainOutput.Add(v);
        }

        PageString[] exitPageStr = null;
        bool isContained = false;

        // The exit page is chosen in order of preference: a freshly compiled page when this call
        // site has an exit index from 1 to pageStorage, then an equal page by name and speed
        // already in this flow, then one in earlier flows, and only then a new compile. Reuse
        // makes several pages share one exit object.
        if (unit.IsExitable)
        {
          // case Call Site :  exit 가 같을 경우 사용한다. 
          if (j == 0 || unit.callSite)
          {
            if (exitIndices != null && exitIndices[accumulateIdx] > 0 && exitIndices[accumulateIdx] <= pageStorage)
            {
              exitPageStr = this._CompileExitPage(unit);
              if (exitPageStr.Length > 0)
              {
                for (int k = 0; k < exitPageStr.Length; k++)
                {
                  exitPageStr[k].next = null;
                }
                exitPageStr[0].callIndex = exitIndices[accumulateIdx] > -1 ? exitIndices[accumulateIdx] : -1;
                exitPageStr[0].callSite = true;
              }
              isContained = true;
            }
          }

          // 1. mainStor : 이전 Array (안에서만)
          if (isContained == false)
          {
            for (int k = 0; k < mainOutput.Count; k++)
            {
              if (mainOutput[k].name == unit.exit.name && mainOutput[k].speed == unit.exitSpeed)
              {
                isContained = true;
                exitPageStr = new PageString[] { mainOutput[k] };
                break;
              }
            }
          }

          // 2. globalOutput : 이전 Array (전체)
          if (isContained == false)
          {
            for (int k = 0; k < output.Count; k++)
            {
              if (output[k].name == unit.exit.name && output[k].speed == unit.exitSpeed)
              {
                isContained = true;
                exitPageStr = new PageString[] { output[k] };
                break;
              }
            }
          }
          // 3. 새로운 값 : 
          if (isContained == false)
          {
            exitPageStr = this._CompileExitPage(unit);
            for (int k = 0; k < exitPageStr.Length; k++)
            {
              exitPageStr[k].next = null;
            }
          }
        }

        // Every PageString of the split main page points to the first exit PageString, so leaving
        // from any part of the page goes to the start of the exit.
        if (exitPageStr != null && exitPageStr.Length > 0)
        {
          foreach (var pageStr in exitPageStr)
          {
            exitOutput.Add(pageStr);
          }
          foreach (var v in mainPageStr)
          {
            v.exit = exitPageStr[0];
          }
        }
      }

      // Links the flow's pages in order across unit boundaries; where exitEqualsNext is set, the
      // exit is replaced by that next page.
      for (int j = 0; j < mainOutput.Count - 1; j++)
      {
        mainOutput[j].next = mainOutput[j + 1];
        if (mainOutput[j].exitEqualsNext)
        {
          mainOutput[j].exit = mainOutput[j].next;
        }
      }

      // Closes a loop: the last page's next goes to the first PageString named exactly like the
      // return unit's page. Split parts carry numeric suffixes, so this finds the first part.
      if (flow.returnIndex >= 0 && mainOutput.Count > 0)
      {
        var returnUnitName = flow.unitList[flow.returnIndex].main.name;
        List<PageString> psList = mainOutput.FindAll(ps => ps.name == returnUnitName);
        mainOutput[mainOutput.Count - 1].next = psList[0];
      }

      foreach (var v in mainOutput)
      {
        output.Add(v);
      }

      // An exit reused from an earlier flow is already in output, and the Contains check keeps it
      // from being added twice.
      foreach (var pageStr in exitOutput)
      {
        if (!output.Contains(pageStr))
        {
          output.Add(pageStr);
        }
      }
    }

    _RemoveOverlapExit(output);

    _SetRemainDefaultIndex(output, indexHead, ref indices, ref exitIndices);

    return output;
  }

  /// <summary>
  /// Gives every PageString with a callIndex of zero or below the lowest number from 1 that is not
  /// reserved, then sorts by callIndex. For example, with indices [1, 2, 3] and exitIndices [5],
  /// unnumbered pages get 4, 6, 7 and so on.
  /// </summary>
  private static void _SetRemainDefaultIndex(List<PageString> output, int indexHead, ref List<int> indices, ref List<int> exitIndices)
  {
    // When no indices were given, numbers 1 to indexHead - 1 are reserved. Under BuildFlow this
    // includes page 1, which _Build writes empty.
    if (indices == null)
    {
      indices = new List<int>();
      for (int i = 1; i < indexHead; i++)
      {
        indices.Add(i);
      }
    }
    if (exitIndices == null)
    {
      exitIndices = new List<int>();
    }

    int index = 1;
    for (int i = 0; i < output.Count; i++)
    {
      if (output[i].callIndex <= 0)
      {
        while (indices.Contains(index) || exitIndices.Contains(index)) { index++; }
        output[i].callIndex = index;
        index++;
      }

    }

    output.Sort((PageString ps1, PageString ps2) => ps1.callIndex.CompareTo(ps2.callIndex));
  }

  /// <summary>
  /// Iterates over a snapshot because the loop removes entries from output.
  /// </summary>
  private static void _RemoveOverlapExit(List<PageString> output)
  {
    var temp = output.ToArray();
    for (int i = 0; i < temp.Length; i++)
    {
      var page = temp[i];
      // A call-site exit has a fixed call index and is kept. Any other exit with an equal name and
      // speed elsewhere in output is removed and the page is repointed, preferring a call-site
      // match, otherwise the first match.
      if (page.exit != null && !page.exit.callSite)
      {
        List<PageString> pageContains = output.FindAll(p => page.exit != p && (page.exit.name == p.name && page.exit.speed == p.speed));
        if (pageContains.Count > 0)
        {
          PageString containCallSite = pageContains.Find(p => p.callSite == true);
          if (containCallSite != null)
          {
            output.Remove(page.exit);
            page.exit = containCallSite;
          }
          else
          {
            output.Remove(page.exit);
            page.exit = pageContains[0];
          }
        }
      }
    }
  }

  /// <summary>
  /// The callIndex is padded to three digits, so sorting the lines as text also sorts them by call
  /// index up to 999.
  /// </summary>
  private static void _LogWriteFile(List<PageString> output, string path)
  {
    var strLine = new List<string>();
    for (int i = 0; i < output.Count; i++)
    {
      var pageStr = output[i];
      strLine.Add(string.Format("{0:d3} \t {1} \t {2:f1} \t {3} \t {4}", pageStr.callIndex, pageStr.name, pageStr.speed, pageStr.next == null ? "NULL" : pageStr.next.name, pageStr.exit == null ? "NULL" : pageStr.exit.name));
    }
    strLine.Sort();
    System.IO.File.WriteAllLines(path, strLine.ToArray(), Encoding.Default);
  }

  private static void _PrintOutputs(List<PageString> output)
  {
    string log = string.Empty;
    for (int i = 0; i < output.Count; i++)
    {
      log += _GetOutputDebug(output[i]);
    }
    if (output.Count > 0) Debug.Log(log);
  }

  /// <summary>
  /// 999 stands in for a missing next or exit in the debug line.
  /// </summary>
  private static string _GetOutputDebug(PageString output)
  {
    return string.Format("{0:d3}\t{1}\t{3:f2}\t{4:d3}\t{5:d3}\t{2}\n", output.callIndex, output.callSite, output.name, output.speed, output.next == null ? 999 : output.next.callIndex, output.exit == null ? 999 : output.exit.callIndex);
  }

  private PageString[] _CompileMainPage(Motion2.FlowUnit unit)
  {
    return this._ConvertPage2ToPage1(_cachedMotorEnable, unit.mainSpeed, unit.loop, unit.main);
  }

  private PageString[] _CompileExitPage(Motion2.FlowUnit unit)
  {
    // Exit pages are always compiled with one loop and the unit's exit speed.
    return this._ConvertPage2ToPage1(_cachedMotorEnable, unit.exitSpeed, /*loop*/ 1, unit.exit);
  }

  /// <summary>
  /// Rebuilds editor flows from old data by following its next links. pages must be parallel to
  /// oldVersionData.Pages; page numbers are 1-based, with 0 meaning none.
  /// </summary>
  public List<Motion2.Flow> DecompileFlows(MotionData oldVersionData, List<Motion2.Page> pages)
  {
    var flows = new List<Motion2.Flow>();
    // Fixed at 255 entries, so the old data can hold at most 255 pages.
    var visitedPage = new bool[255];
    var nextPage = new int[255];
    var exitPage = new int[255];
    var speed = new float[255];
    var loop = new int[255];
    for (int i = 0; i < oldVersionData.Pages.Count; i++)
    {
      nextPage[i] = oldVersionData.Pages[i].Next;
      exitPage[i] = oldVersionData.Pages[i].Exit;
      speed[i] = (float)oldVersionData.Pages[i].Speed;
      loop[i] = oldVersionData.Pages[i].Repeat;
    }

    for (int i = 0; i < pages.Count; i++)
    {
      if (visitedPage[i])
        continue;

      int x;
      if (int.TryParse(pages[i].name, out x))
      {
        continue;
      }

      var flow = new Motion2.Flow();
      var idx = i;
      flow.unitList.Add(new Motion2.FlowUnit
      {
        main = pages[idx],
        mainSpeed = speed[idx],
        exit = exitPage[idx] > 0 ? pages[exitPage[idx] - 1] : null,
        exitSpeed = exitPage[idx] > 0 ? speed[exitPage[idx] - 1] : 1,
        callSite = int.TryParse(pages[idx].name, out x) ? false : true,
        loop = loop[idx]
      });

      visitedPage[idx] = true;
      // Follows next until it is 0 or reaches a page already in this flow; that page's position
      // becomes returnIndex so the flow loops back there. visitedPage only prevents a visited page
      // from starting a flow, so a chain can still run into pages another flow has used.
      while (nextPage[idx] > 0)
      {
        idx = nextPage[idx] - 1;

        var containsLoop = false;
        for (int j = 0; j < flow.unitList.Count; j++)
        {
          if (flow.unitList[j].main == pages[idx])
          {
            flow.returnIndex = j;
            containsLoop = true;
            break;
          }
        }

        if (containsLoop) 
          break;

        flow.unitList.Add(new Motion2.FlowUnit
        {
          main = pages[idx],
          mainSpeed = speed[idx],
          exit = exitPage[idx] > 0 ? pages[exitPage[idx] - 1] : null,
          exitSpeed = exitPage[idx] > 0 ? speed[exitPage[idx] - 1] : 1,
          callSite = int.TryParse(pages[idx].name, out x) ? false : true,
          loop = loop[idx]
        });
        visitedPage[idx] = true;
      }

      // A flow is named after its first page.
      flow.name = flow.unitList[0].main.name;
      flows.Add(flow);
    }

    return flows;
  }

  /// <summary>
  /// Converts each old page into an editor page named "number name" with the old acceleration and
  /// per-joint compliance. Its steps are placed on frames counted from the cumulative step times
  /// divided by 0.008.
  /// </summary>
  public List<Motion2.Page> DecompilePages(MotionData oldVersionData, List<Motion2.Joint> joints)
  {
    var pages = new List<Motion2.Page>();

    for (int i = 0; i < oldVersionData.Pages.Count; i++)
    {
      var oldPage = oldVersionData.Pages[i];
      // A name whose first character is the null character is treated as empty.
      if (!string.IsNullOrEmpty(oldPage.Name) && oldPage.Name[0] == 0)
      {
        oldPage.Name = string.Empty;
      }

      var page = new Motion2.Page(string.Format("{0} {1}", i + 1, oldPage.Name), joints.Count);
      page.parameter.compileSize = 1;
      page.parameter.accelerationLevel = oldPage.Accel;
      for (int j = 0; j < joints.Count; j++)
      {
        page.parameter.compliances[j] = oldPage.Compliance[joints[j].id2];
      }

      float defaultTime = 0f;
      for (int j = 0; j < oldPage.Steps.Count; j++)
      {
        var step = oldPage.Steps[j];
        Motion2.Pose pose = new Motion2.Pose(joints.Count);
        for (int k = 0; k < joints.Count; k++)
        {
          // Resolution and range come from the part-name prefix: one prefix gives 1024 and 300,
          // another gives 4096 and 250, and all others give 4096 and 360. For example, 512 at
          // 1024/300 gives 0 degrees.
          int resolution = joints[k].partName.StartsWith("AX") ? 1024 : 4096;
          float angleRange = (joints[k].partName.StartsWith("AX")) ? 300 : (joints[k].partName.StartsWith("EX")) ? 250 : 360;
          pose.angleList[k] = _ConvertBinaryPositionToDegree(resolution, angleRange, step.Position[joints[k].id2]);
        }

        // Frames are cumulative; for example, a step time of 0.4 gives frame 50, and a following
        // pause of 0.2 adds a copy of the same pose at frame 75, so the pose is held through the
        // pause.
        defaultTime += (float)step.Time;
        page.stepList.Add(new Motion2.Step { frame = Mathf.RoundToInt(defaultTime / 0.008f), pose = pose });
        if (step.Pause > 0)
        {
          defaultTime += (float)step.Pause;
          page.stepList.Add(new Motion2.Step { frame = Mathf.RoundToInt(defaultTime / 0.008f), pose = new Motion2.Pose(pose) });
        }
      }

      pages.Add(page);
    }

    return pages;
  }

  /// <summary>
  /// Creates one joint per enable flag, with id and id2 both set to the position and a part name
  /// chosen from the motor type.
  /// </summary>
  public List<Motion2.Joint> DecompileJoints(MotionData oldVersionData)
  {
    var joints = new List<Motion2.Joint>();

    var jointEnables = oldVersionData.GetJointEnables();
    var motorTypes = oldVersionData.Types;
    for (int i = 0; i < jointEnables.Length; i++)
    {
      bool enable = jointEnables[i];
      MotorType motorType = motorTypes[i];
      // Each name returned for a type starts with the prefix that UpdateSkeletion maps back to
      // that same type, so the type survives the round trip.
      var partName = GetModelName(motorType);
      joints.Add(new Motion2.Joint(i, i, partName, enable, -1));
    }

    return joints;
  }

  /// <summary>
  /// Splits one editor page into consecutive PageStrings of at most maxStepCount steps. Gaps longer
  /// than 255 frames are broken up first, and a repeated pose becomes a pause on the previous step.
  /// Returns an empty array for a null page or a page with no steps.
  /// </summary>
  private PageString[] _ConvertPage2ToPage1(bool[] idMask, float speed, int loop, Motion2.Page page)
  {
    if (page == null || page.stepList.Count == 0) return new PageString[0];

    // The first step is forced to frame 0 and serves as the starting point for SplitStep's gap
    // measurements.
    var startStep = page.stepList[0];
    startStep.frame = 0;
    int prevStepFrame = 0;
    var realStepList = new List<Motion2.Step>();
    // Runs once; prevStepFrame stays 0, so SplitStep adds no frame offset.
    for (int i = 0; i < 1; i++)
    {
      foreach (var step in page.stepList)
      {
        SplitStep(realStepList, prevStepFrame, step, ref startStep);
      }

      if (realStepList.Count <= maxStepCount)
        break;

      prevStepFrame = startStep.frame;
    }

    var output = new List<PageString>();
    var prevStepCount = 0;
    bool isSplit = false;
    bool isLoopByCompile = false;
    int idx = 0;
    // Each pass fills one PageString. A step that does not fit is left at idx for the next
    // PageString, and prevStepCount carries over, so that step's play time still counts from the
    // last step of the previous PageString.
    while (true)
    {
      bool prevPosEquals = false;
      PageString pageStr = new PageString();

      // The condition allows one more pass at seven steps, so a repeated pose right after the
      // seventh step can still become its pause.
      while (pageStr.steps.Count <= maxStepCount)
      {
        int current = idx;
        // Reaching the end of the steps ends the whole split. If this happens in the first
        // PageString, the page fit in one part, and the loop count is stored on it directly.
        if (realStepList.Count <= current)
        {
          if (output.Count == 0) 
            isLoopByCompile = true;
          isSplit = true;
          idx++;
          break;
        }

        // A pose equal to the previous one adds no step, but the previous pose must not itself
        // have been merged, so two repeats in a row produce a new step for the second one.
        bool samePosNextPos = (pageStr.steps.Count > 0) ? (!prevPosEquals && (realStepList[current - 1].pose == realStepList[current].pose)) : false;
        if (samePosNextPos)
        {
          int prevIndex = pageStr.steps.Count - 1;
          // Times are frame differences times 0.008; for example, a gap of 125 frames gives 1.0.
          pageStr.pauseTimes[prevIndex] = (realStepList[current].frame - prevStepCount) * 0.008f;
        }
        else
        {
          if (pageStr.steps.Count >= maxStepCount)
            break;

          pageStr.steps.Add(this._ConvertPose2ToPose1(idMask, prevStepCount, realStepList[current].pose));
          pageStr.pauseTimes.Add(0);
          pageStr.playTimes.Add((realStepList[current].frame - prevStepCount) * 0.008f);
        }

        idx++;
        prevStepCount = realStepList[current].frame;
        prevPosEquals = samePosNextPos;
      }

      if (pageStr.steps.Count > 0)
      {
        // Later parts take the page name plus the number of parts already made, for example
        // "walk", "walk1", "walk2".
        pageStr.name = output.Count == 0 ? page.name : page.name + output.Count;
        pageStr.compliance = page.parameter.ConvertOldCompliance(idMask, _cachedSkeleton);
        pageStr.loop = isLoopByCompile ? loop : 1;
        pageStr.speed = speed;
        pageStr.acceleration = page.parameter.accelerationLevel;
        output.Add(pageStr);
      }

      if (isSplit)
      {
        break;
      }
    }

    // A page split into several parts cannot loop inside one part, so its parts are appended loop
    // - 1 more times. For example, a loop of 3 with 2 parts adds parts named with suffixes 2 to 5,
    // giving 6 in total.
    if (!isLoopByCompile && loop > 1)
    {
      var frist = output.ToArray();
      for (int i = 0; i < loop - 1; i++)
      {
        for (int j = 0; j < frist.Length; j++)
        {
          output.Add(new PageString(page.name + output.Count, frist[j]));
        }
      }
    }

    return output.ToArray();
  }

  /// <summary>
  /// Appends goalStep to realStepList and first inserts interpolated steps every 255 frames
  /// whenever the gap from prevStep exceeds 255. For example, prev 0 and goal 600 insert frames 255
  /// and 510 at rates 0.425 and 0.85, leaving gaps of 255, 255 and 90. prevStep then becomes
  /// goalStep for the next call.
  /// </summary>
  private static void SplitStep(List<Motion2.Step> realStepList, int frameOffset, Motion2.Step goalStep, ref Motion2.Step prevStep)
  {
    goalStep.frame += frameOffset;

    int SPLIT_FRAME = 255;
    int timePassedCount = prevStep.frame;
    int timeLoad = goalStep.frame - timePassedCount;

    timeLoad -= SPLIT_FRAME;
    while (timeLoad > 0)
    {
      Debug.Log("Split long step!");
      timePassedCount += SPLIT_FRAME;
      float rate = (float)(timePassedCount - prevStep.frame) / (float)(goalStep.frame - prevStep.frame);

      var split = new Motion2.Step()
      {
        frame = timePassedCount,
        pose = prevStep.pose + (goalStep.pose - prevStep.pose) * rate
      };
      realStepList.Add(split);
      timeLoad -= SPLIT_FRAME;
    }

    prevStep = goalStep;
    // A goal on the same frame as the last listed step is not added again, which also stops the
    // first step from being listed twice.
    if (realStepList.Count == 0 || realStepList[realStepList.Count - 1].frame != goalStep.frame)
      realStepList.Add(goalStep);
  }

  /// <summary>
  /// Builds a 26-slot position array by id2. Enabled slots convert the angle of the skeleton joint
  /// with that id2, using that joint's skeleton index for the model's resolution and range.
  /// Disabled slots get 512.
  /// </summary>
  private int[] _ConvertPose2ToPose1(bool[] idMask, int prevFrame, Motion2.Pose pose)
  {
    int[] positions = new int[MotionCompiler.maxJointCount];
    for (int i = 0; i < idMask.Length; i++)
    {
      // FindIndex returns -1 when no joint has this id2. The resulting exception is logged, and
      // the slot stays at 0.
      int idx = _cachedSkeleton.FindIndex(j1 => j1.id2 == i);
      try
      {
        positions[i] = idMask[i] ? ConvertDegreeToBinary(idx, pose.angleList[idx]) : 512;
      }
      catch (System.Exception)
      {
        Debug.LogError(idMask[i] + ":" + i + ":" + positions.Length + ":" + idMask.Length + ":" + pose.angleList.Count);
      }
    }
    return positions;
  }

  public float ConvertBinaryToDegree(int idx, int binary)
  {
    var resolution = main.modelController.MainModel.Resolutions[idx];
    float angleRange = main.modelController.MainModel.AngleRanges[idx];
    return _ConvertBinaryPositionToDegree(resolution, angleRange, binary);
  }

  public int ConvertDegreeToBinary(int idx, float degree)
  {
    var resolution = main.modelController.MainModel.Resolutions[idx];
    float angleRange = main.modelController.MainModel.AngleRanges[idx];
    return _ConvertDegreeToBinary(resolution, angleRange, degree);
  }

  /// <summary>
  /// Shifts by half the range so that the middle binary value is 0 degrees, then rounds to two
  /// decimals; for example, 2048 at 4096/360 gives 0, and 0 gives -180.
  /// </summary>
  private float _ConvertBinaryPositionToDegree(int resolution, float angleRangle, int binary)
  {
    return (float)System.Math.Round((binary * (angleRangle / resolution)) - angleRangle * 0.5f, 2);
  }

  /// <summary>
  /// Values of 1024 or more hold a negative offset with magnitude binary - 1024; for example, 1034
  /// at 1024/300 gives -10 × 0.293 = -2.93.
  /// </summary>
  private float _ConvertBinaryOffsetToDegree(int resolution, float angleRangle, int binary)
  {
    if (binary >= 1024)
    {
      binary -= 1024;
      binary = -binary;
    }

    return (float)System.Math.Round(binary * (angleRangle / resolution), 2);
  }

  /// <summary>
  /// Inverse of the centred conversion, clamped at resolution - 1 but not below 0; for example, 180
  /// degrees at 4096/360 gives 4096, clamped to 4095.
  /// </summary>
  private int _ConvertDegreeToBinary(int resolution, float angleRangle, float degree)
  {
    int binary = Mathf.RoundToInt((degree + 0.5f * angleRangle) * (resolution / angleRangle));
    if (binary >= resolution)
    {
      binary = resolution - 1;
    }
    return binary;
  }

  /// <summary>
  /// Offset version with no centring; negative results are not clamped.
  /// </summary>
  private int _ConvertDegreeToBinary2(int resolution, float angleRangle, float degree)
  {
    int binary = Mathf.RoundToInt(degree * (resolution / angleRangle));
    if (binary >= resolution)
    {
      binary = resolution - 1;
    }
    return binary;
  }

  /// <summary>
  /// Wraps an angle once into the range of plus or minus half the joint's range; for example, with
  /// range 360, 200 becomes -160 and -190 becomes 170.
  /// </summary>
  public float ConvertZeroBaseAngle(int idx, float angle)
  {
    float angleRange = main.modelController.MainModel.AngleRanges[idx];
    float zeroBasedAngle = angleRange * 0.5f;
    if (angle > zeroBasedAngle)
    {
      return angle - angleRange;
    }
    else if (angle < -zeroBasedAngle)
    {
      return angle + angleRange;
    }
    return angle;
  }

  /// <summary>
  /// Copies the string's UTF-16 chars as raw bytes, two per char, in memory order, with no encoding
  /// step.
  /// </summary>
  public static byte[] GetBytes(string str)
  {
    byte[] bytes = new byte[str.Length * sizeof(char)];
    System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
    return bytes;
  }

  public static int GetPageStorage(string controllerName)
  {
    var controller = DesignDatabase.Instance.FindController(controllerName);

    // An unknown controller falls back to 255 page slots.
    if (controller == null) return 255;

    return controller.storageCount;
  }

  /// <summary>
  /// Maps a model number to its part name; an unknown number logs a warning and returns an empty
  /// string.
  /// </summary>
  public static string GetModelName(int modelNumber)
  {
    switch (modelNumber)
    {
      case -1: return "SM";
      case 12: return "AX-12A";
      case 300: return "AX-12W";
      case 18: return "AX-18A";
      case 113: return "DX-113";
      case 116: return "DX-116";
      case 117: return "DX-117";
      case 106: return "EX-106";
      case 107: return "EX-106P";
      case 10: return "RX-10";
      case 24: return "RX-24F";
      case 28: return "RX-28";
      case 64: return "RX-64";
      case 360: return "MX-12W";
      case 29: return "MX-28T";
      case 310: return "MX-64T";
      case 320: return "MX-106T";
      case 30: return "MX-28(2.0)";
      case 311: return "MX-64(2.0)";
      case 321: return "MX-106(2.0)";
      case 350: return "XL-320";
      case 1000: return "XH430-W350";
      case 1010: return "XH430-W210";
      case 1020: return "XM430-W350";
      case 1030: return "XM430-W210";
      case 1060: return "XL430-W250";
      case 29440: return "CM-730";
      case 370: return "CM-200";
      case 390: return "CM-530";
      case 400: return "OpenCM9.04";
      case 430: return "OpenCM10.0";
      case 1120: return "XM540-W270";
      case 1130: return "XM540-W150";
      default:
        Debug.LogWarning("modelNumber is unknown. " + modelNumber);
        return string.Empty;
    }
  }

  /// <summary>
  /// Gives one representative part name for each motor range type, and an empty string for any
  /// other value.
  /// </summary>
  public static string GetModelName(MotorType motorType)
  {
    switch (motorType)
    {
      case MotorType.Range300:
        return "AX-12A";
      case MotorType.Range250:
        return "EX-106";
      case MotorType.Range360:
        return "MX-28T";
      default:
        return string.Empty;
    }
  }
}
