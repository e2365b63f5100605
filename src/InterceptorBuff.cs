using UnityEngine;

public class InterceptorBuff : MonoBehaviour
{
}
