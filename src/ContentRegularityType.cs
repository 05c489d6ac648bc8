/// <summary>
/// Regularity of content: regular, or one of two irregular kinds.
/// </summary>
public enum ContentRegularityType {
    TYPE_REGULAR = 0,
    TYPE_IRREGULAR_Ä_E = 1,
    TYPE_IRREGULAR_Å_O = 2
}
