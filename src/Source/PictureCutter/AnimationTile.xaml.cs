/*
 * Runs a looping flip animation on a tile between its front and back faces. Two DispatcherTimers
 * take turns with two storyboards: the in-timer starts sbFrontTileUp when the back has content and
 * is hidden, and that storyboard's completion starts the out-timer. The out-timer then starts
 * sbFrontTileDown when the back is fully shown, and that completion restarts the in-timer. Each
 * wait is re-drawn at random as 2 or 3 seconds. The timers exist only after Loaded, and setting
 * TitleVisibility restarts the cycle through ResetAnimation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PictureCutter
{
    public partial class AnimationTile : UserControl
    {
        /// <summary>
        /// Seeded with the current millisecond, a value from 0 to 999, so each tile gets its own
        /// timing.
        /// </summary>
        private Random random = new Random(DateTime.Now.Millisecond);
        private System.Windows.Threading.DispatcherTimer timAnimationIn;
        private System.Windows.Threading.DispatcherTimer timAnimationOut;

        public enum TitleVisibilities
        {
            NotDisplay,
            DisplayOnFront,
            DisplayOnBack,
        }

        /// <summary>
        /// Write-only; every set also calls ResetAnimation, which does nothing before Loaded.
        /// </summary>
        public TitleVisibilities TitleVisibility
        {
            set
            {
                if (value == TitleVisibilities.NotDisplay)
                {
                    tbTitleFront.Visibility = System.Windows.Visibility.Collapsed;
                    tbTitleBack.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if(value == TitleVisibilities.DisplayOnFront)
                {
                    tbTitleFront.Visibility = System.Windows.Visibility.Visible;
                    tbTitleBack.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (value == TitleVisibilities.DisplayOnBack)
                {
                    tbTitleFront.Visibility = System.Windows.Visibility.Collapsed;
                    tbTitleBack.Visibility = System.Windows.Visibility.Visible;
                }
                ResetAnimation();
            }
        }

        public string Title
        {
            set
            {
                tbTitleFront.Text = value;
                // The same text goes to both faces, so switching TitleVisibility never needs the
                // title set again.
                tbTitleFront.UpdateLayout();

                tbTitleBack.Text = value;
                tbTitleBack.UpdateLayout();
            }
        }

        public AnimationTile()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(AnimationTile_Loaded);
            sbFrontTileUp.Completed += new EventHandler(sbFrontTileUp_Completed);
            sbFrontTileDown.Completed += new EventHandler(sbFrontTileDown_Completed);
        }

        void AnimationTile_Loaded(object sender, RoutedEventArgs e)
        {
            timAnimationIn = new System.Windows.Threading.DispatcherTimer();
            // random.Next(2) returns 0 or 1, so the interval is 2 or 3 seconds.
            timAnimationIn.Interval = new TimeSpan(0, 0, random.Next(2) + 2);
            timAnimationIn.Tick += new EventHandler((object s, EventArgs args) =>
                {
                    // The back counts as having content if it has an image or a visible, non-empty
                    // back title; otherwise the tile stays on its front face.
                    if (imgBack.Source != null || 
                        ((tbTitleBack.Text != "") && (tbTitleBack.Visibility == System.Windows.Visibility.Visible)))
                    {
                        // The timer keeps ticking after the flip starts; requiring an opacity of
                        // exactly 0 makes ticks that come while the back is showing do nothing.
                        if (gdBack.Opacity == 0)
                            sbFrontTileUp.Begin();
                    }
                    
                });

            timAnimationOut = new System.Windows.Threading.DispatcherTimer();
            timAnimationOut.Interval = new TimeSpan(0, 0, random.Next(2) + 2);
            timAnimationOut.Tick += new EventHandler((object s, EventArgs args) =>
                {
                    if (gdBack.Opacity == 1)
                        sbFrontTileDown.Begin();
                });

            timAnimationIn.Start();
            // Calling ResetAnimation here stops the in-timer that was just started. The cycle then
            // resumes once sbFrontTileDown completes and restarts the in-timer.
            TitleVisibility = TitleVisibilities.DisplayOnBack;
        }

        void sbFrontTileUp_Completed(object sender, EventArgs e)
        {
            timAnimationOut.Interval = new TimeSpan(0, 0, random.Next(2) + 2);
            timAnimationOut.Start();
        }

        void sbFrontTileDown_Completed(object sender, EventArgs e)
        {
            timAnimationIn.Interval = new TimeSpan(0, 0, random.Next(2) + 2);
            timAnimationIn.Start();
        }

        public void ResetAnimation()
        {
            //Loaded前はタイマーがまだない
            if (timAnimationIn == null)
                return;

            timAnimationIn.Stop();
            timAnimationOut.Stop();

            // Jumps the up storyboard to its end and then plays the down storyboard. Its Completed
            // handler, not this method, restarts the in-timer.
            sbFrontTileUp.SkipToFill();
            sbFrontTileDown.Begin();
        }
    }
}
