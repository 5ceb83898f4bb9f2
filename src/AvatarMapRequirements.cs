using UnityEngine;

/// <summary>
/// Adds no members of its own: a LoadingZone under another name.
/// </summary>
public class AvatarMapRequirements : LoadingZone
{
}
