/*
 * Flips a UI element into view by animating the RotationX of a new PlaneProjection to 0 over half
 * a second. The axis runs along the element's top edge. Each call builds its own animation,
 * projection and storyboard, so calls share no state. A Completed handler that removes itself
 * stops the storyboard when the flip ends. TurnsUpHalf runs the same steps as TurnsUp, only typed
 * to take a Canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace BestGoogleReader
{
    public static class AnimationHelper
    {
        public static void TurnsUp(UIElement target)
        {
            var da = new DoubleAnimation();
            // Starting at 180 degrees, the element begins turned fully over and swings forward
            // until it faces the viewer.
            da.From = 180;
            da.To = 0;
            da.Duration = TimeSpan.FromSeconds(0.5);
            da.AutoReverse = false;
            var projection2 = new PlaneProjection();
            // Assigning a new projection replaces any projection the element had, so a second call
            // restarts the flip from its starting angle.
            target.Projection = projection2;
            // CenterOfRotationY is a relative coordinate, so 0 puts the rotation axis on the top
            // edge and the element hinges from there.
            projection2.CenterOfRotationY = 0;
            Storyboard.SetTargetProperty(da, new PropertyPath("RotationX"));
            Storyboard.SetTarget(da, projection2);
            var sb = new Storyboard();
            sb.Children.Add(da);

            // The handler is declared as null first so that the delegate body can refer to itself
            // when it unsubscribes.
            EventHandler eh = null;

            eh = delegate(object s, EventArgs args)
            {
                sb.Stop();
                sb.Completed -= eh;
            };
            sb.Completed += eh;


            sb.Begin();
        }

        public static void TurnsDown(UIElement target)
        {
            var da = new DoubleAnimation();
            // Starting at -180 makes the same half-turn run in the opposite direction from
            // TurnsUp.
            da.From = -180;
            da.To = 0;
            da.Duration = TimeSpan.FromSeconds(0.5);
            da.AutoReverse = false;
            var projection2 = new PlaneProjection();
            target.Projection = projection2;
            projection2.CenterOfRotationY = 0;
            Storyboard.SetTargetProperty(da, new PropertyPath("RotationX"));
            Storyboard.SetTarget(da, projection2);
            var sb = new Storyboard();
            sb.Children.Add(da);

            EventHandler eh = null;

            eh = delegate(object s, EventArgs args)
            {
                sb.Stop();
                sb.Completed -= eh;
            };
            sb.Completed += eh;


            sb.Begin();
        }
        public static void TurnsUpHalf(Canvas target)
        {
            var da = new DoubleAnimation();
            da.From = 180;
            da.To = 0;
            da.Duration = TimeSpan.FromSeconds(0.5);
            da.AutoReverse = false;
            var projection2 = new PlaneProjection();
            target.Projection = projection2;
            projection2.CenterOfRotationY = 0;
            Storyboard.SetTargetProperty(da, new PropertyPath("RotationX"));
            Storyboard.SetTarget(da, projection2);
            var sb = new Storyboard();
            sb.Children.Add(da);

            EventHandler eh = null;

            eh = delegate(object s, EventArgs args)
            {
                sb.Stop();
                sb.Completed -= eh;
            };
            sb.Completed += eh;


            sb.Begin();
        }
    }
}
