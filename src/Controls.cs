/*
 * The saved choices of primary and secondary items and flute song, starting with no items and the
 * Lia song.
 */
using System;

[Serializable]
public class Controls {
	public ItemName primary = ItemName.NoItem;
	public ItemName secondary = ItemName.NoItem;
	public MusicName music = MusicName.Lia;
}
