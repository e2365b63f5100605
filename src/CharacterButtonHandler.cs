using UnityEngine;

/// <summary>
/// Has no behaviour; every method is empty.
/// </summary>
public class CharacterButtonHandler : MonoBehaviour
{

    // Use this for initialization
    void Start()
	{
        
    }

	// Update is called once per frame
	void Update () {
	
	}

	void clickListener()
	{
	}

    public void OnPointerDown()
	{
	}

	void OnDestroy()
	{
	}
}
