using UnityEngine;

/// <summary>
/// A game-state flag asset; data lists pick their values by the flags that are active.
/// </summary>
public class Flag : ScriptableObject
{
}
