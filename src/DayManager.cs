/// <summary>
/// A manager with no members here; Manager&lt;T&gt;.Get supplies its one instance.
/// </summary>
public class DayManager : Manager<DayManager> {
}
