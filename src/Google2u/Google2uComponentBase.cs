/*
 * Base MonoBehaviour whose virtual row-adding and clearing hooks do nothing unless overridden.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Google2u
{
	public class Google2uComponentBase : MonoBehaviour {
		public virtual void AddRowGeneric(List<string> input) {}
		public virtual void Clear() {}
	}
}
