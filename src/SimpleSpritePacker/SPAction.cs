/*
 * Serializable record pairing a sprite add or remove action with its resource and sprite info.
 */
using UnityEngine;
using System;

namespace SimpleSpritePacker {

	[Serializable]
	public class SPAction {
	
		public enum ActionType {

			Sprite_Add,
			Sprite_Remove

		}

		public ActionType actionType;
		public UnityEngine.Object resource;
		public SPSpriteInfo spriteInfo;
		
	}

}
