/*
 * A button that runs a bound finish command when clicked and pulses while enabled. Each time it
 * becomes enabled it starts a two-second repeating timer whose ticks scale it to 1.2 and back on
 * the main thread, until a tick finds it disabled.
 */
using System;
using CYMENIA.Threading;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    public partial class FinishButton : Button
    {
        public IBaseCommand FinishCommand
        {
            get => (IBaseCommand)GetValue(FinishCommandProperty);
            set => SetValue(FinishCommandProperty, value);
        }

        public static readonly BindableProperty FinishCommandProperty
            = BindablePropertyHelper.Create<FinishButton, IBaseCommand>(nameof(FinishCommand), default(IBaseCommand), BindingMode.OneWay, null);

        public FinishButton()
        {
            InitializeComponent();
            // A binding with only a path reads FinishCommand from the same-named property of the
            // BindingContext, so the command follows whatever context is set.
            SetBinding(FinishCommandProperty, new Binding(nameof(FinishCommand)));
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == Button.IsEnabledProperty.PropertyName && IsEnabled)
                Device.StartTimer(TimeSpan.FromMilliseconds(2000), () => PulseAnimation());
        }

        private void FinishButtonClicked(object sender, EventArgs e)
            => FinishCommand.TryExecute();

        private bool PulseAnimation()
        {
            if (IsEnabled)
            {
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    // Centring the anchor makes the scale grow from the middle.
                    AnchorX = 0.5d;
                    AnchorY = 0.5d;
                    await this.ScaleTo(1.2d);
                    await this.ScaleTo(1d);
                }));
            }
            // Returning false stops the Device.StartTimer loop at the first tick after disabling.
            return IsEnabled;
        }
    }
}
