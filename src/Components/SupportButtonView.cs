namespace DalraVia.Components
{
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using global::System.Diagnostics;
	using global::System.Diagnostics.CodeAnalysis;
	using global::System.Linq;
	using global::System.Net.Http;
	using global::System.Net.Http.Json;
	using global::System.Runtime.CompilerServices;
	using global::System.Text.Json;
	using global::System.Threading.Tasks;
	using global::Microsoft.Maui;
	using global::Microsoft.Maui.Controls;
	using global::Microsoft.Maui.Controls.Xaml;
	using global::Microsoft.Maui.Graphics;
	using global::Microsoft.Maui.Storage;
	using global::Microsoft.Maui.Networking;
	using global::Microsoft.Maui.ApplicationModel;
	using global::Microsoft.Maui.Dispatching;
	using global::UraniumUI;
	using global::UraniumUI.Material.Controls;
	using global::System.Runtime.InteropServices.JavaScript;
	using global::Microsoft.Extensions.DependencyInjection;
	using global::Microsoft.Maui.Layouts;
	using global::Microsoft.Maui.Media;
	using global::MPowerKit.TabView;
	using global::Microsoft.Maui.Platform;
	using global::UraniumUI.Icons.MaterialSymbols;
	using global::System.Linq.Expressions;
	using global::System.Collections.ObjectModel;
	using global::CommunityToolkit.Mvvm;
	using global::CommunityToolkit.Mvvm.ComponentModel;
	using global::CommunityToolkit.Mvvm.DependencyInjection;
	using global::CommunityToolkit.Mvvm.Input;
	using global::CommunityToolkit.Mvvm.Messaging;
	using global::CommunityToolkit.Mvvm.Messaging.Messages;
	using global::Newtonsoft.Json;
	using global::Microsoft;
	public partial class SupportButtonView : global::Microsoft.Maui.Controls.ContentView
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
