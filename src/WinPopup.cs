/*
 * A MonoBehaviour with no members, so the engine sends it nothing.
 */
using UnityEngine;

public class WinPopup : MonoBehaviour
{
}
