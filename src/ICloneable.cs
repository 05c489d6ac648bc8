/// <summary>
/// Contract for types that return a copy of themselves, typed as object.
/// </summary>
public interface ICloneable {
	object Clone();
}
