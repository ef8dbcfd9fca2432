/*
 * Holds a jointed model's motion data: joints, pages of keyframed poses with per-joint compliance,
 * flows that chain pages into units, weight groups, and buckets that give numbered call indices to
 * the call sites of flows. Page, flow, unit, step and pose each write themselves as XML-like text
 * in ToString. Each also has a static ConvertStringToType that reads values back by position in
 * the same attribute order, and flow units find their pages by name through GUIMain.Main.
 * Compliances, pose angles and weights are kept parallel to the joint list, and AddAt and RemoveAt
 * add or drop one joint column across every page, step and group at once. Buckets keep call and
 * exit indices per flow, hand out the smallest unused positive index, and swap values when one is
 * reassigned to an index already in use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

[Serializable]
public class Motion2
{
    #region Public Classes
    /// <summary>
    /// Groups flows with the call and exit indices given to their call sites. Entries are found by
    /// Flow reference, and every add goes through IndexOf first, so each flow has at most one
    /// entry.
    /// </summary>
    [Serializable]
    public class Bucket
    {
        public string name;
        /// <summary>
        /// One CallFlow per distinct flow; its indices and exitIndices lists are positional, one
        /// slot per call site of that flow once RefreshIndex has trimmed them.
        /// </summary>
        List<CallFlow> _callFlowList = new List<CallFlow>();
        #region ==Constructor==
        public Bucket()
        {
        }

        /// <summary>
        /// Goes through Copy, so the new bucket gets its own CallFlow objects and index lists while
        /// the Flow objects stay shared with the source bucket.
        /// </summary>
        public Bucket(string newName, Bucket bucket)
        {
            name = newName;
            _callFlowList = bucket.Copy()._callFlowList;
        }
        #endregion

        #region ==properties==

        public List<CallFlow> CallFlows
        {
            get { return _callFlowList; }
        }

        #endregion

        /// <summary>
        /// Deep on index lists, shallow on flows: each CallFlow is rebuilt around the same Flow
        /// reference and its ints are added one by one, so editing indices in the clone leaves the
        /// source unchanged.
        /// </summary>
        public Bucket Copy()
        {
            Bucket cloned = new Bucket();
            cloned.name = name;
            for (int i = 0; i < _callFlowList.Count; i++)
            {
                CallFlow callFlow = new CallFlow(_callFlowList[i].flow);
                for (int k = 0; k < _callFlowList[i].indices.Count; k++)
                {
                    callFlow.indices.Add(_callFlowList[i].indices[k]);
                }
                for (int k = 0; k < _callFlowList[i].exitIndices.Count; k++)
                {
                    callFlow.exitIndices.Add(_callFlowList[i].exitIndices[k]);
                }
                cloned._callFlowList.Add(callFlow);
            }
            return cloned;
        }

        /// <summary>
        /// Matches by reference, since Flow does not overload ==; a copy made with the Flow copy
        /// constructor is a different flow here. Returns -1 when the flow has no entry.
        /// </summary>
        public int IndexOf(Flow flow)
        {
            for (int j = 0; j < _callFlowList.Count; j++)
            {
                if (_callFlowList[j].flow == flow)
                    return j;
            }
            return -1;
        }

        public void Clear()
        {
            _callFlowList.Clear();
        }

        /// <summary>
        /// Trims each entry's index lists to its flow's current call-site count, dropping from the
        /// end; shorter lists stay short and are never padded. Example: a flow with 3 call sites
        /// and indices [5, 6, 7, 8] ends with [5, 6, 7].
        /// </summary>
        public void RefreshIndex()
        {
            for (int i = 0; i < _callFlowList.Count; i++)
            {
                int count = _callFlowList[i].flow.GetCallSiteCount();
                while (_callFlowList[i].indices.Count > count)
                {
                    _callFlowList[i].indices.RemoveAt(_callFlowList[i].indices.Count - 1);
                }

                while (_callFlowList[i].exitIndices.Count > count)
                {
                    _callFlowList[i].exitIndices.RemoveAt(_callFlowList[i].exitIndices.Count - 1);
                }
            }
        }

        /// <summary>
        /// Same trim for a single flow's entry only; a flow without an entry is ignored.
        /// </summary>
        public void RefreshIndex(Flow flow)
        {
            int idx = IndexOf(flow);
            if (idx > -1)
            {
                int count = _callFlowList[idx].flow.GetCallSiteCount();
                while (_callFlowList[idx].indices.Count > count)
                {
                    _callFlowList[idx].indices.RemoveAt(_callFlowList[idx].indices.Count - 1);
                }

                while (_callFlowList[idx].exitIndices.Count > count)
                {
                    _callFlowList[idx].exitIndices.RemoveAt(_callFlowList[idx].exitIndices.Count - 1);
                }
            }
        }

        /// <summary>
        /// Picks the smallest free positive index first and then records it, so the returned number
        /// is not held by any call or exit slot in this bucket at the time of the call.
        /// </summary>
        public int AddCallFlow(Flow flow)
        {
            int idx = _NewIndex();
            AddCallFlow(flow, idx);
            return idx;
        }

        /// <summary>
        /// Appends idx to the flow's call indices and creates the entry on first use. The given idx
        /// is not checked against existing slots, so a caller passing its own value must keep it
        /// unique.
        /// </summary>
        public int AddCallFlow(Flow flow, int idx)
        {
            int index = IndexOf(flow);
            if (index < 0)
            {
                _callFlowList.Add(new CallFlow(flow));
                _callFlowList[_callFlowList.Count - 1].indices.Add(idx);
            }
            else
            {
                _callFlowList[index].indices.Add(idx);
            }
            return idx;
        }

        /// <summary>
        /// Exit counterpart of AddCallFlow: a freshly chosen free index goes into the flow's
        /// exitIndices.
        /// </summary>
        public int AddExitFlow(Flow flow)
        {
            int idx = _NewIndex();
            AddExitFlow(flow, idx);
            return idx;
        }

        /// <summary>
        /// Same as AddCallFlow(flow, idx) but appends to exitIndices; an entry created here starts
        /// with no call indices.
        /// </summary>
        public int AddExitFlow(Flow flow, int idx)
        {
            int index = IndexOf(flow);
            if (index < 0)
            {
                _callFlowList.Add(new CallFlow(flow));
                _callFlowList[_callFlowList.Count - 1].exitIndices.Add(idx);
            }
            else
            {
                _callFlowList[index].exitIndices.Add(idx);
            }
            return idx;
        }

        /// <summary>
        /// Removes the whole entry, call and exit indices together; a flow without an entry is
        /// ignored.
        /// </summary>
        public void RemoveCallFlow(Flow flow)
        {
            int index = IndexOf(flow);
            if (index > -1)
            {
                _callFlowList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Reassigns the call index of the itemID-th exit slot, where itemID counts exit indices
        /// across all call flows in list order. If newIdx is already held by another slot, that
        /// slot receives the old index, so the two swap; a call slot displaced by an exit index of
        /// 0 (no exit) takes a free index instead. order is the flattened exit position of
        /// the slot that held newIdx, and it stays 0 when newIdx was free because newX is then -1.
        /// </summary>
        public void ChangeExitIndex(int itemID, int newIdx, out int order, out bool isExit)
        {
            // The Z values tell which list a slot is in: 0 for call indices, 1 for exit indices,
            // -1 while not yet set.
            int currX = -1; int currY = -1; int currZ = -1;
            int idx = itemID;
            // Walks the exit lists in order and subtracts each list's length until itemID falls
            // inside one. Example: exit counts [2, 3] and itemID 3 give currX 1 and currY 1.
            for (int i = 0; i < _callFlowList.Count; i++)
            {
                if (itemID >= _callFlowList[i].exitIndices.Count)
                {
                    itemID -= _callFlowList[i].exitIndices.Count;
                }
                else
                {
                    currX = i;
                    currY = itemID;
                    currZ = 1;
                    idx = _callFlowList[i].exitIndices[itemID];
                    break;
                }
            }

            int newX, newY, newZ;
            if (_CheckSpecified(idx, newIdx, out newX, out newY, out newZ))
            {
                // The displaced slot gets the old value. A call slot is not given 0 here: when the
                // old exit value is 0, a newly chosen free index goes there instead.
                if (newZ == 0)
                {
                    _callFlowList[newX].indices[newY] = idx > 0 ? idx : _NewIndex();
                }
                else
                {
                    _callFlowList[newX].exitIndices[newY] = idx;
                }

                if (currZ == 0)
                {
                    _callFlowList[currX].indices[currY] = newIdx;
                }
                else
                {
                    _callFlowList[currX].exitIndices[currY] = newIdx;
                }
            }
            else
            {
                if (currZ == 0)
                {
                    _callFlowList[currX].indices[currY] = newIdx;
                }
                else
                {
                    _callFlowList[currX].exitIndices[currY] = newIdx;
                }
            }

            // When newIdx was free or not positive, newX and newY are both -1, so the loop is
            // skipped and order ends at -1 with isExit false.
            order = 0;
            for (int i = 0; i < newX; i++)
            {
                order += _callFlowList[i].exitIndices.Count;
            }
            order += newY;
            isExit = newZ == 1;
        }

        /// <summary>
        /// Call-index counterpart of ChangeExitIndex. itemID counts call slots across all entries
        /// in list order, and that slot gets newIdx. Any other slot already holding newIdx gets the
        /// old value back, so no positive value ends up in two slots. Unlike the exit version, the
        /// old value is handed over unchanged, with no substitute for 0.
        /// </summary>
        public void ChangeIndex(int itemID, int newIdx, out int order, out bool isExit)
        {
            int currX = -1; int currY = -1; int currZ = -1;
            int idx = itemID;
            // Same flattening as the exit version but over call lists: call counts [2, 3] with
            // itemID 4 give currX 1 and currY 2.
            for (int i = 0; i < _callFlowList.Count; i++)
            {
                if (itemID >= _callFlowList[i].indices.Count)
                {
                    itemID -= _callFlowList[i].indices.Count;
                }
                else
                {
                    currX = i;
                    currY = itemID;
                    currZ = 0;
                    idx = _callFlowList[i].indices[itemID];
                    break;
                }
            }

            int newX, newY, newZ;
            // A newIdx of 0 or less never counts as held, so it is written without a swap.
            if (_CheckSpecified(idx, newIdx, out newX, out newY, out newZ))
            {
                if (newZ == 0)
                {
                    _callFlowList[newX].indices[newY] = idx;
                }
                else
                {
                    _callFlowList[newX].exitIndices[newY] = idx;
                }

                if (currZ == 0)
                {
                    _callFlowList[currX].indices[currY] = newIdx;
                }
                else
                {
                    _callFlowList[currX].exitIndices[currY] = newIdx;
                }
            }
            else
            {
                if (currZ == 0)
                {
                    _callFlowList[currX].indices[currY] = newIdx;
                }
                else
                {
                    _callFlowList[currX].exitIndices[currY] = newIdx;
                }
            }

            // order adds up the call-index counts of entries before newX and then adds newY, and
            // it does so even when the displaced slot is an exit slot. A free newIdx leaves newX
            // and newY at -1, so order is -1.
            order = 0;
            for (int i = 0; i < newX; i++)
            {
                order += _callFlowList[i].indices.Count;
            }
            order += newY;
            isExit = newZ == 1;

            Debug.Log(newX + ", " + newY + ", " + newZ + " : " + currX + ", " + currY + ", " + currZ);
        }

        /// <summary>
        /// Tells where newIdx is already used: 0 if it is free or not positive, 1 if a call slot
        /// holds it, 2 if an exit slot holds it. currentIdx is passed through, but only newIdx
        /// decides the answer.
        /// </summary>
        public int CheckSpecified(int currentIdx, int newIdx)
        {
            int x, y, z;
            if (_CheckSpecified(currentIdx, newIdx, out x, out y, out z))
            {
                if (z == 0)
                {
                    return 1;
                }
                else if (z == 1)
                {
                    return 2;
                }
            }
            return 0;
        }

        /// <summary>
        /// True only when newIdx is positive and held by some slot. The out values then give the
        /// entry, the position and the list (0 call, 1 exit) as found by _FindIndex.
        /// </summary>
        bool _CheckSpecified(int currentIdx, int newIdx, out int newX, out int newY, out int newZ)
        {
            newX = -1; newY = -1; newZ = -1;
            if (newIdx <= 0)
            {
                return false;
            }

            _FindIndex(newIdx, out newX, out newY, out newZ);
            return newY > -1;
        }

        /// <summary>
        /// Returns the smallest positive integer not present in any call or exit list. Example:
        /// used values {1, 2, 4} give 3, and an empty bucket gives 1.
        /// </summary>
        int _NewIndex()
        {
            int idx = 1;
            while (!_NewIndexRecursively(ref idx))
            {}
            return idx;
        }

        /// <summary>
        /// One scan pass: at the first entry that already holds idx, it raises idx by one and
        /// returns false, so _NewIndex rescans from the first entry with the next candidate. The
        /// while body returns on its first run, so it works as a test. True means idx was found
        /// nowhere.
        /// </summary>
        bool _NewIndexRecursively(ref int idx)
        {
            for (int i = 0; i < _callFlowList.Count; i++)
            {
                while (_callFlowList[i].indices.Contains(idx) ||
                       _callFlowList[i].exitIndices.Contains(idx))
                {
                    idx++;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Call lists in all entries are searched before any exit list, so a value present in both
        /// kinds is reported as a call slot. y is the value's first position in that list.
        /// </summary>
        void _FindIndex(int callIndex, out int x, out int y, out int z)
        {
            for (int i = 0; i < _callFlowList.Count; i++)
            {
                if (_callFlowList[i].indices.Contains(callIndex))
                {
                    x = i;
                    y = _callFlowList[i].indices.IndexOf(callIndex);
                    z = 0;
                    return;
                }
            }

            for (int i = 0; i < _callFlowList.Count; i++)
            {
                if (_callFlowList[i].exitIndices.Contains(callIndex))
                {
                    x = i;
                    y = _callFlowList[i].exitIndices.IndexOf(callIndex);
                    z = 1;
                    return;
                }
            }

            x = -1; y = -1; z = -1;
        }

        /// <summary>
        /// Orders entries by their first call index, smallest first; each entry must hold at least
        /// one call index for indices[0] to exist.
        /// </summary>
        public void Sort()
        {
            _callFlowList.Sort((cf1, cf2) => cf1.indices[0].CompareTo(cf2.indices[0]));
        }

        /// <summary>
        /// Flattens the bucket in entry order: one flow per entry, with all call indices and all
        /// exit indices joined into two lists. The flat lists do not record how many values came
        /// from each flow.
        /// </summary>
        public void GetBuildInfo(out List<Flow> flows, out List<int> indices, out List<int> exitIndices)
        {
            flows = new List<Flow>();
            indices = new List<int>();
            exitIndices = new List<int>();
            for (int i = 0; i < this.CallFlows.Count; i++)
            {
                flows.Add(this.CallFlows[i].flow);
                for (int j = 0; j < this.CallFlows[i].indices.Count; j++)
                {
                    indices.Add(this.CallFlows[i].indices[j]);
                }
                for (int j = 0; j < this.CallFlows[i].exitIndices.Count; j++)
                {
                    exitIndices.Add(this.CallFlows[i].exitIndices[j]);
                }
            }
        }
    }

    /// <summary>
    /// One bucket entry: the flow plus its positional call and exit index lists, both starting
    /// empty.
    /// </summary>
    public class CallFlow
    {
        public Flow flow;
        public List<int> indices;
        public List<int> exitIndices;

        public CallFlow(Flow flow)
        {
            this.flow = flow;
            this.indices = new List<int>();
            this.exitIndices = new List<int>();
        }
    }
    
    /// <summary>
    /// Per-joint compliance values in joint-list order, written as space-separated integers.
    /// </summary>
    public class Compliance : List<int>
    {
        public Compliance()
        { }
        /// <summary>
        /// Builds "a b c" with one space between values by trimming the final trailing space; an
        /// empty list yields an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in this)
            {
                sb.Append(item + " ");
            }
            if (sb.Length > 0) sb = sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        /// <summary>
        /// Takes the joint count from the main model reached through GUIMain.Main, so this overload
        /// needs that model to be loaded.
        /// </summary>
        public static Compliance ConvertStringToType(string dataStr)
        {
            return ConvertStringToType(dataStr, GUIMain.Main.modelController.MainModel.JointCount);
        }

        /// <summary>
        /// Splits on spaces and needs exactly jointCount integers. A list one value short is the
        /// only mismatch allowed; any other mismatch throws.
        /// </summary>
        public static Compliance ConvertStringToType(string dataStr, int jointCount)
        {
            var jointAngles = Tool.SplitSpace(dataStr);

            if (jointCount != jointAngles.Length)
            {
                Debug.LogWarning(jointCount + " : " + dataStr);

                // @HACK : OLD_MOTION_DATA
                if (jointCount == jointAngles.Length + 1)
                {
                    // Repeats the last value to fill the missing joint: with jointCount 4, "3 3 5"
                    // becomes "3 3 5 5", and the recount checks the result.
                    dataStr = dataStr + " " + jointAngles[jointAngles.Length - 1];
                    jointAngles = Tool.SplitSpace(dataStr);
                    if (jointCount != jointAngles.Length)
                    {
                        Debug.LogWarning(jointCount + " : " + dataStr);
                        throw new Exception("Joint count does not match." + jointCount + ":" + jointAngles.Length);
                    }
                }
                else
                {
                    throw new Exception("Joint count does not match." + jointCount + ":" + jointAngles.Length);
                }
            }

            var newCompliance = new Compliance();
            for (int i = 0; i < jointAngles.Length; i++)
            {
                // int.Parse uses the current culture and throws on any token that is not an
                // integer.
                newCompliance.Add(int.Parse(jointAngles[i]));
            }
            return newCompliance;
        }
    }

    /// <summary>
    /// A named run of flow units; returnIndex starts at -1 and is written and read back as the
    /// "return" attribute.
    /// </summary>
    [Serializable]
    public class Flow
    {
        public string name;
        public int returnIndex = -1;
        public List<FlowUnit> unitList = new List<FlowUnit>();

        public Flow()
        { }

        /// <summary>
        /// Copies name and returnIndex into a new unit list. FlowUnit is a struct, so units are
        /// copied by value, but their Page references stay shared with the source flow.
        /// </summary>
        public Flow(string name, Flow flow)
        {
            this.name = name;
            returnIndex = flow.returnIndex;
            unitList = new List<Motion2.FlowUnit>();
            for (int i = 0; i < flow.unitList.Count; i++)
            {
                unitList.Add(flow.unitList[i]);
            }
        }

        /// <summary>
        /// Tells whether the subIndex-th call site can exit. Unit 0 always counts as a call site,
        /// as does every unit flagged callSite. Example: flags [false, true, false, true] give
        /// sites at units 0, 1 and 3, so subIndex 2 reads unit 3. A subIndex past the last site
        /// returns false.
        /// </summary>
        public bool IsExitable(int subIndex)
        {
            for (int i = 0; i < unitList.Count; i++)
            {
                if (i == 0 || unitList[i].callSite)
                {
                    if (subIndex > 0)
                    {
                        subIndex--;
                    }
                    else
                    {
                        return unitList[i].IsExitable;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same counting rule as IsExitable: the first unit counts whatever its flag, so
        /// the flags above give 3, and an empty unit list still reports 1. Bucket.RefreshIndex
        /// trims index lists to this number.
        /// </summary>
        public int GetCallSiteCount()
        {
            int count = 1;
            for (int i = 1; i < unitList.Count; i++)
            {
                if (unitList[i].callSite) count++;
            }
            return count;
        }

        /// <summary>
        /// Writes name, then return, then each unit's own text inside units; ConvertStringToType
        /// reads back by this order.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<Flow name=\"{0}\" return=\"{1}\">", name, returnIndex);
            sb.Append("<units>");
            for (int i = 0; i < unitList.Count; i++)
                sb.Append(unitList[i].ToString());
            sb.Append("</units>");
            sb.Append("</Flow>");
            return sb.ToString();
        }

        public static Flow ConvertStringToType(string dataStr)
        {
            // The text before "<units>" is the header; entries 1 and 3 of its split are read as
            // name and return index, the order in which ToString writes them.
            var dataArray = dataStr.Split(new string[] { "<units>" }, StringSplitOptions.None);
            var strArray = Tool.SplitXml(dataArray[0]);

            Flow flow = new Flow();
            flow.name = strArray[1];
            flow.returnIndex = int.Parse(strArray[3]);
            try
            {
                var strUnitArray = dataArray[1].Split(new string[] { "</units>" }, StringSplitOptions.None);
                // Units are written back to back as "<unit ... />". Dropping the final "/>" and
                // the leading "<" turns "<unit A /><unit B />" into "unit A /><unit B ", which
                // splits on "/><" into "unit A " and "unit B ". Each piece is then wrapped again
                // as "<unit A />" for FlowUnit parsing.
                var unitArray = strUnitArray[0].Remove(strUnitArray[0].Length - 2, 2).Remove(0, 1).Split(new string[] { "/><" }, StringSplitOptions.None);
                for (int i = 0; i < unitArray.Length; i++)
                    flow.unitList.Add(FlowUnit.ConvertStringToType(string.Format("<{0}/>", unitArray[i])));
            }
            // Only an empty unit run (nothing to Remove) is caught; a missing page or a bad number
            // goes to the caller instead of loading the flow empty.
            catch (ArgumentOutOfRangeException)
            {
                flow.unitList.Clear();
            }

            return flow;
        }
    }
    
    /// <summary>
    /// One flow step: a main page played at mainSpeed with a loop count, an optional exit page with
    /// its own speed, and a flag that marks the unit as a call site. As a struct it is copied on
    /// assignment.
    /// </summary>
    [Serializable]
    public struct FlowUnit
    {
        public Page main; public float mainSpeed; public int loop;
        public Page exit; public float exitSpeed;
        public bool callSite;

        /// <summary>
        /// Both pages must be present and each must report IsExitable, which for a page means a
        /// compileSize of 1 or less.
        /// </summary>
        public bool IsExitable
        {
            get { return main != null && main.IsExitable && exit != null && exit.IsExitable; }
        }

        /// <summary>
        /// A missing page is written as an empty name. The parser turns an empty exit name back
        /// into null, while the main name must resolve to a page.
        /// </summary>
        public override string ToString()
        {
            return string.Format("<unit main=\"{0}\" mainSpeed=\"{1}\" loop=\"{2}\" exit=\"{3}\" exitSpeed=\"{4}\" callSite=\"{5}\" />", main == null ? string.Empty : main.name, mainSpeed, loop, exit == null ? string.Empty : exit.name, exitSpeed, callSite);
        }

        public static FlowUnit ConvertStringToType(string dataStr)
        {
            // Attribute values are read at odd entries in ToString order: 1 main, 3 mainSpeed, 5
            // loop, 7 exit, 9 exitSpeed, 11 callSite.
            var strArray = Tool.SplitXml(dataStr);

            FlowUnit flowUnit = new FlowUnit();
            // Pages are found by name through GUIMain.Main, not through this motion's pageData,
            // and the unit stores the Page taken from the found item. A main page that is not
            // found throws KeyNotFoundException.
            var mainPage = GUIMain.Main.FindPage(strArray[1]);
            if (mainPage == null)
                throw new KeyNotFoundException("Can not find page~! : " + strArray[1]);
            flowUnit.main = mainPage.GetData<Page>(1);
            flowUnit.mainSpeed = float.Parse(strArray[3]);
            flowUnit.loop = int.Parse(strArray[5]);

            var exitPage = GUIMain.Main.FindPage(strArray[7]);
            // An empty exit name is allowed and leaves exit null; a non-empty name that finds
            // nothing throws.
            if (!string.IsNullOrEmpty(strArray[7]) && exitPage == null)
                throw new KeyNotFoundException("Can not find page~! : " + strArray[7]);
            flowUnit.exit = exitPage == null ? null : exitPage.GetData<Page>(1);
            flowUnit.exitSpeed = float.Parse(strArray[9]);
            // bool.Parse accepts the "True"/"False" text that ToString writes, in any letter case.
            flowUnit.callSite = bool.Parse(strArray[11]);

            return flowUnit;
        }
    }
    
    /// <summary>
    /// One joint: id and id2 start equal unless given separately, enable defaults to true and
    /// mirrorID to -1. PageParam.ConvertOldCompliance looks joints up by id2.
    /// </summary>
    [Serializable]
    public class Joint
    {
        public string partName;
        public int id;
        public bool enable;

        public int id2;

        public int mirrorID = -1;

        public Joint(int id, string partName)
        {
            this.id = id;
            this.id2 = id;
            this.partName = partName;

            this.enable = true;
            this.mirrorID = -1;
        }

        public Joint(int id, int id2, string partName, bool enable, int mirrorID)
        {
            this.id = id;
            this.id2 = id2;
            this.partName = partName;

            this.enable = enable;
            this.mirrorID = mirrorID;
        }

        /// <summary>
        /// Copies field by field; every field is a value type or a string, so the copy shares
        /// nothing that can change.
        /// </summary>
        public Joint(Joint joint)
        {
            id = joint.id;
            id2 = joint.id2;
            partName = joint.partName;
            enable = joint.enable;
            mirrorID = joint.mirrorID;
        }

        /// <summary>
        /// Uses the skeleton joint's single ID for both id and id2, takes the part name from its
        /// component, copies its mirror ID and enables the joint.
        /// </summary>
        public Joint(SkeletonJoint joint)
        {
            id = joint.ID;
            id2 = joint.ID;
            partName = joint.PartComponent.name;
            enable = true;
            this.mirrorID = joint.MirrorID;
        }

        public override string ToString()
        {
            return string.Format("Joint : {0}, {1}, {2}, {3}, {4}", partName, id, id2, enable, mirrorID);
        }
    }

    /// <summary>
    /// Per-joint float offsets together with the skeleton they belong to. offsetData stays null
    /// until SetOffset runs, and ToString needs it set.
    /// </summary>
    [Serializable]
    public class Offset
    {
		public string designKey;
        public string controllerKey;
		[SerializeField]
        public List<Joint> skeletonData;
		[SerializeField]
        public float[] offsetData;

        public Offset()
        {
			designKey = string.Empty;
            skeletonData = new List<Joint>();
        }

        /// <summary>
        /// Replaces offsetData with one float per space-separated token, parsed with the current
        /// culture.
        /// </summary>
        public void SetOffset(string dataStr)
        {
            var offsetStr = Tool.SplitSpace(dataStr);
            offsetData = new float[offsetStr.Length];
            for (int i = 0; i < offsetStr.Length; i++)
            {
                offsetData[i] = float.Parse(offsetStr[i]);
            }
        }

        public override string ToString()
        {
			StringBuilder sb = new StringBuilder();
            foreach (var offset in offsetData)
            {
                // Each value is written with two decimals and a trailing space that is trimmed
                // after the loop; e.g. 1.5 and -0.25 give "1.50 -0.25" under a culture that uses a
                // period.
                sb.Append(string.Format("{0:f2} ", offset));
            }
			if (sb.Length > 0) sb = sb.Remove(sb.Length - 1, 1);
			return sb.ToString();
        }
    }
    
    /// <summary>
    /// A named keyframe sequence: a parameter block plus steps, each pairing a frame number with a
    /// pose.
    /// </summary>
    [Serializable]
    public class Page
    {
        public string name;
        public PageParam parameter;
        public List<Step> stepList = new List<Step>();

        public Page(string name)
        {
            this.name = name;
            parameter = new PageParam();
            stepList = new List<Step>();
        }

        public Page(string name, int jointCount)
        {
            this.name = name;
            parameter = new PageParam(jointCount);
            stepList = new List<Step>();
        }

        /// <summary>
        /// Compliances come from each joint's part name through PageParam(List&lt;Joint&gt;).
        /// </summary>
        public Page(string name, List<Motion2.Joint> joints)
        {
            this.name = name;
            parameter = new PageParam(joints);
            stepList = new List<Step>();
        }

        /// <summary>
        /// Deep copy: the parameters are copied, and each Step, a struct, gets a fresh Pose, so the
        /// new page's angle lists are not shared with the source page.
        /// </summary>
        public Page(string name, Page page)
        {
            this.name = name;
            parameter = new PageParam(page.parameter);
            stepList = new List<Step>();
            for (int i = 0; i < page.stepList.Count; i++)
            {
                Step step = page.stepList[i];
                step.pose = new Pose(step.pose);
                stepList.Add(step);
            }
        }

        /// <summary>
        /// A page counts as exitable when compileSize is 0 or 1; FlowUnit.IsExitable needs both of
        /// its pages to pass this test.
        /// </summary>
        public bool IsExitable
        {
            get { return parameter.compileSize <= 1; }
        }

        /// <summary>
        /// Writes the page name, then the param element, then each step inside steps.
        /// ConvertStringToType reads entries by position, so this order and that reader must change
        /// together.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<Page name=\"{0}\">", name);
            sb.Append(parameter.ToString());
            sb.Append("<steps>");
            for (int i = 0; i < stepList.Count; i++)
                sb.Append(stepList[i].ToString());
            sb.Append("</steps>");
            sb.Append("</Page>");
            return sb.ToString();
        }

        public static Page ConvertStringToType(string dataStr)
        {
            // Entries by position: 1 name, 3 compileSize, 5 acceleration, 7 softness (the
            // compliance list), then step values from 9 on.
            var pageDatas = Tool.SplitXml(dataStr); // Array

            Page page = new Page(pageDatas[1]);

            PageParam param = new PageParam();
            param.compileSize = int.Parse(pageDatas[3]);
            param.accelerationLevel = int.Parse(pageDatas[5]);
            // Uses the main model's joint count, so the stored compliance count must match it or
            // be short by the one value that is tolerated.
            param.compliances = Compliance.ConvertStringToType(pageDatas[7]);
            page.parameter = param;

            // Steps are read in strides of 4, with the frame at i and the pose at i + 2, the same
            // spacing as the page values above. Two steps read frames at 9 and 13 and poses at 11
            // and 15.
            for (int i = 9; i < pageDatas.Length; i += 4)
            {
                Step step = new Step();
                // <step frame="00", pose= 0 deg... />
                step.frame = int.Parse(pageDatas[i]);
                step.pose = Pose.ConvertStringToType(pageDatas[i + 2]);
                page.stepList.Add(step);
            }

            return page;
        }
    }
    
    /// <summary>
    /// Playback settings for a page: compileSize (0 by default), accelerationLevel (32 unless
    /// copied), and one compliance per joint.
    /// </summary>
    [Serializable]
    public class PageParam
    {
        public const int defaultCompliance = 5;
        public int compileSize;
        public int accelerationLevel = 32;
        public Compliance compliances;

        /// <summary>
        /// Leaves compliances empty; Page.ConvertStringToType fills them afterwards.
        /// </summary>
        public PageParam()
        {
            compliances = new Compliance();
        }

        /// <summary>
        /// Fills jointCount entries with defaultCompliance, which is 5.
        /// </summary>
        public PageParam(int jointCount)
        {
            compliances = new Compliance();
            for (int i = 0; i < jointCount; i++)
            {
                compliances.Add(defaultCompliance);
            }
        }

        /// <summary>
        /// One compliance per joint in list order: the single part name matched below gets 4, and
        /// every other part gets 5.
        /// </summary>
        public PageParam(List<Motion2.Joint> joints)
        {
            compliances = new Compliance();
            for (int i = 0; i < joints.Count; i++)
            {
                string partName = joints[i].partName;
                int comp = 0;
                switch (partName)
                {
                    case "XL-320":
                        comp = 4;
                        break;
                    default:
                        comp = 5;
                        break;
                }
                compliances.Add(comp);
            }
        }

        /// <summary>
        /// Copies the scalar values and builds a new compliance list, so edits to the copy do not
        /// reach the source.
        /// </summary>
        public PageParam(PageParam pageParam)
        {
            compileSize = pageParam.compileSize;
            accelerationLevel = pageParam.accelerationLevel;
            compliances = new Compliance();
            for (int i = 0; i < pageParam.compliances.Count; i++)
            {
                compliances.Add(pageParam.compliances[i]);
            }
        }
        
        /// <summary>
        /// Makes one compliance per slot of idMask. When the mask is set, slot i takes the
        /// compliance of the joint whose id2 equals i; otherwise it takes defaultCompliance.
        /// Example: mask [true, false] with the id2-0 joint at list position 2 gives
        /// [compliances[2], 5]. Every slot set in the mask needs a joint with that id2.
        /// </summary>
        public int[] ConvertOldCompliance(bool[] idMask, List<Joint> jointList)
        {
            int[] convertedComp = new int[idMask.Length];
            for (int i = 0; i < idMask.Length; i++)
            {
                int tmp = jointList.FindIndex((j1) => j1.id2 == i);
                convertedComp[i] = idMask[i] ? compliances[tmp] : defaultCompliance;
            }
            return convertedComp;
        }

        /// <summary>
        /// Compliances are written through Compliance.ToString as the space-separated softness
        /// attribute.
        /// </summary>
        public override string ToString()
        {
            return string.Format("<param compileSize=\"{0}\" acceleration=\"{1}\" softness=\"{2}\" />", compileSize, accelerationLevel, compliances);
        }
    }

    /// <summary>
    /// Joint angles in joint order; equality and arithmetic work element by element.
    /// </summary>
    [Serializable]
    public struct Pose
    {
        public List<float> angleList;

        /// <summary>
        /// Starts with jointCount zero angles.
        /// </summary>
        public Pose(int jointCount)
        {
            angleList = new List<float>(new float[jointCount]);
        }

        public Pose(Pose pose)
        {
            angleList = new List<float>();
            for (int i = 0; i < pose.angleList.Count; i++)
            {
                angleList.Add(pose.angleList[i]);
            }
        }

        public Pose(float[] angles)
        {
            angleList = new List<float>();
            for (int i = 0; i < angles.Length; i++)
            {
                angleList.Add(angles[i]);
            }
        }

        /// <summary>
        /// XOR of each angle's hash, so at least one angle is needed. Poses equal under == hold the
        /// same values and so hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = angleList[0].GetHashCode();
            for (int i = 1, loop = angleList.Count; i < loop; i++)
            {
                hashCode ^= angleList[i].GetHashCode();
            }
            return hashCode;
        }

        /// <summary>
        /// Unboxes obj as a Pose, so an object of another type throws InvalidCastException and null
        /// throws NullReferenceException.
        /// </summary>
        public override bool Equals(object obj)
        {
            Pose pose = (Pose)obj;
            return this == pose;
        }

        /// <summary>
        /// Angles are written with the current culture, which may give comma decimals;
        /// ConvertStringToType reads those back by turning commas into periods.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in angleList)
            {
                sb.Append(item + " ");
            }
            if (sb.Length > 0) sb = sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public static Pose ConvertStringToType(string dataStr)
        {
            return ConvertStringToType(dataStr, GUIMain.Main.modelController.MainModel.JointCount);
        }

        /// <summary>
        /// Needs jointCount angles. A list one angle short is padded with a trailing 0, where
        /// Compliance instead repeats its last value: jointCount 3 and "10 20" become "10 20 0".
        /// Other mismatches throw.
        /// </summary>
        public static Pose ConvertStringToType(string dataStr, int jointCount)
        {
            var jointAngles = Tool.SplitSpace(dataStr);

            if (jointCount != jointAngles.Length)
            {
                Debug.LogWarning(jointCount + " : " + dataStr);

                // @HACK : OLD_MOTION_DATA
                if (jointCount == jointAngles.Length + 1)
                {
                    dataStr += " 0";
                    jointAngles = Tool.SplitSpace(dataStr);
                    if (jointCount != jointAngles.Length)
                    {
                        Debug.LogWarning(jointCount + " : " + dataStr);
                        throw new Exception("Joint count does not match." + jointCount + ":" + jointAngles.Length);
                    }
                }
                else
                {
                    throw new Exception("Joint count does not match." + jointCount + ":" + jointAngles.Length);
                }
            }

            var newPose = new Pose(jointAngles.Length);
            for (int i = 0; i < jointAngles.Length; i++)
            {
                // Commas become periods and parsing uses the invariant culture, so "12,5" and
                // "12.5" both give 12.5.
                newPose.angleList[i] = float.Parse(jointAngles[i].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            }
            return newPose;
        }

        /// <summary>
        /// Poses of different lengths are never equal; otherwise angles are compared exactly, with
        /// no tolerance.
        /// </summary>
        public static bool operator ==(Pose a, Pose b)
        {
            if (a.angleList.Count != b.angleList.Count) return false;

            for (int i = 0, loop = a.angleList.Count; i < loop; i++)
            {
                if (a.angleList[i] != b.angleList[i]) return false;
            }
            return true;
        }

        public static bool operator !=(Pose a, Pose b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The result has a's length, so b must have at least as many angles.
        /// </summary>
        public static Pose operator +(Pose a, Pose b)
        {
            Pose pose = new Pose(a.angleList.Count);
            for (int i = 0; i < a.angleList.Count; i++)
            {
                pose.angleList[i] = a.angleList[i] + b.angleList[i];
            }
            return pose;
        }

        /// <summary>
        /// Same length rule as +: the result has a's count, and b must be at least as long.
        /// </summary>
        public static Pose operator -(Pose a, Pose b)
        {
            Pose pose = new Pose(a.angleList.Count);
            for (int i = 0; i < a.angleList.Count; i++)
            {
                pose.angleList[i] = a.angleList[i] - b.angleList[i];
            }
            return pose;
        }

        /// <summary>
        /// Scales every angle by v; e.g. angles [10, -4] times 0.5 give [5, -2].
        /// </summary>
        public static Pose operator *(Pose a, float v)
        {
            Pose pose = new Pose(a.angleList.Count);
            for (int i = 0; i < a.angleList.Count; i++)
            {
                pose.angleList[i] = a.angleList[i] * v;
            }
            return pose;
        }
    }

    /// <summary>
    /// A keyframe: a frame number and the pose to reach. Copying a Step shares its pose's angle
    /// list unless a new Pose is made, as the Page copy constructor does.
    /// </summary>
    [Serializable]
    public struct Step
    {
        public int frame;
        public Pose pose;

        public override string ToString()
        {
            return string.Format("<step frame=\"{0}\" pose=\"{1}\" />", frame, pose);
        }

        public static Step ConvertStringToType(string dataStr)
        {
            var strArray = Tool.SplitXml(dataStr);
            // The frame is read from entry 1 and the pose from entry 3, in ToString's attribute
            // order; the pose length check uses the main model's joint count.
            return new Step() { frame = int.Parse(strArray[1]), pose = Pose.ConvertStringToType(strArray[3]) };
        }
    }
    
    /// <summary>
    /// A named list of per-joint weights kept parallel to the joint list.
    /// </summary>
    [Serializable]
    public class WeightGroup : List<float>
    {
        public string name;

        /// <summary>
        /// Private, so only the factory methods below create a group with no weights yet.
        /// </summary>
        WeightGroup(string name)
        {
            this.name = name;
        }

        public WeightGroup(string name, float[] weights)
        {
            this.name = name;
            for (int i = 0; i < weights.Length; i++)
            {
                Add(weights[i]);
            }
        }

        /// <summary>
        /// Each space-separated token is parsed with commas turned into periods under the invariant
        /// culture; e.g. "0,5 1" gives [0.5, 1].
        /// </summary>
        public WeightGroup(string name, string dataStr)
        {
            this.name = name;

            string[] datas = Tool.SplitSpace(dataStr);
            foreach (var item in datas)
            {
                this.Add(float.Parse(item.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// A group named "None" with every weight set to 0.
        /// </summary>
        public static WeightGroup GetNoneWeights(int jointCount)
        {
            var w = new WeightGroup("None");
            for (int i = 0; i < jointCount; i++)
            {
                w.Add(0.0f);
            }
            return w;
        }

        /// <summary>
        /// A group named "All" with every weight set to 1.
        /// </summary>
        public static WeightGroup GetAllWeights(int jointCount)
        {
            var w = new WeightGroup("All");
            for (int i = 0; i < jointCount; i++)
            {
                w.Add(1.0f);
            }
            return w;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in this)
            {
                sb.Append(item + " ");
            }
            if (sb.Length > 0) sb = sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
    }
    #endregion

    #region Data Variables
    public string designKey;
    public string controllerKey;

    // FW
    public int version = 200;

    // Skeleton Data // ID, enabled, ID{2}
    public SkeletonRobot skeletonRobot;
    /// <summary>
    /// The order of this list sets the column order for compliances, pose angles and weight groups;
    /// AddAt and RemoveAt move those columns but leave this list unchanged.
    /// </summary>
    public List<Joint> jointData;

    // Page Data // CompileSize, Accelerarion Level, Joint Data, Key Frame
    public List<Flow> flowData;
    public List<Page> pageData;

    // Weight Data
    public List<WeightGroup> groupData;

    // Index Data
    public List<Bucket> bucketData;

    // temp
    System.Xml.XmlElement _sknData;

    /// <summary>
    /// Starts with empty lists and a null designKey; skeletonRobot and the XML data stay unset.
    /// </summary>
    public Motion2()
    {
        designKey = null;
        jointData = new List<Joint>();
        flowData = new List<Flow>();
        pageData = new List<Page>();
        groupData = new List<WeightGroup>();
        bucketData = new List<Bucket>();
    }

    /// <summary>
    /// The version must print as exactly three characters, one per part: 200 gives "2.0.0", while
    /// 1000 or 99 throw.
    /// </summary>
    public string VersionStr
    {
        get
        {
            if (version.ToString().Length != 3)
                throw new Exception("version number is invalid");
            var yyy = version.ToString();
            return string.Format("{0}.{1}.{2}", yyy[0], yyy[1], yyy[2]);
        }
    }
    public XmlElement SknData
    {
        get { return _sknData; }
        set { _sknData = value; }
    }
    #endregion

    #region Data Properties

    /// <summary>
    /// Each of these four getters builds a new array in jointData order, so callers can change it
    /// without touching the joints.
    /// </summary>
    public int[] ID1s
    {
        get
        {
            int[] ids = new int[jointData.Count];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = jointData[i].id;
            }
            return ids;
        }
    }

    public int[] ID2s
    {
        get
        {
            int[] ids = new int[jointData.Count];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = jointData[i].id2;
            }
            return ids;
        }
    }

    public bool[] Enables
    {
        get
        {
            bool[] enables = new bool[jointData.Count];
            for (int i = 0; i < enables.Length; i++)
            {
                enables[i] = jointData[i].enable;
            }
            return enables;
        }
    }

    public int[] MirrorIDs
    {
        get
        {
            int[] mirrorIDs = new int[jointData.Count];
            for (int i = 0; i < mirrorIDs.Length; i++)
            {
                mirrorIDs[i] = jointData[i].mirrorID;
            }
            return mirrorIDs;
        }
    }
    #endregion

    #region Variable Managing

    /// <summary>
    /// Returns the first page whose name matches exactly, or null; names are not checked for
    /// uniqueness here.
    /// </summary>
    public Page FindPage(string pageName)
    {
        foreach (var item in pageData)
        {
            if (item.name == pageName)
                return item;
        }
        return null;
    }

    /// <summary>
    /// Same lookup rule for flows: the first exact name match, or null.
    /// </summary>
    public Flow FindFlow(string flowName)
    {
        foreach (var item in flowData)
        {
            if (item.name == flowName)
                return item;
        }
        return null;
    }

    /// <summary>
    /// Inserts a new joint column at idx: compliance 5 in every page, angle 0 in every step and
    /// weight 0 in every group. The foreach copy of each Step still refers to the same angle list,
    /// so the insert lands in the page's data. idx may range from 0 to the current column count.
    /// </summary>
    public void AddAt(int idx)
    {
        foreach (var page in pageData)
        {
            page.parameter.compliances.Insert(idx, PageParam.defaultCompliance);
            foreach (var step in page.stepList)
            {
                step.pose.angleList.Insert(idx, 0.0f);
            }
        }
        foreach (var group in groupData)
        {
            group.Insert(idx, 0.0f);
        }
    }

    /// <summary>
    /// Removes column idx from every page's compliance list, every step's pose and every weight
    /// group; idx must be below each list's count.
    /// </summary>
    public void RemoveAt(int idx)
    {
        foreach (var page in pageData)
        {
            page.parameter.compliances.RemoveAt(idx);
            foreach (var step in page.stepList)
            {
                step.pose.angleList.RemoveAt(idx);
            }
        }
        foreach (var group in groupData)
        {
            group.RemoveAt(idx);
        }
    }
    #endregion
}
