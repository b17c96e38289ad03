/*
 * Shows one yellow text line that starts at (40, 300), drifts upward faster each frame and fades
 * out over 100 updates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AirKnight
{
   public class Message
    {
       public int lifeTime =100;
       Vector2 position;
       string text;

       public Message(string text)
       {
           position = new Vector2(40, 300);
           this.text = text;
       }
       public void Update(GameTime gameTime)
       {
           if(lifeTime>0)lifeTime--;
           // The step grows from 1.02 on the first update to 3 once lifeTime reaches 0, and the
           // message keeps moving after that.
           position.Y -=1 + (100 - lifeTime)*0.02f;
       }
       public void Draw(GameTime gameTime, ScreenManager sm)
       {
           // The fourth argument falls from 0.99 to 0 as lifeTime runs down.
           sm.DrawShadowString(position, text, Color.Yellow, lifeTime*0.01f, sm.SmallFont);       
          
       }
    }
}
