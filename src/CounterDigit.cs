/// <summary>
/// Slots of the battle combo counter, indexing BattleScreenUI.m_comboTexts.
/// </summary>
public enum CounterDigit
{
	Symbol,
	Unit,
	Decimal,
	Infinity,
}
