using System;

[Serializable]
public class Mission {
	public string name;
	// Localization keys of the quest giver, the place and the task.
	public string who;
	public string where;
	public string what;
	public string avatar;
	public int money;
	public bool enabled;
	public bool read;
	public bool done;
	public bool advertisedNew;
	public bool advertisedDone;
	public float advertisedNewTime;
}
