/*
 * Forwards Unity's OnWillRenderObject callback for this object to the assigned characterBase.
 */
using UnityEngine;
public class CharacterRenderMessageProxy : MonoBehaviour
{
    public CharacterBase characterBase;

    private void OnWillRenderObject()
    {
        characterBase.OnWillRenderObject();
    }
}
