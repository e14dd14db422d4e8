/*
 * Declares an empty Unity component with no fields or behaviour.
 */
using UnityEngine;
using FENVEVEX;

public class RigidbodyStateRenderer : MonoBehaviour 
{
}
