// The values index hero.items, so they are fixed.
public enum ItemName {
	NoItem = 0,
	Bo = 1,
	Arrow = 2,
	Stones = 3,
	Grapple = 4,
	Bomb = 5,
	RegenFruit = 6,
	Flute = 7,
	MagneticArrow = 8,
	MagneticArrow2 = 9,
	Apple = 10,
	ConchShell = 11,
	MagneticGauntlet = 12,
	Fins = 13,
	// Older names of the same items.
	Sword = Bo,
	Manipulator = MagneticGauntlet,
	Siphon = Fins
}
