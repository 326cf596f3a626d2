using UnityEngine;

/// <summary>
/// Marks a character that is a car: PlayerConfig gives it no gun.
/// </summary>
public class CarMotor : MonoBehaviour
{
}
