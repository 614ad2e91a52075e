/*
 * Draws two console progress indicators that share the cursor. One is a spinning wheel, redrawn
 * every 250 ms by a timer. The other is a bracketed bar that is backspaced over and rewritten at
 * each new fill level. StartWheel writes the first wheel glyph, and each timer tick backspaces
 * over that glyph. StartLoadingBar writes the bar once, and WriteLoadingBar redraws it by backing
 * up over exactly that many characters, so it only lines up if nothing else is printed after the
 * bar.
 */
using System;
using System.Threading;
using System.Timers;

namespace Crestron.Net.Utils
{
    public class AnimatedCMDLoadingBuddy
    {
        int LoadingBarSize;

        int WheelSpinState;
        System.Timers.Timer WheelSpinTimer;
        int LoadingBarProgress;

        char[] WheelStates;
        string loadingBar;
        string barName;
        /// <summary>
        /// Holds barsize+2 backspaces, one for each dash plus the two end pipes, so writing it
        /// returns the cursor to the bar's opening pipe and leaves barName and ": " on screen.
        /// </summary>
        string barEraser;

        public AnimatedCMDLoadingBuddy(int barsize, string barName)
        {
            LoadingBarSize = barsize;
            WheelSpinState = 0;
            LoadingBarProgress = 0;
            this.barName = barName;

            WheelStates = new char[4];
            WheelStates[0] = '|';
            WheelStates[1] = '/';
            WheelStates[2] = '-';
            WheelStates[3] = '\\';

            loadingBar = "|";
            for(int i=0; i < barsize; i++)
            {
                loadingBar += "-";
            }
            loadingBar += "|";
            barEraser = "";
            for(int i=0; i < barsize+2; i++)
            {
                barEraser += "\b";
            }

            WheelSpinTimer = new System.Timers.Timer();
            WheelSpinTimer.Interval = 250;
            WheelSpinTimer.AutoReset = true;
            WheelSpinTimer.Elapsed += ProgressWheel;
            // The timer is created stopped and only runs between StartWheel and StopWheel.
            WheelSpinTimer.Enabled = false;

        }

        void ProgressWheel(object sender, EventArgs args)
        {
            // Pre-increment and then modulo cycle the state through 0 to 3, for example 3 becomes
            // 4 % 4 = 0, which is '|'. The leading backspace overwrites the previous glyph in
            // place.
            WheelSpinState = ++WheelSpinState % 4;
            Console.Write("\b{0}", WheelStates[WheelSpinState]);
        }

        public void StartWheel()
        {
            Console.Write("|");
            WheelSpinTimer.Start();
        }

        public void StopWheel()
        {
            // If StartWheel was never called, the timer is disabled and nothing is written.
            // Otherwise the backspace removes the last glyph and the newline moves past it.
            if(WheelSpinTimer.Enabled)
            {
                WheelSpinTimer.Stop();
                Console.Write("\b\n");
            }
        }

        public void StartLoadingBar()
        {
            Console.Write(barName + ": " + loadingBar);
        }

        public void WriteLoadingBar(int progress)
        {
            // Repeated, negative or oversized values are ignored without redrawing. With size 10,
            // a progress of 11 or -1 leaves the screen as it was.
            if(progress == LoadingBarProgress || progress < 0 || progress > LoadingBarSize)
            {
                return;
            }
            LoadingBarProgress = progress;
            loadingBar = "|";
            for(int i = 0; i < progress; i++)
            {
                loadingBar += "█";
            }
            for(int i = progress; i < LoadingBarSize; i++)
            {
                loadingBar += "-";
            }
            loadingBar += "|";
            // With size 4 and progress 2 the new bar is "|██--|", six characters, which exactly
            // covers the six backspaces just written.
            Console.Write(barEraser);
            Console.Write(loadingBar);
        }
    }
}
