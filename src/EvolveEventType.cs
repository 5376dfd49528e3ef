/* Evolve Event Types */
public enum EvolveEventType
{
    /// <summary>
    /// Steps of the evolve flow, in order.
    /// </summary>
    SELECT_BASE,
    START_EVOLVE,
    RESULT
}
