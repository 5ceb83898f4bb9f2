using UnityEngine;

/// <summary>
/// Adds no members of its own: a LoadingZone with only an empty constructor.
/// </summary>
public class AvatarMapRequirements : LoadingZone
{
	public AvatarMapRequirements()
	{
	}
}
