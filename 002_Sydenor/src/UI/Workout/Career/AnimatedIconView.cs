/*
 * Plays a spritesheet animation by moving UvRect across a grid of frames on each Update.
 * Initialize loads a coin sheet of 8 × 8 cells with 61 frames, advanced by elapsed time at 60 fps.
 * Play sets the number of loops, Stop halts and by default rewinds to frame 0, and StopAfterLoop
 * lets the running loop finish.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Career {
    public class AnimatedIconView : UIRawImage {
        
        private int columns;
        private int rows;
        private float uvFrameWidth;
        private float uvFrameHeight;
        private int frameCount;
        private bool isTimeBased;
        private float fps;

        private float currentIndex;
        private bool isPlaying;
        private int loopCounter;
        
        protected override void Update() {
            base.Update();
            
            if (isPlaying) {
                if (isTimeBased) {
                    // fps / (1 / deltaTime) equals fps × deltaTime frames per update. At 60 fps
                    // and a 0.02 s frame it advances 1.2 frames. Frame-based mode advances exactly
                    // one frame per Update instead.
                    currentIndex += fps / (1f / Time.deltaTime);
                } else {
                    currentIndex++;
                }

                if (currentIndex >= frameCount) {
                    // Wrapping keeps the fractional remainder (61.3 becomes 0.3), and each wrap
                    // ends one loop. Play(0) or a negative count never reaches 0, so it plays
                    // until stopped.
                    currentIndex -= frameCount;

                    loopCounter--;
                    if (loopCounter == 0) {
                        isPlaying = false;
                    }
                }

                SetUV((int)currentIndex);
            }
        }

        protected override void Initialize() {
            base.Initialize();
            
            Setup("Images/Career/SydenorCoinsSpritesheet", 8, 8, 61, true, 60f);
        }

        private void Setup(string texturePath, int columns, int rows, int frameCount = 0, bool isTimeBased = false, float fps = 30f) {
            this.columns = columns;
            this.rows = rows;
            uvFrameWidth = 1f / columns;
            uvFrameHeight = 1f / rows;
            // A frameCount of zero or less means the whole grid, rows × columns. The coin sheet
            // uses 61 of its 64 cells.
            this.frameCount = frameCount > 0 ? frameCount : rows * columns;
            Texture = Resources.Load<Texture2D>(texturePath);

            this.isTimeBased = isTimeBased;
            this.fps = fps;

            SetUV(0);
        }

        private void SetUV(int index) {
            // Frames run left to right, then top to bottom, while UV y grows upward, so the row is
            // flipped. For example, index 10 on the 8 × 8 grid is row 1, column 2, flipped to row
            // 6, giving a rect at (0.25, 0.75) of size 0.125.
            int row = index / columns;
            int column = index - (row * columns);
            row = rows - 1 - row;

            UvRect = new Rect(uvFrameWidth * column, uvFrameHeight * row, uvFrameWidth, uvFrameHeight);
        }

        public void Play(int loops = 1) {
            loopCounter = loops;
            isPlaying = true;
        }

        public void Stop(bool reset = true) {
            isPlaying = false;

            if (reset) {
                currentIndex = 0;
                SetUV((int)currentIndex);
            }
        }

        public void StopAfterLoop() {
            // One loop is left, so playback halts at the next wrap back to the start of the sheet.
            loopCounter = 1;
        }
    }
}
