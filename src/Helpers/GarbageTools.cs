using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Helpers
{
#if DEBUG

    class GarbageTools
	{
		// Constants
		private const long warnByteLevel = 100; //memory amount (in bytes) that a pass has to be at or above before it is shown
		private const long warnEachLarge = 2000;// memory amount (in bytes) that a pass has to be above before it shows displays in red. This indicates something has a high memory usage.
        private const float lineThickness = 2f;
        public const float maxScale = 550f; // memory divided by maxMainValue * maxScale = the length of the line.
        public const float maxMainValue = 2600000f;
		
        // Text display and graph vars for each method
        private Vector2 positionText; // the position on the screen to display the class name on
        private Vector2 positionGraphic; // the position where the graph will start from next

        // Testing vars for garbage collection
        private const Int64 warnLevel = 850000; // level of memory growth required to show this line
        private const float stepEvery = 100000f; // the graph step value for each tick

        // Measurements kept in pairs, normally 0=Update and 1=Draw
        private long[] memBefore = new long[3];
		private long[] memAfter = new long[3];
		private long[] memUsedEachPass = new long[3];
		private long[] memUsedAllPasses = new long[3];
		private long[] memPrevious = new long[3];
		
        // Totals
        private Int64 memLowest;
		private Int64 memGrowth;

        private string className = "";
   		

        // Constructor
		public GarbageTools(string classDisplayName, Vector2 displayPosition)
		{
			ChangeSettings(classDisplayName, displayPosition);
			positionGraphic = Vector2.One;	
        }
        //--------------------------------------------

		public void ChangeSettings(string classDisplayName, Vector2 displayPosition)
		{
			ChangeDisplayName(classDisplayName);
			ChangeDisplayPosition(displayPosition);
		}
		//--------------------------------------------

		public void ChangeDisplayName(string classDisplayName)
		{
			className = classDisplayName;
		}
		//--------------------------------------------

		public void ChangeDisplayPosition(Vector2 displayPosition)
		{
			positionText = displayPosition;
		}
		//--------------------------------------------

		private void CalcMemUsed(int pair)
		{
			long memThisPass = memAfter[pair]-memBefore[pair];

			memUsedAllPasses[pair] += memThisPass;

			if (memThisPass > memUsedEachPass[pair]) {
				memUsedEachPass[pair] = memThisPass;
            }
				
			if (memUsedAllPasses[pair] < 0) {
				memUsedAllPasses[pair] = 0;
            }

			MeasureMemoryNow(pair); // for the following graph

        }
        //--------------------------------------------

		// for the following graph of memory usage
		private void MeasureMemoryNow(int pair)
		{
			// Check for new memory low, to show lowest point after start
			 if (memAfter[pair] < memPrevious[pair])
			 {
				 memLowest = memAfter[pair]; // reset the lowest memory point
				 
				 // reset counters
				memUsedEachPass[pair] = 0;
				memUsedAllPasses[pair] = 0;
            }

			 memPrevious[pair] = memAfter[pair];

			 memGrowth = memAfter[pair] - memLowest; //the difference between memory lowest and this moment	
		}
        //--------------------------------------------

		public float MemoryGrowth()
		{
			return memGrowth;
        }
        //--------------------------------------------

		public float TotalMemoryUsed()
		{
			return memGrowth + memLowest;
        }
        //--------------------------------------------

		public void ResetCounters()
		{
			memUsedEachPass[0] = 0;
			memUsedAllPasses[0] = 0;
			memUsedEachPass[1] = 0;
			memUsedAllPasses[1] = 0;
		}

        //--------------------------------------------

		public void Before(int pair)
		{
			memBefore[pair] = System.GC.GetTotalMemory(false);
        }
        //--------------------------------------------

		public void After(int pair)
		{
            memAfter[pair] = System.GC.GetTotalMemory(false);
            CalcMemUsed(pair);
        }
        //--------------------------------------------

        // Draw Text of how much garbage this piece of code has created
		public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont, Texture2D imagePixel)
		{
			if (memUsedAllPasses[0] > warnByteLevel || memUsedAllPasses[1] > warnByteLevel)
			{
				Color colText = Color.Green;
	
				if (memUsedEachPass[0]>warnEachLarge || memUsedEachPass[1]>warnEachLarge)
				{
					colText = Color.Red;
                }

				spriteBatch.DrawString(spriteFont, className, positionText, colText);

				//set the start for the graph to begin at 
				positionGraphic.X = positionText.X + spriteFont.MeasureString(className).X; // put the graph end where the text ends
				positionGraphic.Y = positionText.Y + spriteFont.MeasureString(className).Y*0.5f - lineThickness - lineThickness;

				// now move down slightly
                colText = Color.Orange;
				float scaleAmount = memUsedAllPasses[0] / maxMainValue * maxScale; //memUsedAllPasses[0] is memory used in this code

                
                spriteBatch.Draw(imagePixel, positionGraphic, null, colText, 0f, Vector2.Zero,
						      new Vector2(scaleAmount, lineThickness), SpriteEffects.None, 0f);  // the line amount

				positionGraphic.Y += lineThickness + imagePixel.Height; // the gap between each display line

				// now move down slightly for the second code line
				colText = Color.Violet;
				scaleAmount = memUsedAllPasses[1] / maxMainValue * maxScale;

				spriteBatch.Draw(imagePixel, positionGraphic, null, colText, 0f, Vector2.Zero,
						        new Vector2(scaleAmount, lineThickness), SpriteEffects.None, 0f);  // the line amount

                positionGraphic.Y += lineThickness + imagePixel.Height;

				colText = Color.Purple;
				scaleAmount = memUsedAllPasses[2] / maxMainValue * maxScale;

				spriteBatch.Draw(imagePixel, positionGraphic, null, colText, 0f, Vector2.Zero,
								new Vector2(scaleAmount, lineThickness), SpriteEffects.None, 0f);  // the line amount
			}
		}
		//--------------------------------------------

		// display a graph showing how much garbage this code frame is before looping
		public void DisplayMemoryGraph(SpriteBatch spriteBatch, Vector2 graphStart, Texture2D imagePixel)
		{
			float spacerSize = maxScale / (maxMainValue / stepEvery);
			float howManySteps = maxMainValue / stepEvery + 1f; // 27;

			Vector2 stepPosition = new Vector2(graphStart.X-6f, graphStart.Y);
						
			// Draw the step ticks
			Color col = Color.White;
			float scaleAmount = 14f;
			float scaleAmountY = 1f;
			
            for (int st=0; st < howManySteps; st++)
            {                          
                spriteBatch.Draw(imagePixel, stepPosition, null, col, 0f, Vector2.Zero,
                                 new Vector2(scaleAmount, scaleAmountY), SpriteEffects.None, 0f);

				stepPosition.Y -= spacerSize;
            }        


            //the main graph
            scaleAmount =  MemoryGrowth() / maxMainValue * maxScale;
			col = Color.Green;

			if (memGrowth > warnLevel)
			{
				col = Color.Orange;
				if (scaleAmount > 605f)
				{
					col = Color.Red;
					scaleAmount = 605f;	
				}
			}
            
            scaleAmountY = 6f;

			float angle = MathHelper.ToRadians(-90f);

			spriteBatch.Draw(imagePixel, graphStart, null, col, angle, Vector2.Zero,
				new Vector2(scaleAmount, scaleAmountY), SpriteEffects.None, 0f);
        }
    }

#endif
}
