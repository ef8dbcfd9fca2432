// The start: builds the motion editor's scene the way loading it in Unity would, then runs its
// frames in real time until the program quits. A file argument is read by GUIMainBase itself.
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        Scenes.Register();
        EngineHost.LoadLevel(0);
        EngineHost.Run(true);
    }
}
