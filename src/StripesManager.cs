// Height of the cinema stripes (top and bottom bars of cut-scenes) as a fraction of the screen
// height; the Link map's legend starts below them.
public static class StripesManager {

	public static float stripeLengthFactor = 0.1f;
}
