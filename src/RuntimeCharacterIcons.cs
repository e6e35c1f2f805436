/*
 * Loads a shared mugshot asset from Resources on demand and serves its texture and per-character
 * sprites. Initialise loads the asset only once. Destroy unloads it and clears it, so a later
 * Initialise loads it again.
 */
using UnityEngine;

public static class RuntimeCharacterIcons
{
    private static Mugshots mugshots;

    public static void Initialise()
    {
        if (mugshots == null)
        {
            mugshots = Resources.Load<Mugshots>("Mugshots");
            mugshots.Initialise();
        }
    }

    public static void Destroy()
    {
        Resources.UnloadAsset(mugshots);
        mugshots = null;
    }

    public static Texture2D GetTexture2D()
    {
        return mugshots.texture;
    }

    public static Sprite GetSprite(int CharacterID)
    {
        CharacterConfig character = GameCore.CharacterDatabase.GetCharacter(CharacterID);
        // A character ID with no config falls back to sprite index 0.
        int index = character != null ? character.uiCharacter : 0;
        return mugshots.sprites[index];
    }
}
