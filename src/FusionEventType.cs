/// <summary>
/// Steps of the fusion flow, from choosing a base item to its result.
/// </summary>
public enum FusionEventType{

    SELECT_BASE,
    SELECT_ITEMS,
    SELECT_DONE,
    START_FUSION,
    RESULT
 };
