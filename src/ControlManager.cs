/// <summary>
/// A manager with no members of its own; Get finds or creates its single instance.
/// </summary>
public class ControlManager : Manager<ControlManager> {
}
