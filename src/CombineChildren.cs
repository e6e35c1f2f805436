using UnityEngine;

[AddComponentMenu("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour
{
 // Use this for initialization
 void Start()
 {
  
 }
}
