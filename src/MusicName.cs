// Flute songs; the inventory holds "music" + name once a song is learnt.
public enum MusicName {
	Lia,
	Sleep,
	Hidden,
	Resonnance,
	Grow,
	DayNight
}
