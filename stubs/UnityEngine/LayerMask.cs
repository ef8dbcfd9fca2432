// Stand-in for the Unity engine's LayerMask (UnityEngine): a bit mask of the 32 layers, and the
// layer names. The names live in the project's settings, which the repo lacks: the built-in layers
// are 0 "Default", 1 "TransparentFX", 2 "Ignore Raycast", 4 "Water", and the scripts' own layers
// "3D" and "2D GUI" are given 8 and 9 here.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] _names = new string[32];

        static LayerMask()
        {
            _names[0] = "Default";
            _names[1] = "TransparentFX";
            _names[2] = "Ignore Raycast";
            _names[4] = "Water";
            _names[8] = "3D";
            _names[9] = "2D GUI";
        }

        int _mask;

        public int value { get { return _mask; } }

        public static implicit operator int(LayerMask mask) { return mask._mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m._mask = intVal;
            return m;
        }

        // -1 for a name no layer has.
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < _names.Length; i++)
                if (_names[i] == layerName)
                    return i;
            return -1;
        }
    }
}
