/*
 * Hosts the home screen, whose buttons open the tech-service contact list or start a connection to
 * an engine controller. The connect handler first stacks a progress fragment and reads the adapter
 * settings from default shared preferences. It then discovers the adapter within 10 seconds,
 * initializes communication, lists the controllers, and asks the user to pick one when there are
 * several before connecting. Success pushes a connected screen over the progress one, while every
 * failure shows an alert and pops the progress fragment. The Comm instance comes from the activity
 * and is swapped for a fresh one after a failed connect.
 */
using Android.OS;
using Android.Content;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using MIVOTO.Core;
using MIVOTO.Mobile.Comm;
using MIVOTO.Mobile.Comm.Data;
using MIVOTO.Mobile.Comm.RP1210;
using Preference = Android.Preferences.PreferenceManager;
using MIVOTO.Mobile.Location;
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Preferences;
using Android.Net;
using Android.Graphics.Drawables;

namespace FendeVan.Fragments
{
	public class HomeFragment : Android.Support.V4.App.Fragment
	{
		Android.Widget.Button _controllerInfoButton;
		Android.Widget.Button _buttonContact;
		Android.Widget.Button _buttonTechServiceContact;
        /// <summary>
        /// Not readonly because a failed connection replaces it with a new instance from the
        /// activity.
        /// </summary>
        Comm _comm;
        readonly MainActivity _mainActivity;
        DLA _dla;
        string TAG = "HomeFragment";

        public HomeFragment(Comm comm, MainActivity mainActivity)
		{
            _comm = comm;
			_mainActivity = mainActivity;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
            Log.Debug(TAG, "CreateView");
            var view = inflater.Inflate(Resource.Layout.home_view, container, false);
			_controllerInfoButton = view.FindViewById<Button>(Resource.Id.controllerInfoButton);
			_controllerInfoButton.Click += Button_Click;

			_buttonTechServiceContact = view.FindViewById<Button>(Resource.Id.buttonTechContact);
			_buttonTechServiceContact.Click += _buttonTechServiceContact_Click;

			_buttonContact = view.FindViewById<Button>(Resource.Id.buttonContact);
			_buttonContact.Click += ButtonContactClick;

            // Created with each view, so Button_Click always finds an adapter helper bound to the
            // current activity.
            _dla = new DLA(new Rp1210Api(Activity));

            return view;
		}

		/// <summary>
		/// Adds the contact list over the home view in the same container and puts it on the back
		/// stack, so Back returns here.
		/// </summary>
		private void _buttonTechServiceContact_Click(object sender, EventArgs e)
		{
			var techFrag = new TechServiceContactFragment();
			Activity.SupportFragmentManager.BeginTransaction()
				.Add(Resource.Id.mainHomeFragment, techFrag, "techFrag")
				.AddToBackStack("techFrag")
				.Commit();
		}

