/// <summary>
/// No members of its own; its single instance comes from Manager&lt;T&gt;.Get.
/// </summary>
public class PathFindingManager : Manager<PathFindingManager> {
}
