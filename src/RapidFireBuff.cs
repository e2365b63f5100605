using UnityEngine;

public class RapidFireBuff : MonoBehaviour
{
}