		async void Button_Click(object sender, EventArgs e)
		{
            var connectingFragment = new ConnectingFragmentcs();
            Activity.SupportFragmentManager.BeginTransaction()
                .Add(Resource.Id.mainHomeFragment, connectingFragment, "connectingFrag")
                .AddToBackStack("connectingFrag")
                .Commit();

            // An empty adapter name means no adapter was configured, which leads to the "not
            // configured" alert.
            var prefs = Preference.GetDefaultSharedPreferences(Activity);
			var adapterKey = prefs.GetString("pref_chooserAlt", "");
            var dlaName = prefs.GetString("dlaName", "");

            // These defaults apply when the user never set the values: 250 for baud rate and
            // channel 1.
            var connPrefs = new ConnectionPreferences
            {
                BaudRate = prefs.GetString("pref_baudRate", "250"),
				Channel = prefs.GetString("pref_channel", "1")
            };

			if (!string.IsNullOrEmpty(dlaName))
			{
				// Built unstarted so that Start sits inside the try, and discovery runs off the UI
				// thread while this handler awaits it.
				Task<DLAInfo> findDeviceTask = new Task<DLAInfo>(() =>
				{
					return _dla.GetApi(adapterKey, dlaName);
				});
				try
				{
                    findDeviceTask.Start();
					// The catch below expects TimeoutAfter to throw TimeoutException once 10000 ms
					// pass without a result.
					DLAInfo discoverdInfo = await findDeviceTask.TimeoutAfter(TimeSpan.FromMilliseconds(10000));
					if (discoverdInfo.DiscoveredDevice != null)
					{
						var device = new RP1210NetMobile(discoverdInfo.Api, discoverdInfo.DiscoveredDevice, connPrefs);
						var status = await _comm.InitializeAndFindDevices(device, connectingFragment.Progress);
						if (status.IsOk)
						{
							// Keeps only entries whose Function matches the Controller component
							// type, compared as ints.
							var controllers = status.Controllers.Where((x) => (int)x.Function == (int)MivotoComponentType.Controller).ToList();
							var selectedController = controllers.FirstOrDefault();
							if (controllers.Count() > 1)
							{
								// Labels are the addresses as two-digit uppercase hex, e.g. 17
								// becomes "11". The returned index maps back into controllers
								// because both lists share the same order.
								var dialog = new MultiControllerSelectorDialog(controllers.Select((x) => x.Address.ToString("X2")).ToArray());
								var index = await dialog.ShowAsync(Activity.SupportFragmentManager);
								if (index < 0)
								{
									// Cancelled: releases the bus as a failed connect does, and
									// leaves the progress screen without an alert.
									await _comm.TryDisconnectAsync();
									_comm = _mainActivity.InitilizeComm();
									Activity.SupportFragmentManager.PopBackStack();
									return;
								}
								selectedController = controllers[index];
							}
							status = await _comm.ConnectToDevice(selectedController, connectingFragment.Progress);
							if (status.IsOk)
							{
								Log.Debug(TAG, "Connection OK");
                                var connFrag = new ConnectedFragment(_comm);
								Activity.SupportFragmentManager.BeginTransaction()
									.Add(Resource.Id.mainHomeFragment, connFrag, "connFrag")
									.AddToBackStack("connFrag")
									.Commit();
                                // Returning skips the PopBackStack at the end, so the progress
                                // fragment stays on the stack under the connected screen.
                                return;
							}
							else
							{
								// Disconnects first, then takes a new Comm from the activity so
								// the next attempt starts from a clean state.
								await _comm.TryDisconnectAsync();
								_comm = _mainActivity.InitilizeComm();
								ShowAlert("Error Connecting", status.ErrorText);
							}
						}
						else
						{
							ShowAlert("Error", status.ErrorText);
						}

					}
					else
					{
                        ShowAlert($"Adapter {dlaName} Not Found", "Please check adapter.  If using Bluetooth, make sure that the DLA is listed in your list of devices.");
					}

				}
				catch (TimeoutException)
				{
					ShowAlert($"Adapter {dlaName} Not Found", "Unable to Discover Data Link Adapter.  Please try unplugging and re-plugging in adapter.");
                }
			}
			else
			{
                ShowAlert($"Adapter Not Configured", "Please configure adapter.");
			}


			// Reached on every failure path, this removes the progress fragment added at the
			// start.
			Activity.SupportFragmentManager.PopBackStack();
		}

		public void GoToMivotoContact()
		{
			GoToUrl("http://www.vendor-site.example/contact/email/");
		}

		void GoToUrl(string url)
		{
			var uri = Android.Net.Uri.Parse(url);
			var intent = new Intent(Intent.ActionView, uri);
			StartActivity(intent);
		}

		void ButtonContactClick(object sender, EventArgs e)
		{
			GoToMivotoContact();
		}

        void ShowAlert(string title, string message)
        {
            var builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetPositiveButton("Ok", (sender, args) => { return; });
            builder.Show();
        }
    }
}
