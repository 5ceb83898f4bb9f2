/// <summary>
/// A manager with no members; Manager&lt;T&gt;.Get finds or creates it.
/// </summary>
public class MusicManager : Manager<MusicManager> {
}
