using UnityEngine;

/// <summary>
/// Has no members; being internal, it is visible only within this assembly.
/// </summary>
internal class CutsceneScripts {

}
