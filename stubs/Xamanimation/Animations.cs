// Stand-in for Xamanimation: XAML animations (StoryBoard, ScaleToAnimation) run through Xamarin.Forms' own ViewExtensions animations.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamanimation
{
    public abstract class AnimationBase : BindableObject
    {
        public static readonly BindableProperty TargetProperty =
            BindableProperty.Create(nameof(Target), typeof(VisualElement), typeof(AnimationBase), null);

        public static readonly BindableProperty DurationProperty =
            BindableProperty.Create(nameof(Duration), typeof(uint), typeof(AnimationBase), 1000u);

        public static readonly BindableProperty DelayProperty =
            BindableProperty.Create(nameof(Delay), typeof(int), typeof(AnimationBase), 0);

        public static readonly BindableProperty RepeatForeverProperty =
            BindableProperty.Create(nameof(RepeatForever), typeof(bool), typeof(AnimationBase), false);

        public VisualElement Target
        {
            get => (VisualElement)GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }

        public uint Duration
        {
            get => (uint)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        public int Delay
        {
            get => (int)GetValue(DelayProperty);
            set => SetValue(DelayProperty, value);
        }

        public bool RepeatForever
        {
            get => (bool)GetValue(RepeatForeverProperty);
            set => SetValue(RepeatForeverProperty, value);
        }

        bool _running;

        // Runs once, or while the target stays in a visual tree when RepeatForever is set. A call while it runs starts nothing new.
        public async Task Begin()
        {
            if (_running || Target == null)
                return;
            _running = true;
            try
            {
                do
                {
                    var watch = Stopwatch.StartNew();
                    if (await RunOnce(Target))
                        break;
                    // Without an animation ticker Xamarin.Forms jumps to the end at once; a cycle still takes its length.
                    var rest = NominalLength - (int)watch.ElapsedMilliseconds;
                    if (rest > 0)
                        await Task.Delay(rest);
                }
                while (RepeatForever && NominalLength > 0 && Target?.Parent != null);
            }
            finally
            {
                _running = false;
            }
        }

        // True when Xamarin.Forms reports the animation was cancelled.
        internal async Task<bool> RunOnce(VisualElement target)
        {
            if (Delay > 0)
                await Task.Delay(Delay);
            return await Animate(target);
        }

        protected abstract Task<bool> Animate(VisualElement target);

        internal virtual int NominalLength => Delay + (int)Duration;
    }

    public class ScaleToAnimation : AnimationBase
    {
        public static readonly BindableProperty ScaleProperty =
            BindableProperty.Create(nameof(Scale), typeof(double), typeof(ScaleToAnimation), 1.0);

        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        /// <summary>
        /// Passes no easing, so Xamarin.Forms scales linearly, whereas Xamanimation animations also
        /// take an Easing value.
        /// </summary>
        protected override Task<bool> Animate(VisualElement target) => target.ScaleTo(Scale, Duration);
    }

    [ContentProperty(nameof(Animations))]
    public class StoryBoard : AnimationBase
    {
        public List<AnimationBase> Animations { get; } = new List<AnimationBase>();

        internal override int NominalLength => Delay + Animations.Sum(a => a.NominalLength);

        protected override async Task<bool> Animate(VisualElement target)
        {
            foreach (var animation in Animations)
            {
                if (await animation.RunOnce(animation.Target ?? target))
                    return true;
            }
            return false;
        }
    }

    public class BeginAnimation : TriggerAction<VisualElement>
    {
        public AnimationBase Animation { get; set; }

        protected override void Invoke(VisualElement sender)
        {
            if (Animation == null)
                return;
            if (Animation.Target == null)
                Animation.Target = sender;
            _ = Animation.Begin();
        }
    }
}
