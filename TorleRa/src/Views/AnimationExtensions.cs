/*
 * Animates a view's HeightRequest from its current value to a target height over a length in
 * milliseconds. It returns a task that completes when the animation ends.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorleRa.Views
{
    public static class AnimationExtensions
    {
        public static Task<bool> HeightTo(this VisualElement view, double height, uint length = 250, Easing easing = null)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }
            if (easing == null)
            {
                easing = Easing.Linear;
            }
            var tcs = new TaskCompletionSource<bool>();
            // The frame callback holds only a weak reference, so the running animation does not
            // keep the view alive, and frames after the view is collected do nothing.
            var weakView = new WeakReference<VisualElement>(view);
            // The animation is committed on the view under the name HeightTo, at 16 ms per frame.
            // The finished callback's flag, which is true when the animation was cancelled,
            // becomes the task's result.
            new Animation
            (
                v =>
                {
                    if (weakView.TryGetTarget(out var a))
                    {
                        a.HeightRequest = v;
                    }
                },
                view.HeightRequest, height, easing
            )
            .Commit(view, nameof(HeightTo), 16, length, finished: (v, a) => tcs.SetResult(a));
            return tcs.Task;
        }
    }
}
