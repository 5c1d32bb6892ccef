/*
 * A MonoBehaviour with no members, so attaching it runs nothing.
 */
using UnityEngine;

public class ResultScene : MonoBehaviour
{
}
