/*
 * Draws the backdrop shared by the menus: a full-screen sprite whose tint blends through a fixed
 * list of colours, a line overlay, an optional title and six enemy ships moving right to left.
 * Initialize builds the sprites and picks a random starting colour, and Update moves the ships and
 * advances the blend each frame. The static ShowTitle and ShowShips flags are read on every
 * Update, so other code can switch the title and ships on or off while the backdrop is running.
 * StartParticles is static and can be called without an instance.
 */
using System;
using System.Collections.Generic;
using Entities;
using Helpers;
using Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace States.Menu
{
    internal class BackgroundMenu : BaseMenu
    {
        public static bool ShowTitle = true;
        public static bool ShowShips = true;
        private Sprite background, backgroundLines;
        private readonly List<Color> colours = new List<Color>();
        private readonly List<Sprite> enemies = new List<Sprite>();
        private int fromColor;
        private Sprite title;
        /// <summary>
        /// Index into colours of the tint being blended towards; it stays one step ahead of
        /// fromColor.
        /// </summary>
        private int toColor = 1;
        private float backgroundTimer;
        /// <summary>
        /// Offset in degrees that is added to the 270 degree heading of the weaving ships.
        /// </summary>
        private float snakeAngle;
        private bool flipSnakeMovement;
        private float sinTimer;

        public BackgroundMenu()
        {

           
        }

        public override void Initialize()
        {
            background = new Sprite("Textures/bgtest", new Vector2(640, 360), 0.0f);
            background.IsStaticScreen = true;

            backgroundLines = new Sprite("Textures/Menu/background", new Vector2(640, 360), 110.0f);
            backgroundLines.IsStaticScreen = true;



            title = new Sprite("Textures/Menu/menu_title", new Vector2(640, 150), 100.001f);
            title.IsStaticScreen = true;


            colours.Add(new Color(101, 9, 18));
            colours.Add(new Color(247, 148, 28));
            colours.Add(new Color(234, 222, 10));
            colours.Add(new Color(140, 198, 60));
            colours.Add(new Color(50, 196, 153));
            colours.Add(new Color(0, 173, 239));
            colours.Add(new Color(170, 0, 136));


            float depth = 1.0f;
            // Each ship is placed further off the right edge than the last: ship 2 starts between
            // x 1880 and 2520. Depth rises by one per ship, from 1 to 6.
            for (int i = 0; i < 6; i++)
            {
                enemies.Add(new Sprite("Textures/enemy",
                    new Vector2(1280 + RandomGenerator.GetInt(300 * i, 640 + 300 * i), RandomGenerator.GetInt(200, 620)),
                    depth));

                enemies[i].Texture = GetEnemyTexture();
                
                enemies[i].IsStaticScreen = true;
                enemies[i].Rotation = MathHelper.ToRadians(270);


                depth += 1;
            }


            fromColor = RandomGenerator.GetInt(0, 6);
            // toColor starts one step after fromColor, and Update wraps both indices back to 0.
            toColor = fromColor + 1;
            background.Color = colours[fromColor];

            base.Initialize();
        }



        public override void Uninitialize()
        {
            // Each sprite is deleted before the list is cleared.
            for (int i = 0; i < enemies.Count; i++) //enumerate through all of the enemies
            {
                enemies[i].Delete();
            }

            enemies.Clear();

            background.Delete();
            backgroundLines.Delete();
            title.Delete();
            base.Uninitialize();
        }

        /// <summary>
        /// Builds a one-off burst at a random on-screen point, with its gravity point at that same
        /// spot so particles are pulled back towards where they started. The system is held only in
        /// a local variable.
        /// </summary>
        public static void StartParticles()
        {
            var texture = GameServices.GetService<ContentManager>().Load<Texture2D>("Textures/Particles/pixel");

            Vector2 pos = RandomGenerator.GetVector2(0, 1280, 0, 720);

            var particle = new Particles.ParticleSystem(texture, pos, 55f);

            particle.numberOfMaxParticles = 20;
            particle.numberOfParticlesPerSecond = 1002;
            particle.timeToSpawn = 0.1f;
            particle.minTimeToLive = 0.6f;
            particle.maxTimeToLive = 2.1f;

            particle.minVelocity = 200;
            particle.maxVelocity = 1200;

            particle.minSize = 0.5f;
            particle.maxSize = 5.0f;

            particle.pointGravity = pos;
            particle.pointGravityStrength = 0.007f;

            particle.minDirectionAngle = 0;
            particle.maxDirectionAngle = 360;

            particle.minAngularVelocity = 0;
            particle.maxAngularVelocity = 0;

            particle.Depth = 33;
            particle.IsStaticScreen = true;
        }

        /// <summary>
        /// Picks one of five ship textures at random, with any other value falling to the default
        /// case.
        /// </summary>
        private string GetEnemyTexture()
        {
            int i = RandomGenerator.GetInt(0, 5);

            switch (i)
            {
                case 0:
                    return "enemy";

                case 1:
                    return "enemy01";

                case 2:
                    return "enemy02";

                case 3:
                    return "enemy03";

                case 4:
                    return "enemy04";

                default:

                    return "Textures/enemy02";
            }
        }

        public override void Update(float timeInSeconds)
        {
            title.IsVisible = ShowTitle;

            // Doubling the time gives the weave a period of about 3.1 seconds, with snakeAngle
            // swinging between -16 and +16 degrees.
            sinTimer += timeInSeconds*2;

            snakeAngle = 16 * (float) Math.Sin(sinTimer);

            for (int i = 0; i < enemies.Count; i++) //enumerate through all of the enemies
            {
                Vector2 moveAngle = Helpers.Helper.AngleToVector(MathHelper.ToRadians(270 + snakeAngle));

                // Odd-indexed ships move along the weaving heading at 250 units per second and
                // turn to face it. Even-indexed ships move straight left at the same speed.
                if (i % 2 == 1)
                {

                    enemies[i].Rotation = MathHelper.ToRadians(270 + snakeAngle);
                    enemies[i].Position += 250 * moveAngle * timeInSeconds;
                }

                else
                {
                    enemies[i].X -= 250*timeInSeconds;
                }

                enemies[i].IsVisible = ShowShips;

                // A ship more than 200 units past the left edge gets a new texture and is placed
                // off the right edge again. This uses a smaller stagger than Initialize (100 per
                // index instead of 300), so ship 2 comes back between x 1480 and 2120.
                if (enemies[i].X < -200)
                {
                    enemies[i].Texture = GetEnemyTexture();

                    enemies[i].Position =
                        new Vector2(
                            1280 +
                            RandomGenerator.GetInt(100*i, 640 + 100*i), RandomGenerator.GetInt(200, 620));
                }
            }
            backgroundTimer += timeInSeconds;

            // The blend amount grows from 0 and reaches 1 after 5 seconds of timer.
            background.Color = Helpers.Helper.Lerp(colours[fromColor], colours[toColor], backgroundTimer/5.0f);

            // The cast applies before the division, so this holds only while the timer is in [5,
            // 6). For example, at 5.02 it gives 5 / 5.0 = 1, so both indices advance, wrap past
            // the last colour to 0, and the timer restarts.
            if ((int) backgroundTimer/5.0f == 1)
            {
                fromColor += 1;
                toColor += 1;

                if (toColor >= colours.Count)
                {
                    toColor = 0;

                }

                if (fromColor >= colours.Count)
                {
                    fromColor = 0;

                }

                backgroundTimer = 0;
            }
        }
    }
}
