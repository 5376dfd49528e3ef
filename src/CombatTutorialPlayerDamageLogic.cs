/// <summary>
/// Skips a hit entirely whenever its final damage equals or exceeds the player's current HP.
/// </summary>
public class CombatTutorialPlayerDamageLogic : PlayerDamageLogic {
    protected override void DealDamageToPlayer() {
        if (this.m_player.Data.Hp > this.m_damage.finalDamage) {
            base.DealDamageToPlayer();
        }
    }
}
