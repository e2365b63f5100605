using UnityEngine;

public class SeekerBuff : MonoBehaviour
{
}
