/*
 * Holds a wall's owning room, location, and corner and door flags; its methods do nothing.
 */
using UnityEngine;

public class WallProperties : MonoBehaviour
{
	public RoomBehaviour Parent = null;
	public RoomBehaviour.WallLoc Location = RoomBehaviour.WallLoc.ALL;
	public bool IsCorner = false;
	public bool IsDoor = false;
	
	void Awake()
	{
		
	}
	
	// Use this for initialization
	void Start ()
	{
			
	}
}
