using UnityEngine;

using System;
using System.Reflection;
using Framework;

// Handles the card reward feedback on the client side.
public class CardRewardClient : NetworkBehaviour {

	// Server calls this when a card reward has been activated to 
	// send a message to all clients.
	[NetworkRPC]
	public void AddCardRewardMessageToLog(RewardDefinition.Type rewardType) {
		switch(rewardType) {
			case RewardDefinition.Type.Combo: {
				UIGameLog.AddMessage(GameCoreClient.TextDatabase.Text("CardRewards.ComboActivated"), false);
			}
			break;

			case RewardDefinition.Type.Module: {
				UIGameLog.AddMessage(GameCoreClient.TextDatabase.Text("CardRewards.BuffActivated"), false);
			}
			break;

			case RewardDefinition.Type.Follower: {
				UIGameLog.AddMessage(GameCoreClient.TextDatabase.Text("CardRewards.FollowerActivated"), false);
			}
			break;

			case RewardDefinition.Type.SpawnLootChest: {
				UIGameLog.AddMessage(GameCoreClient.TextDatabase.Text("CardRewards.LootSpawned"), false);
			}
			break;

		}
	}
}
