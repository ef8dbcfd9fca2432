/*
 * A singleton type that declares no members of its own.
 */
using UnityEngine;

public class UpdateCheck : SingletonBase<UpdateCheck> {
}
