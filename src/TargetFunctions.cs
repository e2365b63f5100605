/*
 * Extension methods that decide what a tagged object may aim at. getTargetMask maps the Enemy and
 * Player tags to each other's physics layer, and checkLineOfSight adds the Cover and Obstacles
 * layers to that mask. isValidTarget filters colliders by tag, Entity and Bullet, while
 * isValidAngle tests a heading against an arc. getSpriteOffset gives where the child sprite sits
 * relative to the object.
 */
using UnityEngine;

public static class TargetFunctions
{

	public static Vector2 getSpriteOffset(this GameObject go)
	{
		if(go == null) {
			return new Vector2();
		}

		SpriteRenderer spriteRend = go.GetComponentInChildren<SpriteRenderer>();

		// Adds the local positions of the sprite's object and, if it sits one level deeper, of its
		// parent; deeper ancestors are not added. A sprite on go itself, or no sprite, gives zero.
		if(spriteRend != null && spriteRend.gameObject != go)
		{
			Vector2 pos = new Vector2(spriteRend.gameObject.transform.localPosition.x, spriteRend.gameObject.transform.localPosition.y);

			if(spriteRend.gameObject.transform.parent != go.transform)
			{
				pos.x += spriteRend.gameObject.transform.parent.localPosition.x;
				pos.y += spriteRend.gameObject.transform.parent.localPosition.y;
			}
			return pos;
		}
		else
		{
			return new Vector2();
		}
	}

	
	/// <summary>
	/// Any tag other than Enemy or Player yields an empty mask, so raycasts using it alone hit
	/// nothing.
	/// </summary>
	public static int getTargetMask(this GameObject go)
	{
		if(go.tag == "Enemy") {
			return 1 << LayerMask.NameToLayer("Players");
		} else if(go.tag == "Player") {
			return 1 << LayerMask.NameToLayer("Enemies");
		} else {
			return 0;
		}
	}

	public static bool isValidTarget(this GameObject go, Collider2D target, bool intercept)
	{
		if(target == null) {
			return false;
		}

		bool validTarget = (target != null && target is BoxCollider2D);
		
		if(go.tag == "Enemy") {
			return validTarget && target.gameObject.tag == "Player";
		} else if(go.tag == "Player") {
			Bullet bullet = target.gameObject.GetComponent<Bullet>();

			bool validEntity = target.gameObject.GetComponent<Entity>() != null && target.gameObject.GetComponent<Entity>().enabled;
			
			// A Player also accepts a bullet whose Source is tagged Enemy, but only when intercept
			// is true; the collider must still be a BoxCollider2D.
			bool validCategory = target.gameObject.tag == "Enemy" || (bullet != null && bullet.Source != null && bullet.Source.tag == "Enemy" && intercept);

			return validTarget && (validEntity || validCategory);
		} else {
			return false;
		}
	}

	public static bool isValidAngle(this GameObject go, float angleDeg, float angleArc)
	{
		// A flipped sprite faces the other way, so the angle turns 180 degrees. Example: arc 60
		// accepts above 330 or below 30; -20 becomes 340 and passes, while 10 on a flipped sprite
		// becomes 190 and fails.
		if(go.GetComponentInChildren<SpriteRenderer>().flipX == true) {
			angleDeg += 180;

			if(angleDeg > 360) {
				angleDeg -= 360;
			}
		}

		if(angleDeg < 0) {
			angleDeg += 360;
		}

		bool validAngle = (angleDeg > 360 - (angleArc * 0.5f)) || (angleDeg < (angleArc * 0.5f));

		return validAngle;
	}

	public static bool checkLineOfSight(this GameObject go, Collider2D c, Vector2 source, float angle, float length)
	{
		int mask = 1 << LayerMask.NameToLayer("Cover");
		mask |= 1 << LayerMask.NameToLayer("Obstacles");
		mask |= go.getTargetMask();
		RaycastHit2D[] rays = Physics2D.RaycastAll(source, new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad) * length, Mathf.Sin(angle * Mathf.Deg2Rad) * length), length, mask);

		if(rays.Length == 0) {
			return false;
		} else {
			bool hit = false;
			
			// Only the first result is examined; RaycastAll orders hits by distance, so sight
			// holds when the nearest hit is neither Cover nor Obstacles.
			for(int i=0; i < 1 && i < rays.Length; i++)
			{
				hit = hit || !(rays[i].collider.gameObject.layer == LayerMask.NameToLayer("Cover") || rays[i].collider.gameObject.layer == LayerMask.NameToLayer("Obstacles"));
			}

			return hit;
		}
	}
}
