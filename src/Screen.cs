/*
 * Base for screens run by a ScreenManager. Subclasses override the load, unload, update and draw
 * hooks, and UpdateFades runs a 30-frame transition that moves screenState from FadeIn to Active
 * or from FadeOut to Hidden while setting alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AirKnight
{
  public   abstract class Screen
    {
      public enum ScreenState
      {
          FadeIn,
          Active,
          FadeOut,
          Hidden,
      }
      public int fadeCount;
      /// <summary>
      /// Float, so dividing the int fadeCount by it gives fractional values.
      /// </summary>
      float fadeTime = 30;
      public float alpha = 1;
      public ScreenManager ScreenManager;
      public ScreenState screenState;
      public virtual void LoadContent() { }
      public virtual void Unload() { }
      public virtual void Draw(GameTime gameTime) { }
      public virtual void Update(GameTime gameTime) { }
      public void UpdateFades(GameTime gameTime)
      {
          if (screenState == ScreenState.FadeIn)
          {
              fadeCount++;
              // Falls from 29/30 to 0 over the fade; at frame 30 the screen becomes Active.
              alpha = (fadeTime - fadeCount) / fadeTime;
              if (fadeCount >= fadeTime)
              {
                  fadeCount = 0;
                  screenState = ScreenState.Active;
              }
          }
          if (screenState == ScreenState.FadeOut)
          {
              fadeCount++;
              // Rises from 1/30 to 1; fadeCount is reset to 0 when the screen becomes Hidden.
              alpha = (fadeCount / fadeTime);
              if (fadeCount >= fadeTime)
              {
                  fadeCount = 0;
                  screenState = ScreenState.Hidden;
              }
          }
      }

    }
}
