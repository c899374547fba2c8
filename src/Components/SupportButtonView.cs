namespace DalraVia.Components
{
	public partial class SupportButtonView : ContentView
	{
		private bool _pulsing;

		public SupportButtonView()
		{
			InitializeComponent();
		}

		private void ToggleSupportOptions(object sender, EventArgs e)
		{
			// The shortcuts panel starts hidden in the markup, so the first tap shows it and each
			// later tap flips it again.
			supportOptions.IsVisible = !supportOptions.IsVisible;
		}

		/// <summary>
		/// These handlers are async void because tap events need the EventHandler signature.
		/// </summary>
		private async void OnZaloTapped(object sender, EventArgs e)
		{
			await Launcher.Default.OpenAsync("https://zalo.me/0901234567");
		}

		private async void OnMessengerTapped(object sender, EventArgs e)
		{
			await Launcher.Default.OpenAsync("https://m.me/examplepage");
		}

		private async void OnCallTapped(object sender, EventArgs e)
		{
			// The tel: scheme hands the number to the device's dialer rather than placing the call
			// directly.
			await Launcher.Default.OpenAsync("tel:0901234567");
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();
			// The pulse ends once the view has left its parent; a new parent starts it again.
			if (Parent is not null && !_pulsing)
				StartPulsingAnimation();
		}

		private void StartPulsingAnimation()
		{
			_pulsing = true;
			Task.Run(async () =>
			{
				// Each cycle grows the icon and shrinks it back, 800 ms each way, so one pulse
				// takes 1600 ms; the loop ends once the view leaves its parent.
				while (Parent is not null)
				{
					// Scale 1.15 is 15% larger than the resting size of 1 set in the markup, and
					// SinInOut eases both ends of the swing.
					await IconSupportAgent.ScaleTo(1.15, 800, Easing.SinInOut);
					await IconSupportAgent.ScaleTo(1, 800, Easing.SinInOut);
				}
				_pulsing = false;
			});
		}
	}
}
