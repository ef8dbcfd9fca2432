// Stand-in for the launcher component DarkLauncher.DarkLauncher, which RPlusPatchChecker holds as
// its checker and patcher launchers. No member of it is used.
using UnityEngine;

namespace DarkLauncher
{
	public class DarkLauncher : MonoBehaviour
	{
	}
}
