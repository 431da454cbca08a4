/*
 * Runs the opening splash screen: a logo widget plus a "Press A to start" text that stays hidden
 * for half a second and then pulses. Pressing A after that delay sets the next state and calls
 * Exit, and the text fades while the widgets leave. Once every widget reports Invisible, the
 * screen swaps itself for the background and the chosen state.
 */
using System;
using Entities;
using Helpers;
using Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace States.Menu
{
   internal class SplashMenu : BaseMenu
    {
       private TextSprite pressA;
       private float scaleTimer;
       private bool startMusic;


       public SplashMenu()
       {

       }         


       public override void Initialize()
       {
           AddWidget("splashlogo", new Vector2(640, 320));

           pressA = new TextSprite("Fonts/bigFont", new Vector2(640, 520), 2.0f, "Press A to start");
           pressA.IsStaticScreen = true;
           // Scale 0 keeps the prompt hidden until Update starts pulsing it after 0.5 seconds.
           pressA.Scale = 0.0f;

           handleExit = false;
           base.Initialize();
       }      

       public override void Uninitialize()
       {
           pressA.Delete();
           base.Uninitialize();
       }

       public override void Update(float timeInSeconds)
       {

           if (isExit)
           {
               // Alpha drops by the elapsed seconds, so a fully opaque prompt fades out in about
               // one second.
               pressA.Alpha -= timeInSeconds;
           }

           scaleTimer += timeInSeconds;

           if (scaleTimer > 0.5f)
           {
                 
               startMusic = true;
               // Pulses between 0.78 and 0.82; sin(t*3) repeats about every 2.1 seconds.
               pressA.Scale =0.8f+ (float)Math.Sin(scaleTimer * 3d) * 0.02f;
           }

           // The same 0.5 second check as above stops a press from being taken before the prompt
           // is shown.
           if (gameInput.isButtonPressed(Input.GameButton.A, gameInput.GetMainControllerIndex()) && scaleTimer>0.5f)
           {
               gotoState = "MainMenu";
               Exit();
           }

           if (AllWidgetsAre(WidgetState.Invisible))
           {
               // BackgroundMenu is pushed before gotoState, and this screen is removed between the
               // two pushes.
               GameServices.GetService<StateManager>().pushState("BackgroundMenu");
               GameServices.GetService<StateManager>().removeState("SplashMenu");
               GameServices.GetService<StateManager>().pushState(gotoState);   
           }
           else
           {
               base.Update(timeInSeconds);
           }

       }
    }
}
