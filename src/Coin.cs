/*
 * Drop that takes the coin color and adds one to the player's money on pickup.
 */
using UnityEngine;

public class Coin : Drop {
	internal new void Start() {
		base.Start();
		rend.sharedMaterial.color = GameSettings.coinColor;
	}
	public override void Pickup(Player player) {
		base.Pickup(player);
		player.money++;
	}
}
