/*
 * Receives Unity 2D trigger-enter callbacks and does nothing with them.
 */
using UnityEngine;

public class MenuButtonHandler : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D c)
    {

    }
}
