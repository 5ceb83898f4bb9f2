// The world is a square of +-size on x and z; a position past an edge wraps to the other side.
public static class TeleportUtils {

	public static float size = 1000f;
}
