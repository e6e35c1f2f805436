/*
 * An asset holding one texture and a list of id-and-rectangle entries. Initialise cuts each
 * rectangle out of the texture as a sprite keyed by its id.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

using Object = UnityEngine.Object;

public class Mugshots : ScriptableObject
{
   public Dictionary<int, Sprite>   sprites;
   public Texture2D                 texture;

   [Serializable]
   public class Mugshot
   {
      public int   id;
      public Rect  rect;
   }

   public List<Mugshot> mugshots = new List<Mugshot>();

   //Public Functions
   public void Initialise()
   {
       // Each call builds a fresh dictionary with new sprites. The call must come before sprites
       // is read, and Add throws if two entries share an id.
       sprites = new Dictionary<int, Sprite>();
       foreach (var mugshot in mugshots)
       {
           // Each sprite is pivoted at the centre of its rectangle and uses 100 pixels per unit.
           sprites.Add(mugshot.id, Sprite.Create(texture, mugshot.rect, new Vector2(0.5f, 0.5f), 100));
       }
   }
}
