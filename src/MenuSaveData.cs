/*
 * The Link menu's saved place: the current mission index and page.
 */
using System;

[Serializable]
public class MenuSaveData {
	public enum Menu { Main, Map }

	public int linkCurrentMission;
	public Menu linkCurrentMenu = Menu.Main;
}
