/// <summary>
/// A manager with nothing of its own; its instance comes from Manager&lt;T&gt;.Get.
/// </summary>
public class LevelManager : Manager<LevelManager> {
}
