// Small working replacement, own code, of the outside MetroInMotionUtils code the pages call:
// the fly-out of a tapped element before a navigation, its fly-in when the page shows again,
// and the tilt of a pressed element. Compiled into the phone app only.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MetroInMotionUtils
{
    /// <summary>
    /// Flies a tapped element out to the right, and back in when its page shows again.
    /// </summary>
    public class ItemFlyInAndOutAnimations
    {
        private static readonly Duration Duration = new Duration(TimeSpan.FromSeconds(0.3));
        private FrameworkElement flownOut;

        /// <summary>
        /// Animates the element out and runs the action (the navigation) when the animation ends.
        /// </summary>
        public void ItemFlyOut(FrameworkElement element, Action action)
        {
            flownOut = element;
            Storyboard storyboard = Animate(element, 0, 480, 1, 0);
            storyboard.Completed += (s, e) => action();
            storyboard.Begin();
        }

        /// <summary>
        /// Brings the last flown-out element back; does nothing when none flew out.
        /// </summary>
        public void ItemFlyIn()
        {
            if (flownOut == null)
                return;
            Animate(flownOut, -480, 0, 0, 1).Begin();
            flownOut = null;
        }

        private static Storyboard Animate(FrameworkElement element, double fromX, double toX, double fromOpacity, double toOpacity)
        {
            TranslateTransform translate = new TranslateTransform();
            element.RenderTransform = translate;

            DoubleAnimation move = new DoubleAnimation { From = fromX, To = toX, Duration = Duration };
            Storyboard.SetTarget(move, translate);
            Storyboard.SetTargetProperty(move, new PropertyPath("X"));

            DoubleAnimation fade = new DoubleAnimation { From = fromOpacity, To = toOpacity, Duration = Duration };
            Storyboard.SetTarget(fade, element);
            Storyboard.SetTargetProperty(fade, new PropertyPath("Opacity"));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(move);
            storyboard.Children.Add(fade);
            return storyboard;
        }
    }

    /// <summary>
    /// The tilt effect of Metro tiles.
    /// </summary>
    public static class MetroInMotion
    {
        /// <summary>
        /// While pressed, the element tilts towards the pressed point by up to depth degrees.
        /// </summary>
        public static void SetTilt(DependencyObject element, double depth)
        {
            FrameworkElement tilted = element as FrameworkElement;
            if (tilted == null)
                return;
            tilted.MouseLeftButtonDown += (s, e) =>
            {
                if (tilted.ActualWidth == 0 || tilted.ActualHeight == 0)
                    return;
                Point point = e.GetPosition(tilted);
                tilted.Projection = new PlaneProjection
                {
                    RotationY = depth * (point.X / tilted.ActualWidth * 2 - 1),
                    RotationX = -depth * (point.Y / tilted.ActualHeight * 2 - 1)
                };
            };
            tilted.MouseLeftButtonUp += (s, e) => tilted.Projection = null;
            tilted.MouseLeave += (s, e) => tilted.Projection = null;
        }
    }
}
