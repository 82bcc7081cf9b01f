/*
 * Drop tinted in the health color that drops only while the player is below maxHealth.
 */
using UnityEngine;
using Gallanix;

public class HealthPickup : Drop {

	public int minHealthRestored = 1;
	public int maxHealthRestored = 5;

	internal void Update() {

		base.Update();
	}

	internal new void Start() {
		base.Start();
		rend.sharedMaterial.color = GameSettings.healthPickupColor;
	}

	public override float GetDropChance() {

		if (Player.player.health < Player.player.maxHealth) {
			return Mathf.Clamp(0.50f * (1 - (Player.player.health / Player.player.maxHealth)) * Perk.dropChanceMultiplier, 0, 1);
		} else {
			return 0;
		}
	}

	public override void Pickup(Player player) {
		// Heals by passing a negated random amount, scaled by the perk's health pack increase, to
		// TakeDamage.
		player.TakeDamage(-Nyx.Range(minHealthRestored, maxHealthRestored) * Perk.healthPackIncrease);
		base.Pickup(player);
	}
}
